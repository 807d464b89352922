using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Device;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace CaldaVio.Tests
{
	/// <summary>One app booted in the device stand-in for every test that needs it: the framework's container is static.</summary>
	public class BootedApp
	{
		static readonly object s_lock = new object ();
		static BootedApp s_app;

		public Phone Phone { get; } = new Phone ();
		public string DataDir { get; } = NewDir ();
		/// <summary>The replacement server's content, a copy that tests may edit.</summary>
		public string ContentDir { get; } = NewDir ();
		public string ServerUrl { get; private set; }
		public Server.Push PushServer { get; private set; }
		readonly StringBuilder _log = new StringBuilder ();

		public static string NewDir ()
		{
			var d = Path.Combine (Path.GetTempPath (), "caldavio-tests-" + Guid.NewGuid ().ToString ("N"));
			Directory.CreateDirectory (d);
			return d;
		}

		/// <summary>A replacement server on a free loopback port serving a copy of the content; returns its address.</summary>
		public static string StartServer (string contentDir, params string[] args) => StartServer (contentDir, out _, args);

		public static string StartServer (string contentDir, out Server.Push push, params string[] args)
		{
			foreach (var f in Directory.GetFiles (Path.Combine (AppContext.BaseDirectory, "content")))
				File.Copy (f, Path.Combine (contentDir, Path.GetFileName (f)), true);
			var server = Server.Program.Build (new[] { "--urls", "http://127.0.0.1:0", "--content", contentDir }.Concat (args).ToArray ());
			push = (Server.Push)server.Services.GetService (typeof(Server.Push));
			server.StartAsync ().Wait ();
			return server.Urls.First ();
		}

		public static BootedApp Get ()
		{
			lock (s_lock) {
				if (s_app == null) {
					s_app = new BootedApp ();
					Console.SetError (new Tee (Console.Error, s_app._log));
					Console.SetOut (new Tee (Console.Out, s_app._log));
					s_app.ServerUrl = StartServer (s_app.ContentDir, out var push);
					s_app.PushServer = push;
					s_app.Phone.Start (s_app.DataDir, new Dictionary<string, string> {
						{ "SyretorUrl", s_app.ServerUrl + "/BFSGW/buckets.ashx" },
						{ "PushServiceUrl", s_app.ServerUrl + "/api/api.ashx/" }
					});
					// The screens read the content once the first sync has committed it.
					s_app.WaitForLog (0, "Committed revision");
				}
				return s_app;
			}
		}

		public string Log
		{
			get { lock (_log) return _log.ToString (); }
		}

		/// <summary>The log written since the mark.</summary>
		public string LogSince (int mark) => Log.Substring (mark);

		/// <summary>Opens a route as the app itself does, and waits for the screen to show the text.</summary>
		public string Open (string route, string expected)
		{
			Android.OS.Looper.MainLooper.Invoke (() => {
				CYTERIA.NavigationSystem.Container.Default.Resolve<CaldaVio.INavigationService> ().NavigateTo (route);
				return 0;
			});
			Phone.WaitIdle ();
			return Phone.WaitFor (expected);
		}

		/// <summary>Waits until the log since the mark holds the text.</summary>
		public bool WaitForLog (int mark, string text, int maxMillis = 20000)
		{
			var sw = System.Diagnostics.Stopwatch.StartNew ();
			while (!LogSince (mark).Contains (text) && sw.ElapsedMilliseconds < maxMillis)
				System.Threading.Thread.Sleep (50);
			return LogSince (mark).Contains (text);
		}

		/// <summary>The index of the row showing the text in the list with that id.</summary>
		public int Row (string listId, string text)
		{
			return Android.OS.Looper.MainLooper.Invoke (() => {
				var list = (Android.Views.ViewGroup)Android.App.AppProcess.Top.FindViewById (Android.Runtime.AppResources.Id ("id", listId));
				for (int i = 0; i < list.ChildCount; i++) {
					var sb = new StringBuilder ();
					texts (list.GetChildAt (i), sb);
					if (sb.ToString ().Contains ("|" + text + "|"))
						return i;
				}
				return -1;
			});
		}

		static void texts (Android.Views.View v, StringBuilder sb)
		{
			if (v is Android.Widget.TextView t)
				sb.Append ('|').Append (t.Text).Append ('|');
			if (v is Android.Views.ViewGroup g)
				for (int i = 0; i < g.ChildCount; i++)
					texts (g.GetChildAt (i), sb);
		}

		sealed class Tee : TextWriter
		{
			readonly TextWriter _out;
			readonly StringBuilder _copy;
			public Tee (TextWriter output, StringBuilder copy) { _out = output; _copy = copy; }
			public override Encoding Encoding => Encoding.UTF8;
			public override void Write (char value)
			{
				lock (_copy) _copy.Append (value);
				_out.Write (value);
			}
			public override void Write (string value)
			{
				lock (_copy) _copy.Append (value);
				_out.Write (value);
			}
		}
	}

	[CollectionDefinition ("app")]
	public class AppCollection { }
}
