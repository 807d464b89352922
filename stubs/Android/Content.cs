// Stand-in for Android.Content (Context, Intent, shared preferences, assets and resources) and Android.Preferences.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Xml.Linq;
using Android.Runtime;

namespace Android.Content
{
	public abstract class Context : Java.Lang.Object
	{
		public const string ConnectivityService = "connectivity";
		public const string LayoutInflaterService = "layout_inflater";
		public const string SensorService = "sensor";
		public const string NotificationService = "notification";
		public const string PowerService = "power";
		public const string InputMethodService = "input_method";

		public virtual Res.AssetManager Assets => Res.AssetManager.Instance;
		public virtual Res.Resources Resources => Res.Resources.Instance;
		public virtual Java.IO.File CacheDir => dir ("cache");
		public virtual Java.IO.File FilesDir => dir ("files");
		static Java.IO.File dir (string name) => new Java.IO.File (Directory.CreateDirectory (Path.Combine (App.AppProcess.DataDir, name)).FullName);
		public virtual string PackageName => App.AppProcess.PackageName;
		public virtual Context ApplicationContext => App.Application.Context;

		public virtual object GetSystemService (string name)
		{
			switch (name) {
			case ConnectivityService: return new Net.ConnectivityManager ();
			case LayoutInflaterService: return new Views.LayoutInflater (this);
			case SensorService: return Hardware.SensorManager.Instance;
			case NotificationService: return App.NotificationManager.Instance;
			case PowerService: return new OS.PowerManager ();
			case InputMethodService: return new Views.InputMethods.InputMethodManager ();
			}
			return null;
		}

		public virtual void StartActivity (Intent intent) => App.AppProcess.StartActivity (this, intent);
		public virtual ComponentName StartService (Intent intent)
		{
			App.AppProcess.StartService (intent);
			// Always returns null in this stub, whereas Android returns the ComponentName of the
			// service it started.
			return null;
		}
		public virtual void SendBroadcast (Intent intent) => App.AppProcess.SendBroadcast (intent);
		public PM.PackageManager PackageManager => new PM.PackageManager ();
		public string GetString (int resId) => Resources.GetString (resId);

		/// <summary>
		/// The mode is ignored and each call makes a new object, though all objects of one name
		/// share a file and a lock. Android returns the same instance for a given name.
		/// </summary>
		public ISharedPreferences GetSharedPreferences (string name, FileCreationMode mode) => new SharedPreferences (name);
	}

	public enum FileCreationMode { Private = 0 }

	public class ComponentName : Java.Lang.Object { }

	public class ActivityNotFoundException : Exception
	{
		public ActivityNotFoundException (string message) : base (message) { }
	}

	public class ContextWrapper : Context { }

	[Flags]
	public enum ActivityFlags
	{
		ClearTop = 0x4000000,
		NewTask = 0x10000000,
		ClearTask = 0x8000,
		SingleTop = 0x20000000,
		NoHistory = 0x40000000,
	}

	public class Intent : Java.Lang.Object
	{
		public const string ActionView = "android.intent.action.VIEW";
		public const string ActionSend = "android.intent.action.SEND";
		public const string ActionMain = "android.intent.action.MAIN";
		public const string ExtraEmail = "android.intent.extra.EMAIL";
		public const string ExtraSubject = "android.intent.extra.SUBJECT";
		public const string ExtraText = "android.intent.extra.TEXT";

		public Intent () { }
		public Intent (string action) { Action = action; }
		public Intent (string action, Net.Uri data) { Action = action; Data = data; }
		public Intent (Context context, Type type) { Component = type; }

		public Type Component { get; set; }
		public string Package { get; set; }
		public Intent SetPackage (string packageName) { Package = packageName; return this; }
		public Intent SetClass (Context context, Type type) { Component = type; return this; }
		public string Action { get; set; }
		public Net.Uri Data { get; set; }
		public string Type { get; set; }
		public ActivityFlags Flags { get; set; }
		public OS.Bundle Extras { get; } = new OS.Bundle ();

		public Intent SetFlags (ActivityFlags flags) { Flags = flags; return this; }
		public Intent AddFlags (ActivityFlags flags) { Flags |= flags; return this; }
		public Intent SetAction (string action) { Action = action; return this; }
		public Intent SetType (string type) { Type = type; return this; }
		public Intent PutExtra (string name, string value) { Extras.Put (name, value); return this; }
		public Intent PutExtra (string name, string[] value) { Extras.Put (name, value); return this; }
		public Intent PutExtra (string name, int value) { Extras.Put (name, value); return this; }
		public Intent PutExtra (string name, bool value) { Extras.Put (name, value); return this; }
		public Intent PutExtra (string name, Java.Lang.Object value) { Extras.Put (name, value); return this; }
		public bool HasExtra (string name) => Extras.ContainsKey (name);
		public string GetStringExtra (string name) => Extras.Get (name) as string;
		public string[] GetStringArrayExtra (string name) => Extras.Get (name) as string[];
		public int GetIntExtra (string name, int defaultValue) => Extras.Get (name) is int i ? i : defaultValue;
	}

	public interface ISharedPreferences
	{
		string GetString (string key, string defValue);
		ISharedPreferencesEditor Edit ();
	}

	public interface ISharedPreferencesEditor : IDisposable
	{
		ISharedPreferencesEditor PutString (string key, string value);
		bool Commit ();
		void Apply ();
	}

	/// <summary>Preferences kept as a JSON file of strings under the device's data folder.</summary>
	sealed class SharedPreferences : ISharedPreferences
	{
		static readonly object s_lock = new object ();
		readonly string _file;

		public SharedPreferences (string name)
		{
			_file = Path.Combine (App.AppProcess.DataDir, "shared_prefs", name + ".json");
		}

