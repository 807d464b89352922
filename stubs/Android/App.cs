// Stand-in for Android.App: Application, Activity and the attributes the manifest merge reads, and
// AppProcess, the part of the phone that starts the app and runs its activity stack on the main looper.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
	[AttributeUsage (AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public bool MainLauncher { get; set; }
		public string Theme { get; set; }
		public string Icon { get; set; }
		public Content.PM.ScreenOrientation ScreenOrientation { get; set; }
		public bool NoHistory { get; set; }
	}

	[AttributeUsage (AttributeTargets.Class)]
	public sealed class ApplicationAttribute : Attribute
	{
		public string Theme { get; set; }
		public bool LargeHeap { get; set; }
		public string Label { get; set; }
		public string Icon { get; set; }
	}

	public class Application : ContextWrapper
	{
		public static Context Context { get; internal set; }
		public static SynchronizationContext SynchronizationContext => Looper.MainLooper.Context;

		internal readonly List<IActivityLifecycleCallbacks> Callbacks = new List<IActivityLifecycleCallbacks> ();

		public Application () { }
		public Application (IntPtr javaReference, JniHandleOwnership transfer) { }

		public virtual void OnCreate () { }
		public virtual void OnLowMemory () { }
		public void RegisterActivityLifecycleCallbacks (IActivityLifecycleCallbacks callback) => Callbacks.Add (callback);

		public interface IActivityLifecycleCallbacks
		{
			void OnActivityCreated (Activity activity, Bundle savedInstanceState);
			void OnActivityDestroyed (Activity activity);
			void OnActivityPaused (Activity activity);
			void OnActivityResumed (Activity activity);
			void OnActivitySaveInstanceState (Activity activity, Bundle outState);
			void OnActivityStarted (Activity activity);
			void OnActivityStopped (Activity activity);
		}
	}

	public class Activity : ContextWrapper
	{
		View _content;
		internal bool Started, Resumed, Destroyed, Finishing;

		public Intent Intent { get; set; }
		public Content.PM.ScreenOrientation RequestedOrientation { get; set; }
		public LayoutInflater LayoutInflater => new LayoutInflater (this);
		public Application Application => (Application)App.Application.Context;
		public View ContentView => _content;
		public bool IsFinishing => Finishing;

		static void each (Action<Application.IActivityLifecycleCallbacks> a) => ((Application)App.Application.Context).Callbacks.ToList ().ForEach (a);

		protected virtual void OnCreate (Bundle savedInstanceState) => each (c => c.OnActivityCreated (this, savedInstanceState));
		protected virtual void OnStart () => each (c => c.OnActivityStarted (this));
		protected virtual void OnRestart () { }
		protected virtual void OnResume () => each (c => c.OnActivityResumed (this));
		protected virtual void OnPause () => each (c => c.OnActivityPaused (this));
		protected virtual void OnStop () => each (c => c.OnActivityStopped (this));
		protected virtual void OnDestroy () => each (c => c.OnActivityDestroyed (this));

		internal void PerformCreate (Bundle b) => OnCreate (b);
		internal void PerformStart () { if (!Started) { Started = true; OnStart (); } }
		internal void PerformRestart () { if (!Started) { OnRestart (); PerformStart (); } }
		internal void PerformResume () { if (!Resumed) { Resumed = true; OnResume (); } }
		internal void PerformPause () { if (Resumed) { Resumed = false; OnPause (); } }
		internal void PerformStop () { PerformPause (); if (Started) { Started = false; OnStop (); } }
		internal void PerformDestroy () { PerformStop (); if (!Destroyed) { Destroyed = true; OnDestroy (); } }

		public virtual void OnBackPressed () => Finish ();
		public virtual void Finish () => AppProcess.Finish (this);

		public void SetContentView (View view) => _content = view;
		public void SetContentView (int layoutResID) => _content = LayoutInflater.Inflate (layoutResID, null);

		public virtual View FindViewById (int id) => _content?.FindViewById (id);
		public T FindViewById<T> (int id) where T : View => (T)FindViewById (id);

		public virtual void OnWindowFocusChanged (bool hasFocus) { }
		Views.Window _window;
		public Views.Window Window => _window ?? (_window = new Views.Window (this));
		/// <summary>
		/// BaseContext is the activity itself in this stub, while on Android it is the context that
		/// the activity wraps.
		/// </summary>
		public Context BaseContext => this;

		public void RunOnUiThread (Action action)
		{
			if (Looper.MainLooper.IsCurrentThread)
				action ();
			else
				Looper.MainLooper.Post (action);
		}

		public void OverridePendingTransition (int enterAnim, int exitAnim)
		{
			AppResources.RequireName ("anim", enterAnim);
			AppResources.RequireName ("anim", exitAnim);
		}
	}

	/// <summary>The phone's side of the app: its process, its data folder and its activity stack.</summary>
	public static partial class AppProcess
	{
		public static string DataDir { get; private set; }
		public static string PackageName { get; private set; } = "app";
		public static Assembly AppAssembly { get; private set; }
		public static readonly List<Activity> Stack = new List<Activity> ();
		/// <summary>Intents that no in-app class answers: the device shows them as another app being opened.</summary>
		public static readonly List<Intent> ExternalIntents = new List<Intent> ();

		public static Activity Top => Stack.LastOrDefault ();

		static IEnumerable<(Type type, T attr)> attributed<T> () where T : Attribute =>
			AppAssembly.GetTypes ().Select (t => (t, t.GetCustomAttribute<T> ())).Where (x => x.Item2 != null);

		/// <summary>Installs the app: its files, its package name and its data folder.</summary>
		public static void Install (Assembly app, string dataDir)
		{
			AppAssembly = app;
			DataDir = System.IO.Path.GetFullPath (dataDir);
			var root = System.IO.Path.GetDirectoryName (app.Location);
			AppResources.Load (app, root);
			var manifest = System.IO.Path.Combine (root, "Properties", "AndroidManifest.xml");
			if (System.IO.File.Exists (manifest))
				PackageName = (string)System.Xml.Linq.XDocument.Load (manifest).Root.Attribute ("package") ?? PackageName;
			// Android's process cwd is "/".
			System.IO.Directory.SetCurrentDirectory ("/");
			Environment.SetEnvironmentVariable ("HOME", System.IO.Path.Combine (DataDir, "files"));
			System.IO.Directory.CreateDirectory (System.IO.Path.Combine (DataDir, "files"));
		}

		/// <summary>Starts the app as the launcher does: its Application, then its main activity.</summary>
		public static void Launch ()
		{
			Looper.MainLooper.Post (() => {
				var appType = attributed<ApplicationAttribute> ().Select (x => x.type).FirstOrDefault () ?? typeof(Application);
				var ctor = appType.GetConstructor (new[] { typeof(IntPtr), typeof(JniHandleOwnership) });
				var application = (Application)(ctor != null ? ctor.Invoke (new object[] { IntPtr.Zero, JniHandleOwnership.DoNotTransfer }) : Activator.CreateInstance (appType));
				App.Application.Context = application;
				application.OnCreate ();
				var launcher = attributed<ActivityAttribute> ().First (x => x.attr.MainLauncher).type;
				StartActivity (application, new Intent (application, launcher) { Action = Intent.ActionMain, Flags = ActivityFlags.NewTask });
			});
		}

		public static void StartActivity (Context from, Intent intent)
		{
			if (intent.Component == null || !typeof(Activity).IsAssignableFrom (intent.Component)) {
				ExternalIntents.Add (intent);
				Console.Error.WriteLine ("I/ActivityManager: START external {0} {1} {2}", intent.Action, intent.Data, intent.Type);
				return;
			}
			Looper.MainLooper.Post (() => {
				var below = Top;
				below?.PerformPause ();
				var activity = (Activity)Activator.CreateInstance (intent.Component);
				activity.Intent = intent;
				if (intent.Flags.HasFlag (ActivityFlags.ClearTop)) {
					var same = Stack.FindLastIndex (a => a.GetType () == intent.Component);
					if (same >= 0)
						Stack.Skip (same).Reverse ().ToList ().ForEach (destroy);
				}
				var cleared = intent.Flags.HasFlag (ActivityFlags.NewTask | ActivityFlags.ClearTask) ? Stack.ToList () : new List<Activity> ();
				Stack.Add (activity);
				activity.PerformCreate (null);
				if (activity.Finishing) {
					destroy (activity);
					below?.PerformResume ();
					return;
				}
				activity.PerformStart ();
				activity.PerformResume ();
				activity.OnWindowFocusChanged (true);
				below?.PerformStop ();
				cleared.AsEnumerable ().Reverse ().ToList ().ForEach (destroy);
			});
		}

		static void destroy (Activity a)
		{
			Stack.Remove (a);
			a.PerformDestroy ();
		}

		public static void Finish (Activity activity)
		{
			if (activity.Finishing)
				return;
			activity.Finishing = true;
			Looper.MainLooper.Post (() => {
				if (!Stack.Contains (activity))
					return;
				var wasTop = Top == activity;
				activity.PerformPause ();
				Stack.Remove (activity);
				if (wasTop && Top != null) {
					Top.PerformRestart ();
					Top.PerformResume ();
				}
				activity.PerformDestroy ();
			});
		}

		/// <summary>The Back key.</summary>
		public static void Back () => Looper.MainLooper.Post (() => Top?.OnBackPressed ());

		/// <summary>The Home key: the top activity goes to the background.</summary>
		public static void Pause () => Looper.MainLooper.Post (() => Top?.PerformStop ());

		/// <summary>The app brought back from the background.</summary>
		public static void Resume () => Looper.MainLooper.Post (() => { Top?.PerformRestart (); Top?.PerformResume (); });
	}
}

