/*
 * Contract for reporting screen views, categorized events and app activation.
 */
namespace CaldaVio
{
	public interface IAnalyticsService
	{
		bool TrackView (string screen);
		bool TrackEvent (string category, string action, string label, int value = 0);

		void AppActivated ();
	}
}
