// Stand-in for Android.Runtime of Mono.Android: attributes, and the resource table of the app.
using System;
using System.Linq;
using System.Reflection;

namespace Android.Runtime
{
	[AttributeUsage (AttributeTargets.All)]
	public sealed class PreserveAttribute : Attribute
	{
		public bool AllMembers { get; set; }
		public bool Conditional { get; set; }
	}

	public enum JniHandleOwnership { DoNotTransfer, TransferLocalRef, TransferGlobalRef }

	public static class ResourceIdManager
	{
		static bool s_done;

		/// <summary>Calls the app's Resource.UpdateIdValues once, as Xamarin does.</summary>
		public static void UpdateIdValues ()
		{
			if (s_done || AppResources.Table == null)
				return;
			s_done = true;
			AppResources.Table.GetMethod ("UpdateIdValues")?.Invoke (null, null);
		}
	}

	/// <summary>The app's resource table (the Resource class with a Layout class) and the files under Resources/.</summary>
	public static class AppResources
	{
		public static Assembly App { get; private set; }
		public static Type Table { get; private set; }
		public static string ResourcesDir { get; private set; }
		public static string AssetsDir { get; private set; }

		public static void Load (Assembly app, string root)
		{
			App = app;
			Table = app.GetTypes ().FirstOrDefault (t => t.Name == "Resource" && t.GetNestedType ("Layout") != null);
			ResourcesDir = System.IO.Path.Combine (root, "Resources");
			AssetsDir = System.IO.Path.Combine (root, "Assets");
		}

		static FieldInfo[] fields (string kind)
		{
			var nested = Table?.GetNestedType (kind switch { "anim" => "Animation", "string" => "String", "color" => "Color", "dimen" => "Dimension", _ => char.ToUpper (kind [0]) + kind.Substring (1) });
			return nested?.GetFields (BindingFlags.Public | BindingFlags.Static) ?? new FieldInfo[0];
		}

		public static int Id (string kind, string name)
		{
			var f = fields (kind).FirstOrDefault (x => x.Name == name);
			return f == null ? 0 : (int)f.GetValue (null);
		}

		public static string Name (string kind, int id)
		{
			return fields (kind).FirstOrDefault (x => (int)x.GetValue (null) == id)?.Name;
		}

		/// <summary>The name of a resource id, or an exception as on Android for an id the app does not ship.</summary>
		public static string RequireName (string kind, int id)
		{
			return Name (kind, id) ?? throw new Content.Res.Resources.NotFoundException ("Resource ID #0x" + id.ToString ("x") + " (" + kind + ")");
		}
	}
}
