/*
 * Sets up push notifications for the app. PushNotificationService.Initialize points the
 * notification center at a server URL read from settings, starts it with the current language
 * code, and then has it handle the notification behind the given activity. The receiver below
 * passes GCM receive, registration and retry broadcasts to AppGaldeTixService. BootReceiver starts
 * that same service after the device boots. The service tells its base class which activity to
 * open and which icon to show for a notification.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Util;


using static GaldeTix.Push;
using GaldeTix;
using CYTERIA.NavigationSystem;
using Android.Runtime;

namespace CaldaVio.AL
{	
	/// <summary>
	/// Preserve(AllMembers = true) stops the linker from stripping members that are reached only by
	/// reflection.
	/// </summary>
	[CYTERIA.Plugin]
	[Android.Runtime.PreserveAttribute(AllMembers = true)]
	public class PushNotificationService
	{ 
		public PushNotificationService ()
		{
		}
		
		/// <summary>
		/// The URL override and the center's Initialize come before HandleNotificationInActivity,
		/// so the center is configured before it acts on fromActivity.
		/// </summary>
		public void Initialize (Activity fromActivity)
		{
			// The push server's address comes from the settings, the built-in one by default.
			var url = Container.Default.Resolve<CYTERIA.IAppSettings>().ReadSetting("PushServiceUrl");
			// A missing or empty setting leaves the center's existing _url unchanged.
			if (!string.IsNullOrEmpty(url))
				CYTERIANotificationCenter.Default._url = url;
			// The language code is read when this call runs, so the center gets whatever language
			// is active at that moment.
			CYTERIANotificationCenter.Default.Initialize (fromActivity, "YOUR_APP_ID", Container.Default.Resolve<CYTERIA.ILanguageManager>().GetLangCode(), "YOUR_NOTIFICATIONS_KEY", "YOUR_NOTIFICATIONS_KEY");
			
			Android.Util.Log.Info("PUSH", "PushNotificationService : Initialize");
			
			CYTERIANotificationCenter.Default.HandleNotificationInActivity (fromActivity);
			
			Android.Util.Log.Info("PUSH", "PushNotificationService : HandleNotificationInActivity");
		}
		
		
	}
	

	
	/// <summary>
	/// Only senders holding the SEND permission can deliver these three actions in this package's
	/// category, and the base receiver hands the work to the type that TypeForService returns.
	/// </summary>
	[BroadcastReceiver (Permission="com.google.android.c2dm.permission.SEND")]
	[IntentFilter (new string[] {"com.google.android.c2dm.intent.RECEIVE"},
		Categories=new string[] {"@PACKAGE_NAME@"})]
	[IntentFilter (new string[] {"com.google.android.c2dm.intent.REGISTRATION"},
		Categories=new string[] {"@PACKAGE_NAME@"})]
	[IntentFilter (new string[] {"com.google.android.gcm.intent.RETRY"},
		Categories=new string[] {"@PACKAGE_NAME@"})]
	[Android.Runtime.PreserveAttribute(AllMembers = true)]
	public class AppGaldeTixBroadcastReceiver : GCMBroadcastReceiver {
		public override Type TypeForService() {
			return typeof(AppGaldeTixService);
		}
	}
	
	/// <summary>
	/// Starts the notification service once boot completes, so it runs without the user opening the
	/// app.
	/// </summary>
	[BroadcastReceiver]
	[IntentFilter(new string[]{"android.intent.action.BOOT_COMPLETED"})]
	public class BootReceiver : BroadcastReceiver
	{
		public override void OnReceive(Context context, Intent intent)
		{
			Console.WriteLine ("\r\nreceived boot broadcast.");
			Intent service = new Intent (context, typeof(AppGaldeTixService));
			context.StartService (service);
		}
	}
	
	[Android.Runtime.PreserveAttribute(AllMembers = true)]
	[Service]
	public class AppGaldeTixService : CYTERIABaseNotificationsService {	
		public override void OnCreate ()
		{		
			base.OnCreate ();
			Android.Util.Log.Info("PUSH", "AppGaldeTixService : OnCreate");
			
		}
		
		/// <summary>
		/// Every notification opens AppDelegate, whatever it contains.
		/// </summary>
		protected override Type getActivityTypeForNotification (Context ctx, CYTERIANotificationCenter.AndroidNotification notification)
		{
			
			Android.Util.Log.Info("PUSH", "AppGaldeTixService : getActivityTypeForNotification");
			
			return typeof(AppDelegate);
		}
		/// <summary>
		/// All notifications use the same drawable as their icon.
		/// </summary>
		protected override int getIconForNotification (Context ctx, CYTERIANotificationCenter.AndroidNotification notification)
		{
			
			Android.Util.Log.Info("PUSH", "AppGaldeTixService : getIconForNotification");
			
			return Resource.Drawable.ForNotification;
		}	
		
	}
	
	
}
