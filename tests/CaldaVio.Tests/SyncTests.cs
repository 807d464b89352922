/*
 * Tests the booted app's sync by reading its objects database. One test waits for the served
 * offers, edits the content and cycles pause and resume, then expects the edited text. The other
 * sends a poll request from inside MainLooper.Invoke and expects an answer.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using CaldaVio.DL;
using CaldaVio.Models;
using CYTERIA.NavigationSystem;
using Xunit;

namespace CaldaVio.Tests
{
	[Collection ("app")]
	public class SyncTests
	{
		/// <summary>
		/// Polls every 100 ms for up to maxMillis (20 s by default), then checks once more so a
		/// timeout fails the test.
		/// </summary>
		static void waitUntil (Func<bool> condition, int maxMillis = 20000)
		{
			var sw = Stopwatch.StartNew ();
			while (!condition () && sw.ElapsedMilliseconds < maxMillis)
				Thread.Sleep (100);
			Assert.True (condition ());
		}

		static string[] titles ()
		{
			try {
				using (var c = Container.Default.Resolve<AppDatabase> ().GetObjectsConnection ())
					return c.Table<Offerte> ().ToList ().Select (o => o.language + ":" + o.offerta_titolo + ":" + o.offerta_descrizione).ToArray ();
			} catch (Exception) {
				// Any failure while reading counts as "no rows yet", so waitUntil keeps polling.
				return new string[0];
			}
		}

		[Fact]
		public void AppHoldsTheServersContentAndFollowsItsEdits ()
		{
			var app = BootedApp.Get ();
			waitUntil (() => titles ().Contains ("it:Settimana al mare:Offerta a Rimini.") && titles ().Contains ("en:Weekend by the sea:Offer in Rimini."));
			var file = Path.Combine (app.ContentDir, "adriacost.json");
			File.WriteAllText (file, File.ReadAllText (file).Replace ("Offerta a Riccione.", "Offerta d'inverno a Riccione."));
			app.Phone.Run ("pause");
			// The sync is expected after this pause and resume cycle, once the content edit is
			// made.
			app.Phone.Run ("resume");
			waitUntil (() => titles ().Contains ("it:Spa e relax:Offerta d'inverno a Riccione."));
			Assert.Equal (6, titles ().Length);
		}

		[Fact]
		public void ARequestWithAContentTypeSentFromTheUiThreadIsAnswered ()
		{
			var app = BootedApp.Get ();
			var body = "{\"version\":\"0.2\",\"method\":\"poll\",\"params\":{\"db-revision\":0,\"db-revision-hash\":\"\",\"bucket\":\"adriacost\"}}";
			// The request runs inside MainLooper.Invoke on a pool task, so the test thread can
			// wait for it with a timeout.
			var send = System.Threading.Tasks.Task.Run (() => Android.OS.Looper.MainLooper.Invoke (() =>
				SyreTor.Utils.Http.SendRequest (app.ServerUrl + "/BFSGW/buckets.ashx", "POST", "application/json", body, DateTime.MinValue)));
			// A hang fails the test after 10 s instead of blocking it.
			Assert.True (send.Wait (10000));
			Assert.Equal (200, send.Result.Status);
			Assert.Contains ("\"poll-rep\"", send.Result.Body);
		}
	}
}
