// Stand-in for Android's services, broadcasts, notifications and the phone's GCM (com.google.android.gsf):
// a REGISTER service intent is answered by a REGISTRATION broadcast with a registration_id; a push
// arrives as a RECEIVE broadcast; notifications are kept and tapping one sends its PendingIntent.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;

namespace Android.App
{
	[AttributeUsage (AttributeTargets.Class)]
	public sealed class ServiceAttribute : Attribute { }

	public class Service : ContextWrapper
	{
		public virtual void OnCreate () { }
		/// <summary>
		/// Unlike Android, whose default returns Sticky, this base returns NotSticky.
		/// </summary>
		public virtual StartCommandResult OnStartCommand (Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.NotSticky;
	}

	public enum StartCommandResult { NotSticky = 2, Sticky = 1 }
	[Flags] public enum StartCommandFlags { None = 0 }

	/// <summary>Handles each intent on a worker thread, one at a time.</summary>
	public abstract class IntentService : Service
	{
		Task _queue = Task.CompletedTask;
		protected abstract void OnHandleIntent (Intent intent);
		public override StartCommandResult OnStartCommand (Intent intent, StartCommandFlags flags, int startId)
		{
			// Exceptions from OnHandleIntent are logged and the chain goes on, whereas on Android
			// they end the app. The service is never stopped after its queue empties.
			lock (this)
				_queue = _queue.ContinueWith (_ => {
					try {
						OnHandleIntent (intent);
					} catch (Exception e) {
						Console.Error.WriteLine ("E/IntentService: " + e);
					}
				});
			return StartCommandResult.NotSticky;
		}
	}

	public enum Result { Canceled = 0, Ok = -1 }

	[Flags] public enum PendingIntentFlags { OneShot = 0x40000000, UpdateCurrent = 0x8000000 }

	public class PendingIntent : Java.Lang.Object
	{
		public Intent Intent { get; private set; }
		bool _broadcast;
		/// <summary>
		/// The request code and flags are ignored, so each call gives a new pending intent; Android
		/// matches existing ones by request code and applies UpdateCurrent and OneShot.
		/// </summary>
		public static PendingIntent GetActivity (Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent { Intent = intent };
		public static PendingIntent GetBroadcast (Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent { Intent = intent, _broadcast = true };

		/// <summary>
		/// A OneShot intent can be sent any number of times here.
		/// </summary>
		public void Send ()
		{
			if (_broadcast)
				AppProcess.SendBroadcast (Intent);
			else
				AppProcess.StartActivity (Application.Context, Intent);
		}
	}

	[Flags] public enum NotificationFlags { AutoCancel = 16 }

	public class Notification : Java.Lang.Object
	{
		public Notification (int icon, string tickerText) { Icon = icon; TickerText = tickerText; }
		public int Icon { get; }
		public string TickerText { get; }
		public NotificationFlags Flags { get; set; }
		public string Title { get; private set; }
		public string Text { get; private set; }
		public PendingIntent ContentIntent { get; private set; }

		public void SetLatestEventInfo (Context context, string contentTitle, string contentText, PendingIntent contentIntent)
		{
			Title = contentTitle;
			Text = contentText;
			ContentIntent = contentIntent;
		}
	}

	public class NotificationManager : Java.Lang.Object
	{
		internal static readonly NotificationManager Instance = new NotificationManager ();
		/// <summary>The notifications shown, oldest first.</summary>
		public static readonly List<(int id, Notification notification)> Shown = new List<(int, Notification)> ();

		public void Notify (int id, Notification notification)
		{
			lock (Shown) {
				Shown.RemoveAll (n => n.id == id);
				Shown.Add ((id, notification));
			}
			Util.Log.Info ("NotificationManager", "notify " + id + " \"" + notification.Title + "\" \"" + notification.Text + "\"");
		}

		/// <summary>A tap on notification N: its intent is sent, and an auto-cancel one goes.</summary>
		public static void Tap (int index)
		{
			(int id, Notification n) tapped;
			lock (Shown) {
				tapped = Shown [index];
				if (tapped.n.Flags.HasFlag (NotificationFlags.AutoCancel))
					Shown.RemoveAt (index);
			}
			tapped.n.ContentIntent?.Send ();
		}
	}

	public static partial class AppProcess
	{
		static readonly Dictionary<Type, Service> s_services = new Dictionary<Type, Service> ();
		static int s_startId;
		/// <summary>The registration id that the phone's GCM gives this app.</summary>
		public static string GcmRegistrationId { get; private set; }

		static IEnumerable<Type> receiversFor (string action) =>
			AppAssembly.GetTypes ().Where (t => t.GetCustomAttribute<BroadcastReceiverAttribute> () != null
				&& t.GetCustomAttributes<IntentFilterAttribute> ().Any (f => f.Actions.Contains (action)));

		/// <summary>A broadcast, delivered on the UI thread to the app's receivers whose filters take its action.</summary>
		public static void SendBroadcast (Intent intent)
		{
			foreach (var type in receiversFor (intent.Action).ToList ())
				OS.Looper.MainLooper.Post (() => ((BroadcastReceiver)Activator.CreateInstance (type)).OnReceive (Application.Context, intent));
		}

		public static void StartService (Intent intent)
		{
			if (intent.Package == "com.google.android.gsf") {
				gcm (intent);
				return;
			}
			OS.Looper.MainLooper.Post (() => {
				if (!s_services.TryGetValue (intent.Component, out var service)) {
					s_services [intent.Component] = service = (Service)Activator.CreateInstance (intent.Component);
					service.OnCreate ();
				}
				service.OnStartCommand (intent, StartCommandFlags.None, ++s_startId);
			});
		}

		/// <summary>The phone's GCM: REGISTER is answered with a REGISTRATION broadcast.</summary>
		static void gcm (Intent intent)
		{
			if (intent.Action == "com.google.android.c2dm.intent.REGISTER") {
				// The phone keeps the app's registration id for as long as the app is installed.
				var file = System.IO.Path.Combine (DataDir, "gcm_registration_id");
				if (GcmRegistrationId == null && System.IO.File.Exists (file))
					GcmRegistrationId = System.IO.File.ReadAllText (file);
				if (GcmRegistrationId == null)
					System.IO.File.WriteAllText (file, GcmRegistrationId = "gcm-" + Guid.NewGuid ().ToString ("N"));
				var reply = new Intent ("com.google.android.c2dm.intent.REGISTRATION");
				reply.PutExtra ("registration_id", GcmRegistrationId);
				SendBroadcast (reply);
			} else if (intent.Action == "com.google.android.c2dm.intent.UNREGISTER") {
				var reply = new Intent ("com.google.android.c2dm.intent.REGISTRATION");
				reply.PutExtra ("unregistered", PackageName);
				SendBroadcast (reply);
			}
		}

		/// <summary>A push message for the app, as GCM delivers it.</summary>
		public static void Push (string message)
		{
			var intent = new Intent ("com.google.android.c2dm.intent.RECEIVE");
			intent.PutExtra ("message", message);
			SendBroadcast (intent);
		}
	}

	[AttributeUsage (AttributeTargets.Class)]
	public sealed class BroadcastReceiverAttribute : Attribute
	{
		public string Permission { get; set; }
	}

	[AttributeUsage (AttributeTargets.Class, AllowMultiple = true)]
	public sealed class IntentFilterAttribute : Attribute
	{
		public IntentFilterAttribute (string[] actions) { Actions = actions; }
		public string[] Actions { get; }
		public string[] Categories { get; set; }
	}
}

namespace Android.Content
{
	public abstract class BroadcastReceiver : Java.Lang.Object
	{
		public abstract void OnReceive (Context context, Intent intent);
		/// <summary>
		/// Does nothing, while Android sets the result of an ordered broadcast.
		/// </summary>
		public void SetResult (App.Result code, string data, OS.Bundle extras) { }
	}
}

namespace Android.OS
{
	public static class Build
	{
		public static class VERSION
		{
			/// <summary>
			/// A fixed level of 16, not the running device's.
			/// </summary>
			public static BuildVersionCodes SdkInt => BuildVersionCodes.JellyBean;
		}
	}