namespace Android.Content
{
	public class DialogClickEventArgs : EventArgs
	{
		public DialogClickEventArgs (int which) { Which = which; }
		public int Which { get; }
	}
}

namespace Android.App
{
	/// <summary>A dialog keeps its title, message, buttons and items; the device presses them.</summary>
	public class AlertDialog : Java.Lang.Object
	{
		public static readonly List<AlertDialog> Open = new List<AlertDialog> ();

		public string Title { get; private set; }
		public string Message { get; private set; }
		public bool Cancelable { get; private set; } = true;
		/// <summary>The buttons (positive, negative, neutral) or the items of a list.</summary>
		public readonly List<(string text, EventHandler<DialogClickEventArgs> handler, int which)> Choices = new List<(string, EventHandler<DialogClickEventArgs>, int)> ();

		public event EventHandler DismissEvent;

		public void SetTitle (string title) => Title = title;
		public void SetMessage (string message) => Message = message;
		/// <summary>
		/// The icon is ignored in this stub, while Android shows it in the dialog's title.
		/// </summary>
		public void SetIcon (int iconId) { }
		public void SetButton (string text, EventHandler<DialogClickEventArgs> handler) => Choices.Add ((text, handler, -1));

		public void Show ()
		{
			if (!Open.Contains (this))
				Open.Add (this);
		}

