/*
 * Holds a pushed notification's type together with its JSON payload.
 */
using Newtonsoft.Json.Linq;

namespace GaldeTix
{
	public class PushNotification
	{
		public PushNotification ()
		{
		}
		
		public PushNotificationType NotificationType {
			get;
			set;
		}
		
		public JObject Data {
			get;
			set;
		}
	}
}
