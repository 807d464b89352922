/*
 * Keeps push registration state and routes opened notifications to subscribers. Initialize stores
 * the app id, language and keys, then asks Push to register; deviceRegistered compares the
 * resulting token and language with those stored in shared preferences and re-sends them to the
 * web service on any change, retrying until accepted, then raises DeviceRegistered. Notifications
 * opened in an activity are parsed and queued, and On/On<T> subscriptions keyed by extra name
 * drain that queue. A queued notification is dropped once at least one handler received it, and
 * disposing a subscription unregisters it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Util;


using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Text;

using System.Security.Cryptography;
using GaldeTix.Web.Classes;
using Android.Runtime;


namespace GaldeTix
{
	public class CYTERIANotificationCenter
	{
		
		public static string SENDER_ID = "YOUR_GCM_SENDER_ID";
		
		public static CYTERIANotificationCenter Default
		{
			get{ return _default;} 
		}
		
		/// <summary>
		/// Built during type initialization; SERVICE_URL is a const, so it is already available
		/// here.
		/// </summary>
		private static CYTERIANotificationCenter _default = new CYTERIANotificationCenter(SERVICE_URL);
		
		
		/// <summary>
		/// Public URL.
		/// </summary>
		public string _url;
		
		/// <summary>
		/// Public LanguageCode. 
		/// </summary>
		public string _langCode;
		
		/// <summary>
		/// Public Extras. 
		/// </summary>
		public string _extra;
		
		public CYTERIANotificationCenter(string serviceUrl)
		{
			_url = serviceUrl;
		}
		
		public string AppID {get;private set;}

		public string PublicKey {get;set;}
		
		private string PrivateKey { get;set;}

		public event EventHandler DeviceRegistered;
		
		/// <summary>
		/// Subscriptions grouped by extra name; the empty-string key holds handlers that receive
		/// every whole notification.
		/// </summary>
		private SortedDictionary<string, List<IDisposable>> _tokens = new SortedDictionary<string, List<IDisposable>> ();
		/// <summary>
		/// Notifications still waiting for a handler; filled by HandleNotificationInActivity and
		/// drained by dequeueNotifications.
		/// </summary>
		private List<AndroidNotification> _notifications = new List<AndroidNotification> ();
		
		/// <summary>
		/// Retry delay in milliseconds: 180000 ms is three minutes.
		/// </summary>
		private const int DEVICE_TOKEN_RESEND_IN = 180000;
		
		private const string SERVICE_URL = "https://push.notify-service.example/api/api.ashx/";
		
		public class AndroidNotification
		{
			
			public AndroidNotification ()
			{
				Extras = new Dictionary<string, string> ();
			}

			public string RawNotification {get;protected set;}
			
			public string Alert {get;set;}

			public string Description {get;set;}

			public int NotificationID { get;set;}

			public Dictionary<string, string> Extras {get;set;}
			
			
			/// <summary>
			/// Returns null when the text is not a JSON object. "alert" and "description" fill
			/// their properties, and every other property becomes a string in Extras;
			/// notification_id is also parsed into NotificationID, with 0 if it is not an integer.
			/// For example, {"alert":"Hi","order":{"id":3}} gives Alert "Hi" and Extras["order"]
			/// holding the JSON text of that object.
			/// </summary>
			public static AndroidNotification FromString(string notifString)
			{
				JObject parsed = null;
				AndroidNotification notif = null;
				
				try{
					parsed = JObject.Parse (notifString);
				}catch{}
				
				
				if (parsed != null) {
					var aNotif = new AndroidNotification ();

					foreach (var item in parsed.Properties()) {
						if (item.Name == "alert") {
							aNotif.Alert = item.Value.ToString();
						} else if(item.Name == "description"){
							aNotif.Description = item.Value.ToString();
						} else {

							if(item.Name == "notification_id"){
								int tmp = 0;
								int.TryParse(item.Value.ToString(), out tmp);
								aNotif.NotificationID = tmp;
							}

							aNotif.Extras.Add(item.Name, item.Value.ToString());
						}
					}

					notif = aNotif;
					notif.RawNotification = notifString;
				}
				
				return notif;
			}
			public override string ToString ()
			{
				return string.Format ("[AndroidNotification: Alert={0}, Description={1}]", Alert, Description);
			}
			
			/// <summary>
			/// Parses the stored extra as a JSON object and converts it to T; a missing key, or a
			/// value such as a plain string that is not an object, yields default(T), and the
			/// latter also logs the exception.
			/// </summary>
			public T Extra<T> (string extra) where T : new()
			{
				T res = default(T);
				
				if(Extras.ContainsKey(extra)){
					try{
						res = JObject.Parse(Extras[extra]).ToObject<T>();
					}catch(Exception ex)
					{
						Console.WriteLine ("Exception: " + ex.Message);
					}
				}
				
				return res;
			}
		}
		
		
		/// <summary>
		/// Forces a re-send with the stored token, if there is one, so that the service receives
		/// the new extra.
		/// </summary>
		public void UpdateExtras(string extra)
		{
			this._extra = extra;
			
			string oldDeviceToken = readPref ("PushDeviceToken");
			
			if (!string.IsNullOrEmpty (oldDeviceToken)) {
				deviceRegistered(oldDeviceToken, true);
			}
		}
		
		/// <summary>
		/// Reads the extra that notificate put on the launch intent, queues the parsed notification
		/// and tries to deliver it at once; parse failures are ignored.
		/// </summary>
		public void HandleNotificationInActivity(Activity activity)
		{
			if (activity.Intent.HasExtra("__cyteria_notification")){
				try{
					var notif = CYTERIANotificationCenter.AndroidNotification.FromString(activity.Intent.GetStringExtra("__cyteria_notification"));
					
					if (notif != null){
						_notifications.Add(notif);
						dequeueNotifications();
					}
				}catch(Exception){
					
				}
			}
		}
		
		/// <summary>
		/// Must run before registration completes, because registerDeviceToken sends AppID and
		/// signs with the keys stored here.
		/// </summary>
		public void Initialize (Context ctx, string appID, string langCode, string publicKey = "", string privateKey = "")
		{
			
			this.AppID = appID;
			this._langCode = langCode;
			this.PrivateKey = privateKey;
			this.PublicKey = publicKey;
			
			Push.CheckDevice(ctx);
			Push.CheckManifest(ctx);
			
			Push.RegisterTo(SENDER_ID, ctx);
		}

		/// <summary>
		/// Callers do not wait for this; it retries with no limit and raises DeviceRegistered only
		/// after the service accepts the token.
		/// </summary>
		async void registerDeviceTokenAsync(string deviceToken, string oldDeviceToken, string langCode, string extra)
		{
			bool ret = await Task.Run (() => registerDeviceToken (deviceToken, oldDeviceToken, langCode, extra));

			while (!ret) {
				Console.WriteLine ("Device Token registration failed. Retrying in {0}ms", DEVICE_TOKEN_RESEND_IN);
				await Task.Delay(DEVICE_TOKEN_RESEND_IN);
				ret = await Task.Run (() => registerDeviceToken (deviceToken, oldDeviceToken, langCode, extra));
			}


			if (DeviceRegistered != null) {
				DeviceRegistered (this, new EventArgs ());
			}
		}


		/// <summary>
		/// Values live in the package-named preferences under a "PRODUCTION_" prefix; a missing key
		/// reads as an empty string, never null.
		/// </summary>
		string readPref (string prefKey)
		{
			var ctx = global::Android.App.Application.Context;

			var prefs = ctx.GetSharedPreferences(ctx.PackageName, FileCreationMode.Private);
			return prefs.GetString("PRODUCTION_" + prefKey, string.Empty);
		}

		void putPref (string prefKey, string prefValue)
		{
			var ctx = global::Android.App.Application.Context;

			var prefs = ctx.GetSharedPreferences(ctx.PackageName, FileCreationMode.Private);
			var prefEditor = prefs.Edit();
			prefEditor.PutString("PRODUCTION_" + prefKey, prefValue);
			prefEditor.Commit();
		}


		/// <summary>
		/// With no extra set, the stored one is reused. Registration is re-sent when forced, when
		/// no token is stored, or when the token or language differs from the stored one; otherwise
		/// DeviceRegistered is raised directly.
		/// </summary>
		internal void deviceRegistered(string newDeviceToken, bool updateAnyway = false)
		{
			var oldDeviceToken = readPref("PushDeviceToken");
			var oldLangCode = readPref("PushLangCode");
			var oldExtra = readPref("PushExtra");
			
			if(string.IsNullOrEmpty(_extra)){
				_extra = oldExtra ?? string.Empty;
			}
			
			
			Console.WriteLine ("Device Token: " + newDeviceToken);
			
			if (updateAnyway || string.IsNullOrEmpty (oldDeviceToken) || !oldDeviceToken.Equals (newDeviceToken) || !oldLangCode.Equals(_langCode)) {
				registerDeviceTokenAsync(newDeviceToken, oldDeviceToken, _langCode, _extra);
				return;
			} else {
				Console.WriteLine ("Device Token already registered");
				if (DeviceRegistered != null) {
					DeviceRegistered (this, new EventArgs ());
				}
			}
		}
		
		/// <summary>
		/// Token, language and extra are persisted only on success, so the next deviceRegistered
		/// compares against the last accepted values. A null response, a failure or an exception
		/// returns false, which drives the retry loop.
		/// </summary>
		private bool registerDeviceToken(string deviceToken, string oldDeviceToken, string langCode, string extra)
		{
			
			bool ret = true;
			
			try{
				var request = new AndroidDeviceRegistration() {
					DeviceToken = deviceToken, 
					OldDeviceToken = oldDeviceToken,
					AppID = AppID, 
					LanguageCode = langCode, 
					Extra = extra,
					SecureKey = Secure.HMAC(PublicKey, PrivateKey)
				};
				
				var response = JsonRequest.MakeServiceStackJsonRequest<AndroidRegistrationResponse>(
					_url, 
					request
				);
				
				if(response != null)
				{
					if(response.Success){
						
						putPref("PushDeviceToken", deviceToken);
						putPref("PushLangCode", langCode);
						putPref("PushExtra", extra);
						
						
						Console.WriteLine ("Device Token Successfully registered: " + response.DeviceToken + " (" + response.LanguageCode + ")");
					}else{
						Console.WriteLine ("Error: {0}", response.Error);
					}
					
					return response.Success == ret;
				}
				
			}catch(Exception ex){
				Console.WriteLine ("Exception: {0}", ex.Message);
			}
			
			return false;
		}
			
		/// <summary>
		/// Subscription handle; disposal, explicit or from the finalizer, removes it from its
		/// center once.
		/// </summary>
		protected class notifToken : IDisposable
		{
			public notifToken(CYTERIANotificationCenter center)
			{
				_center = center;
			}

			CYTERIANotificationCenter _center;
			
			public void Dispose()
			{
				manageDispose(true);
				
				// This object will be cleaned up by the Dispose method.
				// Therefore, you should call GC.SupressFinalize to
				// take this object off the finalization queue 
				// and prevent finalization code for this object
				// from executing a second time.
				GC.SuppressFinalize(this);
			}
			
			bool disposed = false;
			
			
			protected void manageDispose(bool disposing)
			{
				if(!disposed)
				{
					Dispose(disposing);
					disposed = true;
				}
			}
			
			/// <summary>
			/// manageDispose calls this before setting disposed, so the check passes on the first
			/// disposal.
			/// </summary>
			protected virtual void Dispose(bool disposing) 
			{
				if (!disposed) 
				{
					_center.suppressToken(this);
					_center = null;
				}
			}
			
			
			public virtual void Notify(object notification)
			{
				
			}

			~notifToken() {
		        // Do not re-create Dispose clean-up code here.
		        // Calling Dispose(false) is optimal in terms of
		        // readability and maintainability.
		        manageDispose(false);
		    }
			
		}
		
		/// <summary>
		/// Objects already of type T are passed through, a JObject is converted with
		/// ToObject&lt;T&gt;, and anything else is ignored.
		/// </summary>
		protected class notifToken<T> : notifToken where T : new()
		{
			Action<T> _action;
			public notifToken(CYTERIANotificationCenter center, Action<T> action) : base(center)
			{
				_action = action;
			}
			
			public override void Notify (object notification)
			{
				if(notification.GetType() == typeof(T)){
					_action((T) notification);
				}else if (notification is JObject){
					_action (((JObject)notification).ToObject<T>());
				}
			}
		}

		/// <summary>
		/// Subscribes to notifications carrying the extra notifExtra, whose JSON is converted to T.
		/// Draining the queue right away hands earlier notifications to the new subscriber.
		/// </summary>
		public IDisposable On<T>(string notifExtra, Action<T> notificationAction) where T : new()
		{

			if (!_tokens.ContainsKey (notifExtra)) {
				_tokens [notifExtra] = new List<IDisposable>();
			}

			var token = new notifToken<T> (this, notificationAction);

			_tokens [notifExtra].Add (token);

			dequeueNotifications ();

			return token;
		}
		/// <summary>
		/// Subscribes to whole notifications under the empty key.
		/// </summary>
		public IDisposable On(Action<AndroidNotification> notificationAction)
		{
			
			if (!_tokens.ContainsKey (string.Empty)) {
				_tokens [string.Empty] = new List<IDisposable>();
			}
			
			var token = new notifToken<AndroidNotification> (this, notificationAction);
			
			_tokens [string.Empty].Add (token);
			
			dequeueNotifications ();
			
			return token;
		}
		
		/// <summary>
		/// The queue is iterated as a snapshot so that entries can be removed inside the loop.
		/// Whole-notification handlers run first; then, for each extra with subscribers, the extra
		/// is parsed once and passed to each of them, and invalid JSON is logged and skips that
		/// key. A notification nobody received stays queued for later subscriptions.
		/// </summary>
		protected void dequeueNotifications()
		{
			foreach (var notif in _notifications.ToArray()) {

				bool notificated = false;

				//'NO_EXTRA' notification
				if(_tokens.ContainsKey(string.Empty)){
					foreach (var token in _tokens[string.Empty]) {
						((notifToken)token).Notify (notif);
						notificated = true;
					}
				}

				//'EXTRAS' notifications
				foreach(var key in notif.Extras.Keys){
					if(_tokens.ContainsKey(key)){
						try{
							var notifJObject = JObject.Parse (notif.Extras[key]);

							foreach (var token in _tokens[key]) {
								((notifToken)token).Notify (notifJObject);
								notificated = true;
							}
						}catch(Exception ex){
							Console.WriteLine ("(not valid extra json for key {1}) Exception: {0}", ex.Message, key);
						}
					}
				}

				if(notificated){
					_notifications.Remove(notif);
				}

			}
		}
		
		
		/// <summary>
		/// A token may sit under any key, so every list is searched.
		/// </summary>
		protected void suppressToken(notifToken notifToken)
		{
			foreach (var alert in _tokens.Keys) {
				if(_tokens[alert].Contains(notifToken)){
					_tokens[alert].Remove(notifToken);
				}
			}
		}
	}
}
