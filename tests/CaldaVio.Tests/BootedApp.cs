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
		readonly StringBuilder _log = new StringBuilder ();

		public static string NewDir ()
		{
			var d = Path.Combine (Path.GetTempPath (), "caldavio-tests-" + Guid.NewGuid ().ToString ("N"));
			Directory.CreateDirectory (d);
			return d;
		}

		/// <summary>A replacement server on a free loopback port serving a copy of the content; returns its address.</summary>
		public static string StartServer (string contentDir, params string[] args)
		{
			foreach (var f in Directory.GetFiles (Path.Combine (AppContext.BaseDirectory, "content")))
				File.Copy (f, Path.Combine (contentDir, Path.GetFileName (f)), true);
			var server = Server.Program.Build (new[] { "--urls", "http://127.0.0.1:0", "--content", contentDir }.Concat (args).ToArray ());
			server.StartAsync ().Wait ();
			return server.Urls.First ();
		}

		public static BootedApp Get ()
		{
			lock (s_lock) {
				if (s_app == null) {
					s_app = new BootedApp ();
					Console.SetError (new Tee (Console.Error, s_app._log));
					s_app.ServerUrl = StartServer (s_app.ContentDir);
					s_app.Phone.Start (s_app.DataDir, new Dictionary<string, string> { { "SyretorUrl", s_app.ServerUrl + "/BFSGW/buckets.ashx" } });
				}
				return s_app;
			}
		}

		public string Log
		{
			get { lock (_log) return _log.ToString (); }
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