		internal Dictionary<string, string> Read ()
		{
			lock (s_lock)
				return File.Exists (_file) ? JsonSerializer.Deserialize<Dictionary<string, string>> (File.ReadAllText (_file)) : new Dictionary<string, string> ();
		}

		internal void Write (Dictionary<string, string> values)
		{
			lock (s_lock) {
				Directory.CreateDirectory (Path.GetDirectoryName (_file));
				File.WriteAllText (_file, JsonSerializer.Serialize (values));
			}
		}

		public string GetString (string key, string defValue) => Read ().TryGetValue (key, out var v) ? v : defValue;
		public ISharedPreferencesEditor Edit () => new Editor (this);

		sealed class Editor : ISharedPreferencesEditor
		{
			readonly SharedPreferences _prefs;
			readonly List<Action<Dictionary<string, string>>> _changes = new List<Action<Dictionary<string, string>>> ();
			public Editor (SharedPreferences prefs) { _prefs = prefs; }
			public ISharedPreferencesEditor PutString (string key, string value) { _changes.Add (d => d [key] = value); return this; }
			public bool Commit ()
			{
				lock (s_lock) {
					var values = _prefs.Read ();
					_changes.ForEach (c => c (values));
					_prefs.Write (values);
				}
				// Always returns true here: a failed write throws instead of giving false as on
				// Android.
				return true;
			}
			/// <summary>
			/// Writes to disk at once, just like Commit. Android's apply updates memory at once and
			/// writes to disk in the background.
			/// </summary>
			public void Apply () => Commit ();
			public void Dispose () { }
		}
	}
}

namespace Android.Preferences
{
	public static class PreferenceManager
	{
		public static Content.ISharedPreferences GetDefaultSharedPreferences (Content.Context context) =>
			context.GetSharedPreferences (context.PackageName + "_preferences", Content.FileCreationMode.Private);
	}
}

namespace Android.Content.PM
{
	public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }
}

namespace Android.Content.Res
{
	public class Configuration : Java.Lang.Object
	{
		public Java.Util.Locale Locale { get; set; } = Java.Util.Locale.Default;
	}

	/// <summary>The app's Assets/ folder.</summary>
	public class AssetManager : Java.Lang.Object
	{
		internal static readonly AssetManager Instance = new AssetManager ();

		static string full (string path) => Path.Combine (AppResources.AssetsDir, path.TrimStart ('/'));

		public Stream Open (string fileName)
		{
			var f = full (fileName);
			if (!File.Exists (f))
				throw new Java.IO.FileNotFoundException (fileName);
			return File.OpenRead (f);
		}

		public string[] List (string path)
		{
			var d = full (path);
			if (!Directory.Exists (d))
				return new string[0];
			return Directory.GetFileSystemEntries (d).Select (Path.GetFileName).OrderBy (n => n, StringComparer.Ordinal).ToArray ();
		}
	}

	/// <summary>The app's Resources/ folder, looked up through its resource table.</summary>
	public class Resources : Java.Lang.Object
	{
		internal static readonly Resources Instance = new Resources ();

		public class NotFoundException : Exception
		{
			public NotFoundException (string message) : base (message) { }
		}

		public Configuration Configuration { get; } = new Configuration ();
		public Util.DisplayMetrics DisplayMetrics { get; } = new Util.DisplayMetrics ();

		/// <summary>
		/// The defPackage argument is ignored here.
		/// </summary>
		public int GetIdentifier (string name, string defType, string defPackage) => AppResources.Id (defType, name);

		string value (string kind, string element, int id)
		{
			var name = AppResources.RequireName (kind, id);
			foreach (var file in Directory.GetFiles (Path.Combine (AppResources.ResourcesDir, "values"), "*.xml")) {
				var e = XDocument.Load (file).Root.Elements (element).FirstOrDefault (x => (string)x.Attribute ("name") == name);
				if (e != null)
					return e.Value;
			}
			throw new NotFoundException (kind + "/" + name);
		}

		public string GetString (int id) => value ("string", "string", id);

		public float GetDimension (int id)
		{
			var v = value ("dimen", "dimen", id).Trim ();
			var number = float.Parse (new string (v.TakeWhile (c => char.IsDigit (c) || c == '.').ToArray ()), System.Globalization.CultureInfo.InvariantCulture);
			// Any unit other than px is multiplied by Density, so sp, pt, in and mm are treated
			// like dp. Android converts each unit by its own factor.
			return v.EndsWith ("px") ? number : number * DisplayMetrics.Density;
		}

		public Graphics.Color GetColor (int id) => Graphics.Color.ParseColor (value ("color", "color", id).Trim ());

		string drawableFile (int id)
		{
			var name = AppResources.RequireName ("drawable", id);
			var dir = Path.Combine (AppResources.ResourcesDir, "drawable");
			// Only the unqualified drawable folder is searched, and the first file with that name
			// and any extension is taken. Android chooses among qualified folders.
			return (Directory.Exists (dir) ? Directory.GetFiles (dir, name + ".*").FirstOrDefault () : null) ?? throw new NotFoundException ("drawable/" + name);
		}

		public Graphics.Drawables.Drawable GetDrawable (int id)
		{
			var file = drawableFile (id);
			return new Graphics.Drawables.BitmapDrawable (Graphics.BitmapFactory.DecodeFile (file)) { Name = Path.GetFileNameWithoutExtension (file) };
		}

		/// <summary>
		/// Reads only from the drawable folder, whereas Android opens a raw resource of any type.
		/// </summary>
		public Stream OpenRawResource (int id) => File.OpenRead (drawableFile (id));
	}
}

namespace Java.IO
{
	public class FileNotFoundException : System.IO.FileNotFoundException
	{
		public FileNotFoundException (string message) : base (message) { }
	}
}
