// Stand-in for the phone: installs and launches the app in this process, shows its screen as text
// and takes touches, keys and typed text.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Device
{
	public class Phone
	{
		static bool s_logging;

		/// <summary>Installs the app into the data folder (a new folder is a fresh install), writes the settings, launches it.</summary>
		public void Start (string dataDir, IDictionary<string, string> settings = null, Assembly app = null)
		{
			if (!s_logging) {
				s_logging = true;
				// On the phone Debug output goes to the log and Debug.Fail does not end the process.
				Trace.Listeners.Clear ();
				Trace.Listeners.Add (new TextWriterTraceListener (Console.Error));
				Trace.AutoFlush = true;
			}
			app = app ?? typeof(CaldaVio.AppDelegate).Assembly;
			AppProcess.Install (app, dataDir);
			if (settings != null && settings.Count > 0) {
				var editor = new Android.Content.ContextWrapper ().GetSharedPreferences (AppProcess.PackageName + "_preferences", Android.Content.FileCreationMode.Private).Edit ();
				foreach (var kv in settings)
					editor.PutString (kv.Key, kv.Value);
				editor.Commit ();
			}
			AppProcess.Launch ();
			WaitIdle ();
		}

		/// <summary>Waits until the UI thread has been idle a moment and no background work ended meanwhile.</summary>
		public void WaitIdle (int idleMillis = 400, int maxMillis = 15000)
		{
			var sw = Stopwatch.StartNew ();
			long completed = -1;
			var since = Stopwatch.StartNew ();
			while (sw.ElapsedMilliseconds < maxMillis) {
				if (ThreadPool.CompletedWorkItemCount != completed || ThreadPool.PendingWorkItemCount > 0) {
					completed = ThreadPool.CompletedWorkItemCount;
					since.Restart ();
				}
				// Background timers may keep the pool busy: after a second only the UI thread counts.
				if ((since.ElapsedMilliseconds >= idleMillis || sw.ElapsedMilliseconds > 1000) && Looper.MainLooper.IsIdle (idleMillis))
					return;
				Thread.Sleep (20);
			}
		}

		/// <summary>Waits until the screen shows the text; returns the screen.</summary>
		public string WaitFor (string text, int maxMillis = 20000)
		{
			var sw = Stopwatch.StartNew ();
			string screen;
			while (!(screen = ui (Screen)).Contains (text) && sw.ElapsedMilliseconds < maxMillis)
				Thread.Sleep (50);
			return screen;
		}

		static T ui<T> (Func<T> f) => Looper.MainLooper.Invoke (f);

		static View find (string idName)
		{
			var id = AppResources.Id ("id", idName);
			var view = id == 0 ? null : AppProcess.Top?.FindViewById (id);
			return view ?? throw new ArgumentException ("no view with id " + idName + " on the screen");
		}

		/// <summary>Runs one command line; returns what it prints.</summary>
		public string Run (string line)
		{
			var parts = line.Trim ().Split (' ', 3, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length == 0)
				return "";
			string result = "";
			switch (parts [0]) {
			case "screen":
				result = ui (Screen);
				break;
			case "tap":
				ui (() => {
					var v = find (parts [1]);
					if (parts.Length > 2 && v is AdapterView list)
						list.PerformItemClick (int.Parse (parts [2]));
					else if (parts.Length > 2 && v is ViewGroup g) {
						var item = g.GetChildAt (int.Parse (parts [2]));
						(item.ClickTarget () ?? item).Tap ();
					} else
						v.Tap ();
					return 0;
				});
				break;
			case "type":
				// The whole text is set in one step, raising TextChanged once, whereas keys typed
				// on a phone change the text bit by bit.
				ui (() => ((TextView)find (parts [1])).Text = parts.Length > 2 ? parts [2] : "");
				break;
			case "date":
				ui (() => ((DatePicker)find (parts [1])).DateTime = DateTime.ParseExact (parts [2], "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture));
				break;
			case "gps":
				var ll = parts [1..].SelectMany (p => p.Split (' ', StringSplitOptions.RemoveEmptyEntries)).Select (p => double.Parse (p, System.Globalization.CultureInfo.InvariantCulture)).ToArray ();
				Xamarin.Geolocation.Geolocator.Fix (ll [0], ll [1]);
				break;
			case "link":
				ui (() => {
					var web = webView (AppProcess.Top?.ContentView) ?? throw new ArgumentException ("no web page on the screen");
					web.FollowLink (line.Trim ().Substring (5).Trim ());
					return 0;
				});
				break;
			case "push":
				AppProcess.Push (line.Trim ().Substring (4).Trim ());
				break;
			case "notification":
				ui (() => {
					NotificationManager.Tap (int.Parse (parts [1]));
					return 0;
				});
				break;
			case "dialog":
				ui (() => {
					AlertDialog.Open.Last ().Press (int.Parse (parts [1]));
					return 0;
				});
				break;
			case "shake":
				// Still, then a jolt a moment later: the accelerometer as a shaken phone gives it.
				Android.Hardware.SensorManager.Feed (0, 0, 9.8f);
				Thread.Sleep (300);
				Android.Hardware.SensorManager.Feed (30, 30, 9.8f);
				break;
			case "back":
				AppProcess.Back ();
				break;
			case "pause":
				AppProcess.Pause ();
				break;
			case "resume":
				AppProcess.Resume ();
				break;
			case "wait":
				Thread.Sleep (int.Parse (parts [1]));
				break;
			default:
				return "unknown command: " + parts [0];
			}
			WaitIdle ();
			return result;
		}

		static int s_externalShown;

		/// <summary>The top screen: another app opened since the last look, its open dialog, and its views as a tree, each as  id Type "text".</summary>
		public static string Screen ()
		{
			var sb = new StringBuilder ();
			for (; s_externalShown < AppProcess.ExternalIntents.Count; s_externalShown++) {
				var i = AppProcess.ExternalIntents [s_externalShown];
				sb.Append ("external app: ").Append (i.Action).Append (' ').Append (i.Data).Append (' ').Append (i.Type);
				foreach (var k in i.Extras.KeySet ())
					sb.Append (' ').Append (k).Append ('=').Append (i.Extras.Get (k) is string[] a ? string.Join (",", a) : i.Extras.Get (k));
				sb.AppendLine ();
			}
			var top = AppProcess.Top;
			sb.AppendLine ("activity " + (top == null ? "-" : top.GetType ().FullName));
			lock (NotificationManager.Shown)
				for (int n = 0; n < NotificationManager.Shown.Count; n++)
					sb.AppendLine ("notification " + n + " \"" + NotificationManager.Shown [n].notification.Title + "\" \"" + NotificationManager.Shown [n].notification.Text + "\"");
			var dialog = AlertDialog.Open.LastOrDefault ();
			if (dialog != null) {
				sb.AppendLine ("dialog \"" + dialog.Title + "\" \"" + dialog.Message + "\"");
				for (int i = 0; i < dialog.Choices.Count; i++)
					sb.AppendLine ("  [" + i + "] \"" + dialog.Choices [i].text + "\"");
			}
			if (top?.ContentView != null)
				dump (sb, top.ContentView, 0);
			return sb.ToString ();
		}

		static Android.Webkit.WebView webView (View v)
		{
			if (v is Android.Webkit.WebView w)
				return v.Visibility == ViewStates.Visible ? w : null;
			if (v is ViewGroup g)
				for (int i = 0; i < g.ChildCount; i++)
					if (webView (g.GetChildAt (i)) is Android.Webkit.WebView found)
						return found;
			return null;
		}

		static void dump (StringBuilder sb, View v, int depth)
		{
			if (v.Visibility != ViewStates.Visible)
				return;
			var indent = new string (' ', depth * 2);
			sb.Append (indent).Append (AppResources.Name ("id", v.Id) ?? "-").Append (' ').Append (v.GetType ().Name);
			if (v is TextView tv && tv.Text != "")
				sb.Append (" \"").Append (tv.Text).Append ('"');
			else if (v is TextView th && !string.IsNullOrEmpty (th.Hint))
				sb.Append (" hint \"").Append (th.Hint).Append ('"');
			if (v is ImageView iv && iv.Drawable != null)
				sb.Append (" image:").Append (iv.Drawable.Name ?? iv.Drawable.IntrinsicWidth + "x" + iv.Drawable.IntrinsicHeight);
			if (v is Android.Webkit.WebView wv)
				sb.Append (" \"").Append (wv.Text).Append ('"');
			if (v.Left != 0)
				sb.Append (" left=").Append (v.Left);
			sb.AppendLine ();
			if (v is ViewGroup g)
				for (int i = 0; i < g.ChildCount; i++) {
					if (v is AdapterView)
						sb.Append (indent).Append ("  row ").Append (i).AppendLine ();
					dump (sb, g.GetChildAt (i), depth + (v is AdapterView ? 2 : 1));
				}
		}
	}
}
