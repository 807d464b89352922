/*
 * Sends screen views and events to Google Analytics when a tracking id resource is configured, and
 * sends nothing otherwise; both tracking methods always return true.
 */
using Android.Gms.Analytics;
using Android.Gms.Analytics.HitBuilders;
using CYTERIA;
using CYTERIA.Logging;

namespace CaldaVio.AL
{
	[Plugin]
	public class AnalyticsService : IAnalyticsService
	{
		bool tracking;
		Tracker _tracker;

		public AnalyticsService ()
		{
			var key = Android.App.Application.Context.GetString (Resource.String.ga_trackingId);
			// An empty ga_trackingId turns tracking off, leaving _tracker null, so Tracker also
			// returns null.
			tracking = !string.IsNullOrEmpty (key);
			if (tracking) {
				_tracker = GoogleAnalytics.GetInstance (Android.App.Application.Context).NewTracker (key);

				// The sample rate is a percentage; 100 sends every hit.
				_tracker.SetSampleRate (100);
			}
		}

		public Tracker Tracker
		{
			get { return _tracker; }
		}

		public bool TrackView (string screen)
		{
			if (tracking) {
				_tracker.SetScreenName (screen);
				_tracker.Send (new ScreenViewBuilder ().Build ());
			}

			return true;
		}

		public bool TrackEvent (string category, string action, string label, int value = 0)
		{
			if (tracking) {
				_tracker.Send (new EventBuilder ()
					.SetCategory (category)
					.SetAction (action)
					.SetLabel (label)
					.SetValue (value)
					.Build ());  
			}

			// Logged whether or not tracking is on.
			Log.Debug (this, "TrackEvent(\"{0}\",\"{1}\",\"{2}\",{3})", category, action, label, value);


			return true;
		}

		public void AppActivated ()
		{
		}
	}
}