	public enum BuildVersionCodes { JellyBean = 16 }

	public enum WakeLockFlags { Partial = 1 }

	public class PowerManager : Java.Lang.Object
	{
		public static PowerManager FromContext (Content.Context context) => new PowerManager ();
		public WakeLock NewWakeLock (WakeLockFlags flags, string tag) => new WakeLock ();

		public class WakeLock : Java.Lang.Object
		{
			/// <summary>
			/// This lock only counts. It does not keep the CPU awake, and Release below zero does
			/// not throw, unlike Android's counted lock, which fails when released more often than
			/// acquired.
			/// </summary>
			public int Held { get; private set; }
			public void Acquire () => Held++;
			public void Release () => Held--;
		}
	}
}

namespace Android.Content.PM
{
	[Flags] public enum PackageInfoFlags { Receivers = 2, IntentFilters = 32 }

	public class ComponentInfo : Java.Lang.Object
	{
		public string Name { get; set; }
		public string Permission { get; set; }
	}

	public class ActivityInfo : ComponentInfo { }

	public class ResolveInfo : Java.Lang.Object
	{
		public ActivityInfo ActivityInfo { get; set; }
	}

	public class PackageInfo : Java.Lang.Object
	{
		public IList<ActivityInfo> Receivers { get; set; }
	}

	/// <summary>The installed packages: the phone's GCM (com.google.android.gsf) and the app, with its receivers.</summary>
	public class PackageManager : Java.Lang.Object
	{
		public class NameNotFoundException : Exception
		{
			public NameNotFoundException (string name) : base (name) { }
		}

		static IEnumerable<Type> receivers () => App.AppProcess.AppAssembly.GetTypes ().Where (t => t.GetCustomAttribute<App.BroadcastReceiverAttribute> () != null);

		public PackageInfo GetPackageInfo (string packageName, PackageInfoFlags flags)
		{
			// The GCM package comes back with no receiver list (null).
			if (packageName == "com.google.android.gsf")
				return new PackageInfo ();
			if (packageName != App.AppProcess.PackageName)
				throw new NameNotFoundException (packageName);
			return new PackageInfo {
				Receivers = receivers ().Select (t => new ActivityInfo { Name = t.FullName, Permission = t.GetCustomAttribute<App.BroadcastReceiverAttribute> ().Permission }).ToList ()
			};
		}

		public IList<ResolveInfo> QueryBroadcastReceivers (Intent intent, PackageInfoFlags flags) =>
			receivers ().Where (t => t.GetCustomAttributes<App.IntentFilterAttribute> ().Any (f => f.Actions.Contains (intent.Action)))
				.Select (t => new ResolveInfo { ActivityInfo = new ActivityInfo { Name = t.FullName } }).ToList ();
	}
}
