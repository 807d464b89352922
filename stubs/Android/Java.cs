// Stand-in for the Java runtime types that the app sees through Mono.Android (Java.Lang, Java.Util).
using System;

namespace Java.Lang
{
	public class Object : IDisposable
	{
		public IntPtr Handle { get; protected set; }
		public Object () { }
		public Object (IntPtr handle, Android.Runtime.JniHandleOwnership transfer) { Handle = handle; }
		public void Dispose () { Dispose (true); GC.SuppressFinalize (this); }
		protected virtual void Dispose (bool disposing) { }

		public static implicit operator Object (int value) => new Integer (value);
		public static implicit operator Object (string value) => new String (value);
		public static explicit operator int (Object value) => ((Integer)value).IntValue ();
		public static explicit operator long (Object value) => ((Integer)value).IntValue ();
		public static explicit operator string (Object value) => value?.ToString ();
	}

	public class Integer : Object
	{
		readonly int _value;
		public Integer (int value) { _value = value; }
		public int IntValue () => _value;
		public override string ToString () => _value.ToString ();
	}

	public class String : Object
	{
		readonly string _value;
		public String (string value) { _value = value; }
		public override string ToString () => _value;
	}

	public interface IRunnable { void Run (); }

	public class Runnable : Object, IRunnable
	{
		readonly Action _action;
		public Runnable (Action action) { _action = action; }
		public void Run () => _action ();
	}
}

namespace Java.Util
{
	public class Locale : Java.Lang.Object
	{
		public Locale (string language) { Language = language; }
		public string Language { get; }
		/// <summary>
		/// Fixed to the language code it here. On Android the default follows the device's locale.
		/// </summary>
		public static Locale Default { get; set; } = new Locale ("it");
	}
}

namespace Java.IO
{
	public class File : Java.Lang.Object
	{
		public File (string path) { AbsolutePath = System.IO.Path.GetFullPath (path); }
		public string AbsolutePath { get; }
		public string Path => AbsolutePath;
		public Java.Net.URL ToURL () => new Java.Net.URL ("file:" + AbsolutePath);
	}
}

namespace Java.Net
{
	public class URL : Java.Lang.Object
	{
		readonly string _spec;
		public URL (string spec) { _spec = spec; }
		public override string ToString () => _spec;
	}
}
