/*
 * Runs the old C2DM push registration flow on Android and passes its results to in-process
 * observers. RegisterTo and Unregister send intents to the Google services framework package. The
 * internal callbacks (registrationCompleted, registrationFailed, unregistered, messageReceived)
 * each wrap their outcome in a PushNotification with a JObject payload and pass it to notificate,
 * which calls OnNext on every subscribed observer. Observers live in one static dictionary keyed
 * by disposable tokens, so disposing the token from Subscribe removes that subscription.
 * CheckDevice and CheckManifest throw InvalidOperationException when the device or the app
 * manifest cannot support the flow.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;
using Android.OS;
using Android.Content.PM;
using Android.Graphics.Drawables;

namespace GaldeTix
{
	public class Push : IObservable<PushNotification>
	{
		private static Push _instance;
		public const string TAG = "PUSH";

		#region observable
		/// <summary>
		/// Static, so every path reaches the same table. Each call to Subscribe makes a new key, so
		/// one observer subscribed twice gets two entries that are removed independently. Every
		/// read and write locks on the dictionary itself.
		/// </summary>
		static Dictionary<subscriptionToken, IObserver<PushNotification>> _observers = new Dictionary<subscriptionToken, IObserver<PushNotification>>();

		private Push ()
		{
		}

		public static Push Instance {
			get {
				// Built on first access. Because the observer table is static, the instance only
				// serves as the receiver for Subscribe.
				return _instance ?? (_instance = new Push ());
			}
		}

		/// <summary>
		/// Has no fields and keeps reference equality, so each token is a unique dictionary key.
		/// </summary>
		private class subscriptionToken:IDisposable
		{
			#region IDisposable implementation
			public void Dispose ()
			{
				// Disposing twice does no harm, because Remove on a missing key just returns
				// false.
				Push.unsubscribe (this);
			}
			#endregion
		}

		static void unsubscribe(subscriptionToken s)
		{

			lock (_observers) {
				_observers.Remove (s);
			}

		}

		public IDisposable Subscribe (IObserver<PushNotification> observer)
		{
			var tok = new subscriptionToken ();

			lock (_observers) {
				// The indexer adds the entry. Each token is new, so an existing entry is never
				// replaced.
				_observers [tok] = observer;
			}

			return tok;
		}

		public static IDisposable RegisterObserver(IObserver<PushNotification> observer)
		{
			return Instance.Subscribe (observer);
		}


		#endregion

		public static string RegistrationToken = string.Empty;
		/**
	 * Initiate c2dm registration process
	 * 
	 * @param sender sender id of the project with SEND_MESSAGES access
	 * @param context application context
	 */
		public static void RegisterTo (string sender, Context context)
		{
			Intent intent = new Intent ("com.google.android.c2dm.intent.REGISTER");
			intent.SetPackage ("com.google.android.gsf");
			// A broadcast PendingIntent wrapping an empty intent identifies the calling app to the
			// registration service.
			intent.PutExtra ("app", PendingIntent.GetBroadcast (context, 0, new Intent (), 0));
			intent.PutExtra ("sender", sender);
			context.StartService (intent);

		}

		/**
	 * Unregister the application. New messages will be blocked by server.
	 */
		public static void Unregister (Context context)
		{
			Intent intent = new Intent ("com.google.android.c2dm.intent.UNREGISTER");
			intent.SetPackage ("com.google.android.gsf");
			intent.PutExtra ("app", PendingIntent.GetBroadcast (context, 0, new Intent (), 0));
			context.StartService (intent);
		}

		internal static void registrationCompleted(string token)
		{
			Log.Debug (TAG, "registration completed: " + token);
			PushNotification notif = new PushNotification ();
			notif.NotificationType = PushNotificationType.GCMRegistration;
			notif.Data = new JObject ();
			// Observers read the registration id from the "token" key of Data.
			notif.Data.Add ("token", token);
			notificate (notif);
		}

		internal static void registrationFailed(string error)
		{
			Log.Debug (TAG, "registration error: " + error);
			PushNotification notif = new PushNotification ();
			notif.NotificationType = PushNotificationType.GCMRegistrationFailed;
			notif.Data = new JObject ();
			notif.Data.Add ("error", error);
			notificate (notif);
		}

		internal static void unregistered()
		{
			Log.Debug (TAG, "unregistered");
			// Data is an empty object rather than null, so observers can index it without
			// checking.
			notificate (new PushNotification{ NotificationType = PushNotificationType.GCMUnregister, Data = new JObject() });
		}

		internal static void notificate(PushNotification notif)
		{
			lock (_observers) {
				// ToList makes a copy, so an observer can dispose its token inside OnNext without
				// breaking the enumeration. The lock is reentrant on the same thread, so that
				// nested Remove does not deadlock. Each OnNext call runs while the lock is held.
				_observers.Values.ToList ().ForEach (obs => obs.OnNext (notif));
			}
		}

		internal static void messageReceived(Context context, Intent intent)
		{
			Log.Debug (TAG, "message received");
			JObject data = new JObject ();
			// Only string extras are kept. Bundle.GetString returns null for values of other
			// types, so those keys are skipped.
			foreach (var key in intent.Extras.KeySet().ToList()) {
				string val = intent.Extras.GetString (key);
				if (val != null) {
					data [key] = val;
				}
			}

			notificate (new PushNotification{ NotificationType = PushNotificationType.GCMPushMessageReceived, Data = data });
		}


		public static void CheckDevice (Context context)
		{
			int version = (int)Build.VERSION.SdkInt;
			if (version < 8) {
				throw new InvalidOperationException ("Device must be at least API Level 8 (instead of " + version + ")");
			}
			PackageManager packageManager = context.PackageManager;
			try {
				// Only checks that the package exists. The bare catch turns any lookup failure
				// into InvalidOperationException.
				packageManager.GetPackageInfo ("com.google.android.gsf", 0);

			} catch  {
				throw new InvalidOperationException ("Device does not have package com.google.android.gsf");
			}
		}

		// Check the manifest to verify that the right permissions and
		// components are set.
		public static void CheckManifest (Context context)
		{
			PackageManager packageManager = context.PackageManager;
			string packageName = context.PackageName;
			var permissionName = packageName + ".permission.C2D_MESSAGE";

			PackageInfo receiversInfo;
			try {
				receiversInfo = packageManager.GetPackageInfo(packageName, PackageInfoFlags.Receivers);
			}
			catch 
			{
				throw new InvalidOperationException ("Could not get receivers for package " + packageName);
			}

			var receivers = receiversInfo.Receivers;
			if (receivers == null || receivers.Count <= 0) {
				throw new InvalidOperationException ("No Receiver for package " + packageName);
			}
			if (Log.IsLoggable (TAG, LogPriority.Verbose)) {
				Log.Verbose (TAG, "number of receivers for " + packageName + ": " + receivers.Count);
			}
			var allowedReceivers = new HashSet<string> ();
			// Collects the class names of receivers declared with the SEND permission. Receivers
			// without it are left out silently here and only rejected later if they handle one of
			// the checked actions.
			foreach (var receiver in receivers) {
				if ("com.google.android.c2dm.permission.SEND".Equals (receiver.Permission)) {
					allowedReceivers.Add (receiver.Name);
				}
			}
			if (allowedReceivers.Count <= 0) {
				throw new InvalidOperationException (
					"No receiver allowed to receive com.google.android.c2dm.permission.SEND");
			}
			// Both actions must resolve to at least one receiver in this package. Any receiver
			// that handles either action must also be in the allowed set, otherwise CheckReceiver
			// throws.
			CheckReceiver (context, allowedReceivers, "com.google.android.c2dm.intent.REGISTRATION");
			CheckReceiver (context, allowedReceivers, "com.google.android.c2dm.intent.RECEIVE");
		}

		private static void CheckReceiver(Context context,
			HashSet<string> allowedReceivers, string action)
		{
			
			PackageManager pm = context.PackageManager;
			string packageName = context.PackageName;
			Intent intent = new Intent (action);
			intent.SetPackage (packageName);
			var receivers = pm.QueryBroadcastReceivers(intent,
				PackageInfoFlags.IntentFilters);
			if (receivers == null || receivers.Count <= 0) {
				throw new InvalidOperationException(
					"No receivers for action " + action);
			}
			if (Log.IsLoggable (TAG, LogPriority.Verbose)) {
				Log.Verbose (TAG, "Found " + receivers.Count + " receivers for action "
				+ action);
			}

			foreach (var receiver in receivers) {
				// Matches on the fully qualified class name, the same form collected from the
				// manifest receivers.
				string name = receiver.ActivityInfo.Name;
				if (!allowedReceivers.Contains(name)) {
					throw new InvalidOperationException("Receiver "
					+ name + " is not set with permission "
					+ "com.google.android.c2dm.permission.SEND");
				}
			}
		}

		/**
		 * Base class for GCM receivers.
		 *
		 * Every received intent is handed on to the service whose type
		 * the subclass returns from TypeForService().
		 */
		public abstract class GCMBroadcastReceiver :BroadcastReceiver {
			private const string TAG = "PushHandlerBroadcastReceiver";

			public override void OnReceive(Context context, Intent intent)
			{
				// The intent and the subclass's service type go to a static helper, which starts
				// the work there instead of inside the receiver.
				CYTERIABaseNotificationsService.RunIntentInService (context, intent,TypeForService());

				// Reports success to the sender of an ordered broadcast, with no result data or
				// extras.
				SetResult (Android.App.Result.Ok, null, null);
			}
			public abstract Type TypeForService ();
		}
	}
}