		public void Dismiss ()
		{
			if (Open.Remove (this))
				DismissEvent?.Invoke (this, EventArgs.Empty);
		}

		/// <summary>Presses button or item N: its handler runs, then the dialog closes.</summary>
		public void Press (int n)
		{
			var c = Choices [n];
			c.handler?.Invoke (this, new DialogClickEventArgs (c.which));
			Dismiss ();
		}

		public class Builder
		{
			readonly AlertDialog _dialog = new AlertDialog ();
			/// <summary>
			/// The context is ignored in this stub, while Android's builder uses it for the
			/// dialog's theme.
			/// </summary>
			public Builder (Context context) { }
			public Builder SetTitle (string title) { _dialog.Title = title; return this; }
			public Builder SetMessage (string message) { _dialog.Message = message; return this; }
			public Builder SetCancelable (bool cancelable) { _dialog.Cancelable = cancelable; return this; }
			public Builder SetPositiveButton (string text, EventHandler<DialogClickEventArgs> handler) { _dialog.Choices.Add ((text, handler, -1)); return this; }
			public Builder SetNegativeButton (string text, EventHandler<DialogClickEventArgs> handler) { _dialog.Choices.Add ((text, handler, -2)); return this; }
			public Builder SetNeutralButton (string text, EventHandler<DialogClickEventArgs> handler) { _dialog.Choices.Add ((text, handler, -3)); return this; }
			public Builder SetItems (string[] items, EventHandler<DialogClickEventArgs> handler)
			{
				for (int i = 0; i < items.Length; i++)
					_dialog.Choices.Add ((items [i], handler, i));
				return this;
			}
			/// <summary>
			/// The icon is ignored in this stub, while Android's builder puts it in the dialog's
			/// title.
			/// </summary>
			public Builder SetIcon (int iconId) => this;
			/// <summary>
			/// Every call returns the builder's single dialog in this stub, while Android's builder
			/// makes a new dialog on each call.
			/// </summary>
			public AlertDialog Create () => _dialog;
			public AlertDialog Show ()
			{
				_dialog.Show ();
				return _dialog;
			}
		}
	}
}
