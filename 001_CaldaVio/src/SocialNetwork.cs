/*
 * Enumerates the two social networks the app distinguishes: Facebook and Twitter.
 */
namespace CaldaVio
{
	public enum SocialNetwork
	{
		Facebook,
		Twitter
	}
}
