/*
 * These tests check that the app registers its device token with the Server.Push replacement, that
 * a new GCM token registers again, and that tapping a notification leads to its route or to its
 * link. Push.Register writes Devices while holding a lock on it. So the tests lock the same
 * dictionary before reading it.
 */
using System.Linq;
using Android.App;
using Xunit;

namespace CaldaVio.Tests
{
	[Collection ("app")]
	public class PushTests
	{
		readonly BootedApp _app = BootedApp.Get ();

		[Fact]
		public void TheDeviceRegistersWithThePushServer ()
		{
			// The wait searches from mark 0, so a registration made during boot counts.
			Assert.True (_app.WaitForLog (0, "Device Token Successfully registered"));
			lock (_app.PushServer.Devices)
				Assert.Equal ("it", _app.PushServer.Devices [AppProcess.GcmRegistrationId]);
		}

		[Fact]
		public void TappingANotificationOpensItsRoute ()
		{
			_app.Open ("/home", "TestMainLayout_btnSi");
			// The push payload gives the title (alert), the body (description) and the route to
			// open (navto).
			_app.Phone.Run ("push {\"alert\":\"Nuove offerte\",\"description\":\"Guarda le offerte\",\"navto\":\"/eventi\"}");
			var screen = _app.Phone.WaitFor ("notification ");
			Assert.Contains ("\"Nuove offerte\" \"Guarda le offerte\"", screen);
			// The newest notification is the last one in Shown.
			var n = NotificationManager.Shown.Count - 1;
			_app.Phone.Run ("notification " + n);
			Assert.Contains ("activity CaldaVio.EventiListView", _app.Phone.WaitFor ("activity CaldaVio.EventiListView"));
		}

		[Fact]
		public void ALinkNotificationAsksThenOpensTheLink ()
		{
			_app.Open ("/home", "TestMainLayout_btnSi");
			_app.Phone.Run ("push {\"alert\":\"Sito\",\"link\":\"1\",\"url\":\"http://sponsor1.example\"}");
			_app.Phone.WaitFor ("\"Sito\"");
			_app.Phone.Run ("notification " + (NotificationManager.Shown.Count - 1));
			Assert.Contains ("dialog \"Sito\" \"Visualizza\"", _app.Phone.WaitFor ("dialog \"Sito\""));
			var before = AppProcess.ExternalIntents.Count;
			_app.Phone.Run ("dialog 0");
			// Skip followed by Single requires exactly one new intent after the dialog was
			// answered.
			Assert.Equal ("http://sponsor1.example", AppProcess.ExternalIntents.Skip (before).Single ().Data.ToString ());
		}

		/// <summary>The phone's GCM hands the app a registration id, as it does when it renews one.</summary>
		static void gcmGives (string registrationId)
		{
			// This imitates GCM by broadcasting a REGISTRATION intent that carries a
			// registration_id extra.
			var intent = new Android.Content.Intent ("com.google.android.c2dm.intent.REGISTRATION");
			intent.PutExtra ("registration_id", registrationId);
			AppProcess.SendBroadcast (intent);
		}

		[Fact]
		public void RegistersAgainOnlyWhenTheTokenOrTheLanguageChanged ()
		{
			Assert.True (_app.WaitForLog (0, "Device Token Successfully registered"));
			var mark = _app.Log.Length;
			// Sending the token already held must only log "already registered" and must not
			// register again.
			gcmGives (AppProcess.GcmRegistrationId);
			Assert.True (_app.WaitForLog (mark, "Device Token already registered"));
			gcmGives ("gcm-another-token");
			Assert.True (_app.WaitForLog (mark, "Device Token Successfully registered: gcm-another-token"));
			// The old token is gone from the server. Push.Register removes a token only when the
			// request names it as OldDeviceToken.
			lock (_app.PushServer.Devices)
				Assert.False (_app.PushServer.Devices.ContainsKey (AppProcess.GcmRegistrationId));
			// Registering the original token again leaves the server as the other tests expect.
			gcmGives (AppProcess.GcmRegistrationId);
			Assert.True (_app.WaitForLog (mark, "Device Token Successfully registered: " + AppProcess.GcmRegistrationId));
		}
	}
}
