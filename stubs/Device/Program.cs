// The phone program: dotnet run --project stubs/Device -- [--data DIR] [--setting KEY=VALUE]...
// then one command a line on stdin (see README).
using System;
using System.Collections.Generic;

namespace Device
{
	static class Program
	{
		static int Main (string[] args)
		{
			string data = System.IO.Path.Combine (System.IO.Path.GetTempPath (), "caldavio-device");
			var settings = new Dictionary<string, string> ();
			for (int i = 0; i < args.Length - 1; i++) {
				if (args [i] == "--data")
					data = args [++i];
				else if (args [i] == "--setting") {
					var kv = args [++i].Split ('=', 2);
					settings [kv [0]] = kv.Length > 1 ? kv [1] : "";
				}
			}
			var phone = new Phone ();
			phone.Start (data, settings);
			string line;
			while ((line = Console.ReadLine ()) != null && line.Trim () != "quit") {
				try {
					Console.Write (phone.Run (line));
				} catch (Exception e) {
					Console.WriteLine ("error: " + (e.InnerException ?? e).Message);
				}
				Console.Out.Flush ();
			}
			return 0;
		}
	}
}
