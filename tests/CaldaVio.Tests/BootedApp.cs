using System;
using System.IO;
using System.Text;
using Device;
using Xunit;

namespace CaldaVio.Tests
{
	/// <summary>One app booted in the device stand-in for every test that needs it: the framework's container is static.</summary>
	public class BootedApp
	{
		static readonly object s_lock = new object ();
		static BootedApp s_app;

		public Phone Phone { get; } = new Phone ();
		public string DataDir { get; } = Path.Combine (Path.GetTempPath (), "caldavio-tests-" + Guid.NewGuid ().ToString ("N"));
		readonly StringBuilder _log = new StringBuilder ();

		public static BootedApp Get ()
		{
			lock (s_lock) {
				if (s_app == null) {
					s_app = new BootedApp ();
					Console.SetError (new Tee (Console.Error, s_app._log));
					s_app.Phone.Start (s_app.DataDir);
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
