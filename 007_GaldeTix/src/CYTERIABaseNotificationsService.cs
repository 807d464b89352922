using System;
using Android.App;
using Android.Util;
using Android.Content;
using System.Text;
using Android.OS;
using Newtonsoft.Json.Linq;


namespace GaldeTix
{

	/// <summary>
	/// Base IntentService that handles C2DM/GCM registration and message intents; subclasses
	/// override the virtual getters to choose the activity, icon and texts of the system
	/// notification.
	/// </summary>
	[global::Android.Runtime.PreserveAttribute(AllMembers=true)]
	public class CYTERIABaseNotificationsService : IntentService
	{
		internal string AppID { get;set;}

		/// <summary>
		/// Guards the single shared wake lock used between the receiver call and the service
		/// finishing its intent.
		/// </summary>
		static object lockObj = new object ();
		static PowerManager.WakeLock sWakeLock;

		public CYTERIABaseNotificationsService()
		{

		}

		/// <summary>
		/// Gets the type of the activity for notification.
		/// </summary>
		/// <returns>The <see cref="System.Type"/> for the activity.</returns>
		/// <param name="ctx">Context.</param>
		/// <param name="notification">Notification.</param>
		protected virtual Type getActivityTypeForNotification(Context ctx, CYTERIANotificationCenter.AndroidNotification notification)
		{
			return null;
		}

		/// <summary>
		/// Gets the icon for notification.
		/// </summary>
		/// <returns>The icon for notification.</returns>
		/// <param name="ctx">Context.</param>
		/// <param name="notification">Notification.</param>
		protected virtual int getIconForNotification(Context ctx, CYTERIANotificationCenter.AndroidNotification notification)
		{
			return -1;
		}

		/// <summary>
		/// Gets the title for notification.
		/// </summary>
		/// <returns>The title for notification.</returns>
		/// <param name="ctx">Context.</param>
		/// <param name="notification">Notification.</param>
		protected virtual string getTitleForNotification(Context ctx, CYTERIANotificationCenter.AndroidNotification notification)
		{
			return string.Empty;
		}

		/// <summary>
		/// Gets the description for notification.
		/// </summary>
		/// <returns>The description for notification.</returns>
		/// <param name="ctx">Context.</param>
		/// <param name="notification">Notification.</param>
		protected virtual string getDescriptionForNotification(Context ctx, CYTERIANotificationCenter.AndroidNotification notification)
		{
			return string.Empty;
		}

		/// <summary>
		/// Empty title or description from the overrides fall back to the notification's own alert
		/// and description.
		/// </summary>
		protected void notificate(Context ctx, CYTERIANotificationCenter.AndroidNotification notification)
		{
			

			var title = getTitleForNotification (ctx, notification);
			var description = getDescriptionForNotification (ctx, notification);

			if (string.IsNullOrEmpty (title)) {
				title = notification.Alert;
			}

			if (string.IsNullOrEmpty (description)) {
				description = notification.Description;
			}
			
			NotificationManager notificationManager = GetSystemService (Context.NotificationService) as NotificationManager;

			// A null activity type from the default override yields an intent with no target
			// component; subclasses are expected to supply one.
			var intent = new Intent (ctx, getActivityTypeForNotification(ctx, notification)); 
			// The raw JSON travels with the intent so HandleNotificationInActivity can rebuild the
			// notification.
			intent.PutExtra ("__cyteria_notification", notification.RawNotification);
			intent.AddFlags (ActivityFlags.ClearTop);

			Notification localNotification = new Notification (getIconForNotification(ctx, notification), title);
			localNotification.Flags = NotificationFlags.AutoCancel;

			// The notification id doubles as the PendingIntent request code, so notifications
			// sharing an id replace each other, with the newest extras, and missing or invalid ids
			// all map to 0.
			var notifId = 0;

			if(notification.Extras.ContainsKey("notification_id")){
				int.TryParse(notification.Extras["notification_id"], out notifId);
			} 

			localNotification.SetLatestEventInfo (
				this,
				title,
				description,
				PendingIntent.GetActivity(this, notifId, intent, PendingIntentFlags.OneShot | PendingIntentFlags.UpdateCurrent)
			);

			notificationManager.Notify (notifId, localNotification);
		}
		
		/// <summary>
		///  Method called on registration. This is called in the context of a Service - no dialog or UI.
		/// </summary>
		/// <param name='context'>
		/// The Context is the Service object
		/// </param>
		/// <param name='registrationId'>
		/// This is the registration Id provided by C2DM
		/// </param>
		protected  void OnRegistered (Context context, string registrationId)
		{
			Log.Verbose("PUSH", "GCM Registered: " + registrationId);
			
			CYTERIANotificationCenter.Default.deviceRegistered(registrationId);
		}
		
