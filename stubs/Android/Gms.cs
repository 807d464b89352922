// Stand-in for Google Play services analytics (Android.Gms.Analytics): the tracker writes each hit
// to the device log instead of sending it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.Gms.Analytics
{
	public class GoogleAnalytics : Java.Lang.Object
	{
		static readonly GoogleAnalytics s_instance = new GoogleAnalytics ();
		public static GoogleAnalytics GetInstance (Content.Context context) => s_instance;
		public Tracker NewTracker (string trackingId) => new Tracker (trackingId);
	}

	public class Tracker : Java.Lang.Object
	{
		readonly Dictionary<string, string> _fields = new Dictionary<string, string> ();
		internal Tracker (string trackingId) { _fields ["&tid"] = trackingId; }

		/// <summary>
		/// The rate is only recorded as a field. Every hit is still logged, with no sampling
		/// applied.
		/// </summary>
		public void SetSampleRate (double sampleRate) => _fields ["&sf"] = sampleRate.ToString (System.Globalization.CultureInfo.InvariantCulture);
		public void SetScreenName (string screenName) => _fields ["&cd"] = screenName;

		public void Send (IDictionary<string, string> hit)
		{
			var all = _fields.Concat (hit).Select (kv => kv.Key + "=" + kv.Value);
			Util.Log.Info ("GAv4", "hit " + string.Join (" ", all));
		}
	}
}

namespace Android.Gms.Analytics.HitBuilders
{
	public abstract class HitBuilder<T> : Java.Lang.Object where T : HitBuilder<T>
	{
		protected readonly Dictionary<string, string> Fields = new Dictionary<string, string> ();
		public IDictionary<string, string> Build () => new Dictionary<string, string> (Fields);
	}

	public class ScreenViewBuilder : HitBuilder<ScreenViewBuilder>
	{
		public ScreenViewBuilder () { Fields ["&t"] = "screenview"; }
	}

	public class EventBuilder : HitBuilder<EventBuilder>
	{
		public EventBuilder () { Fields ["&t"] = "event"; }
		public EventBuilder SetCategory (string category) { Fields ["&ec"] = category; return this; }
		public EventBuilder SetAction (string action) { Fields ["&ea"] = action; return this; }
		public EventBuilder SetLabel (string label) { Fields ["&el"] = label; return this; }
		public EventBuilder SetValue (long value) { Fields ["&ev"] = value.ToString (); return this; }
	}
}