		/// <summary>
		///  Method called on unregistration. This is called in the context of a Service - no dialog or UI. 
		/// </summary>
		/// <param name='context'>
		/// The Context is the Service object
		/// </param>
		/// <param name='registrationId'>
		/// This is registration Id provided by C2DM
		/// </param>
		protected  void OnUnRegistered ( Context context, string registrationId)
		{
			Log.Verbose("PUSH", "GCM Unregistered: " + registrationId);
		}
		
		
		/// <summary>
		///  Method called on Receive a message
		/// </summary>
		/// <param name='context'>
		/// The Context is the Service object
		/// </param>
		/// <param name='intent'>
		/// This is the intent the was passed to the service containing the message payload
		/// </param>
		protected  void OnMessage ( Context context, Intent intent)
		{
			Log.Info("PUSH", "GCM Message Received!");
			
			CYTERIANotificationCenter.AndroidNotification props = null;
			var msg = new StringBuilder();
			
			if (intent != null && intent.Extras != null) {
				foreach (var key in intent.Extras.KeySet()) {
					// Every extra is logged into last_msg; only the message key is parsed as the
					// notification payload.
					msg.AppendLine (key + "=" + intent.Extras.Get (key).ToString ());

					if (key == "message") {
						props = CYTERIANotificationCenter.AndroidNotification.FromString (intent.Extras.Get (key).ToString ());
					}
				}
			}
			
			var prefs = GetSharedPreferences(context.PackageName, FileCreationMode.Private);
			var prefEditor = prefs.Edit();
			prefEditor.PutString("last_msg", msg.ToString());
			prefEditor.Commit();


			if (props != null) {
				notificate (context, props);
			}
		}
		
		/// <summary>
		///  Method called on Error. This is called in the context of a Service - no dialog or UI.
		/// </summary>
		/// <param name='context'>
		/// The Context is the Service object
		/// </param>
		/// <param name='errorId'>
		/// This is the error message provided by C2DM when an error occurs
		/// </param> 
		protected  void OnError ( Context context, string errorId)
		{
			Log.Error("PUSH", "GCM Error: " + errorId);
		}

		protected virtual Intent createIntent ()
		{
			return new Intent ();
		}
		
		private void createNotification (string title, string desc)
		{
			//Create notification
			var notificationManager = GetSystemService (Context.NotificationService) as NotificationManager;
			
			//Create an intent to show ui
			var uiIntent = createIntent ();
			
			//Create the notification
			var notification = new Notification (17301647, title);
			
			//Auto cancel will remove the notification once the user touches it
			notification.Flags = NotificationFlags.AutoCancel;
			
			//Set the notification info
			//we use the pending intent, passing our ui intent over which will get called
			//when the notification is tapped.
			notification.SetLatestEventInfo (this, title, desc, PendingIntent.GetActivity (this, 0, uiIntent, 0));
			
			//Show the notification
			notificationManager.Notify (1, notification);
		}

		public override void OnCreate ()
		{
			log(string.Format ("{0} created", this));
			
			base.OnCreate ();
		}
		
		/// <summary>
		/// Acquires the wake lock before starting the service so the device stays awake until
		/// OnHandleIntent releases it in its finally block.
		/// </summary>
		public static void RunIntentInService (Context context, Intent intent, Type type)
		{
			lock (lockObj) {
				if (sWakeLock == null) {
					// This is called from BroadcastReceiver, there is no init.
					var pm = PowerManager.FromContext (context);
					sWakeLock = pm.NewWakeLock (
						WakeLockFlags.Partial, "My WakeLock Tag");
				}
			}
			
			sWakeLock.Acquire ();
			
			intent.SetClass (context, type);
			context.StartService (intent);
		}
		
		protected override void OnHandleIntent (Intent intent)
		{
			try {
				var context = this.ApplicationContext;
				string action = intent.Action;
				
				// A null action would throw here; the finally block still releases the wake lock.
				if (action.Equals ("com.google.android.c2dm.intent.REGISTRATION")) {
					HandleRegistration (context, intent);
				} else if (action.Equals ("com.google.android.c2dm.intent.RECEIVE")) {                                
					HandleMessage (context, intent);
				}
			} finally {
				lock (lockObj) {
					// Sanity check for null as this is a public method
					if (sWakeLock != null) {
						sWakeLock.Release ();
					}
				}
			}
		}
		
		static void log (string log)
		{
			Log.Debug ("PUSH", log);
		}
		
		/// <summary>
		/// A registration id wins over an unregistered flag; when neither is present the intent is
		/// treated as an error.
		/// </summary>
		void HandleRegistration (Context context, Intent intent)
		{
			string registrationId = intent.GetStringExtra ("registration_id");
			string error = intent.GetStringExtra ("error");
			
			bool unregistered = intent.HasExtra ("unregistered");
			
			// Registration Complete
			if (!string.IsNullOrEmpty (registrationId)) {
				
				// Notify Device has Registered
				OnRegistered (context, registrationId);
				
				// Tell base object
				Push.registrationCompleted (registrationId);
				
				// Unregistered
			} else if (unregistered) {
				
				// Notify Device as unregistered
				OnUnRegistered (context, string.Empty);
				
				// Tell base object
				Push.unregistered ();
				
				// There is an error
			} else {
				
				// Notify there was an error
				OnError (context, error);
				
				// Tell base object
				Push.registrationFailed (error);
			}
		}
		
		
		
		/// <summary>
		/// Handles the message.
		/// </summary>
		/// <param name="context">Context.</param>
		/// <param name="intent">Intent.</param>
		void HandleMessage (Context context, Intent intent)
		{
			// Notify that we have a message
			OnMessage (context, intent);
			
			// Tell our base that we have a message
			Push.messageReceived (context, intent);
		}
	}
}
