// Stand-in for Android.Views: the view tree, the layout inflater (Resources/layout/NAME.axml) and touch gestures.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Runtime;

namespace Android.Views
{
	public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

	public enum MeasureSpecMode { Unspecified = 0, Exactly = 1073741824, AtMost = -2147483648 }

	[Flags]
	public enum GravityFlags { NoGravity = 0, Top = 48, Bottom = 80, Left = 3, Right = 5, CenterVertical = 16, CenterHorizontal = 1, Center = 17 }

	public interface IBinder { }

	public interface IViewParent
	{
		IViewParent Parent { get; }
	}

	public class View : Java.Lang.Object
	{
		public View (Context context) { Context = context; }
		public View (Context context, Util.IAttributeSet attrs) : this (context) { }

		public Context Context { get; }
		public Content.Res.Resources Resources => Context.Resources;
		public int Id { get; set; } = -1;
		public Java.Lang.Object Tag { get; set; }
		public ViewStates Visibility { get; set; }
		public IViewParent Parent { get; internal set; }
		public ViewGroup.LayoutParams LayoutParameters { get; set; }
		public int MinimumHeight { get; private set; }
		public int Left { get; set; }
		public int Top { get; set; }
		public Animations.Animation Animation { get; set; }
		int? _width, _height;
		/// <summary>Set, or from the layout params: a match_parent view is as wide as its parent, the outermost as the screen.</summary>
		public int Width { get => _width ?? measure (LayoutParameters?.Width, p => p.Width, Context.Resources.DisplayMetrics.WidthPixels); set => _width = value; }
		public int Height { get => _height ?? measure (LayoutParameters?.Height, p => p.Height, Context.Resources.DisplayMetrics.HeightPixels); set => _height = value; }
		int measure (int? spec, Func<View, int> ofParent, int screen) =>
			spec >= 0 ? spec.Value : spec == ViewGroup.LayoutParams.WrapContent ? 0 : Parent is View p ? ofParent (p) : screen;
		public float TranslationX { get; set; }
		public float TranslationY { get; set; }
		public float ScaleX { get; set; } = 1f;
		public float ScaleY { get; set; } = 1f;
		public ViewPropertyAnimator Animate () => new ViewPropertyAnimator (this);
		public bool Enabled { get; set; } = true;
		public Graphics.Drawables.Drawable Background { get; set; }

		public event EventHandler Click;
		public event EventHandler<TouchEventArgs> Touch;
		/// <summary>
		/// Always null, even for a view in a window, where Android gives the window's token.
		/// </summary>
		public IBinder WindowToken => null;

		public class TouchEventArgs : EventArgs
		{
			public TouchEventArgs (bool handled, MotionEvent e) { Handled = handled; Event = e; }
			public bool Handled { get; set; }
			public MotionEvent Event { get; }
		}

		/// <summary>A finger's tap: down and up to the touch handlers, then a click unless they took it.</summary>
		public void Tap ()
		{
			if (Touch != null) {
				var down = new TouchEventArgs (true, new MotionEvent { Action = MotionEventActions.Down });
				Touch (this, down);
				var up = new TouchEventArgs (true, new MotionEvent { Action = MotionEventActions.Up });
				Touch (this, up);
				if (down.Handled && up.Handled)
					return;
			}
			PerformClick ();
		}

		public void SetMinimumHeight (int minHeight) => MinimumHeight = minHeight;
		/// <summary>
		/// The colour is ignored and Background stays as it was.
		/// </summary>
		public virtual void SetBackgroundColor (Graphics.Color color) { }
		public void SetBackgroundResource (int resid) => Background = Context.Resources.GetDrawable (resid);

		/// <summary>The deepest view at this point that takes clicks, as a finger on the screen reaches it.</summary>
		public View ClickTarget ()
		{
			if (this is ViewGroup g)
				for (int i = g.ChildCount - 1; i >= 0; i--) {
					var c = g.GetChildAt (i);
					var t = c.Visibility == ViewStates.Visible ? c.ClickTarget () : null;
					if (t != null)
						return t;
				}
			return Click != null || Touch != null ? this : null;
		}

		public bool PerformClick ()
		{
			Click?.Invoke (this, EventArgs.Empty);
			return Click != null;
		}

		public virtual View FindViewById (int id) => Id == id ? this : null;
		public T FindViewById<T> (int id) where T : View => (T)FindViewById (id);

		public virtual bool DispatchTouchEvent (MotionEvent e) => OnTouchEvent (e);
		public virtual bool OnTouchEvent (MotionEvent e) => false;
		public static class MeasureSpec
		{
			/// <summary>
			/// The mode is dropped, so a spec is just the size; Android packs the mode into the top
			/// two bits.
			/// </summary>
			public static int MakeMeasureSpec (int size, MeasureSpecMode mode) => size;
		}

		/// <summary>Nothing is laid out: a view measures as its layout size.</summary>
		public void Measure (int widthMeasureSpec, int heightMeasureSpec) { }
		public int MeasuredHeight => Height;

		public virtual void Invalidate () { }
		/// <summary>
		/// Always true, even for a view that cannot take focus, where Android gives false.
		/// </summary>
		public bool RequestFocus () => true;
		public void ClearAnimation () => Animation = null;
		public void RequestLayout () { }
	}

	public class ViewGroup : View, IViewParent
	{
		readonly List<View> _children = new List<View> ();

		public ViewGroup (Context context) : base (context) { }
		public ViewGroup (Context context, Util.IAttributeSet attrs) : base (context, attrs) { }

		public int ChildCount => _children.Count;
		public View GetChildAt (int index) => index >= 0 && index < _children.Count ? _children [index] : null;

		public virtual void AddView (View child) => AddView (child, -1);
		public virtual void AddView (View child, int index)
		{
			// Android throws IllegalStateException here.
			if (child.Parent != null)
				throw new InvalidOperationException ("The specified child already has a parent.");
			child.Parent = this;
			if (index < 0 || index > _children.Count)
				_children.Add (child);
			else
				_children.Insert (index, child);
		}
		public virtual void AddView (View child, LayoutParams @params)
		{
			child.LayoutParameters = @params;
			AddView (child, -1);
		}
		public virtual void RemoveView (View child)
		{
			if (_children.Remove (child))
				child.Parent = null;
		}
		public virtual void RemoveAllViews ()
		{
			_children.ForEach (c => c.Parent = null);
			_children.Clear ();
		}

		public override View FindViewById (int id)
		{
			if (Id == id)
				return this;
			foreach (var c in _children.ToList ()) {
				var v = c.FindViewById (id);
				if (v != null)
					return v;
			}
			return null;
		}

		public class LayoutParams : Java.Lang.Object
		{
			public const int FillParent = -1;
			public const int MatchParent = -1;
			public const int WrapContent = -2;
			public LayoutParams (int width, int height) { Width = width; Height = height; }
			public int Width { get; set; }
			public int Height { get; set; }
		}

		public class MarginLayoutParams : LayoutParams
		{
			public MarginLayoutParams (int width, int height) : base (width, height) { }
			public int LeftMargin { get; set; }
			public int TopMargin { get; set; }
			public int RightMargin { get; set; }
			public int BottomMargin { get; set; }
			public GravityFlags Gravity { get; set; }
			public void SetMargins (int left, int top, int right, int bottom) { LeftMargin = left; TopMargin = top; RightMargin = right; BottomMargin = bottom; }
		}
	}

	/// <summary>Builds views from Resources/layout/NAME.axml, NAME being the Resource.Layout field with that id.</summary>
	public class LayoutInflater : Java.Lang.Object
	{
		static readonly XNamespace A = "http://schemas.android.com/apk/res/android";
		readonly Context _context;

		public LayoutInflater (Context context) { _context = context; }

		public View Inflate (int resource, ViewGroup root) => Inflate (resource, root, root != null);

		public View Inflate (int resource, ViewGroup root, bool attachToRoot)
		{
			var name = AppResources.RequireName ("layout", resource);
			var file = System.IO.Path.Combine (AppResources.ResourcesDir, "layout", name + ".axml");
			var view = build (XDocument.Load (file).Root);
			if (root != null && attachToRoot) {
				root.AddView (view);
				return root;
			}
			return view;
		}

		static Type widgetType (string name)
		{
			if (name.Contains ('.'))
				return AppResources.App.GetType (name) ?? typeof(View).Assembly.GetType (name);
			return typeof(View).Assembly.GetType ("Android.Widget." + name) ?? typeof(View).Assembly.GetType ("Android.Views." + name) ?? typeof(View).Assembly.GetType ("Android.Webkit." + name);
		}

		View build (XElement e)
		{
			var type = widgetType (e.Name.LocalName) ?? throw new InvalidOperationException ("Binary XML: Error inflating class " + e.Name.LocalName);
			var ctor = type.GetConstructor (new[] { typeof(Context), typeof(Util.IAttributeSet) });
			var view = (View)(ctor != null ? ctor.Invoke (new object[] { _context, null }) : Activator.CreateInstance (type, _context));
			// Only id, text, hint, tag, visibility and orientation are applied. Other android:
			// attributes, such as onClick, gravity or margins, are ignored.
			foreach (var a in e.Attributes ().Where (x => x.Name.Namespace == A)) {
				var v = a.Value;
				switch (a.Name.LocalName) {
				case "id":
					view.Id = AppResources.Id ("id", v.Substring (v.IndexOf ('/') + 1));
					break;
				case "text":
					if (view is Widget.TextView tv) tv.Text = resolveString (v);
					break;
				case "hint":
					if (view is Widget.TextView th) th.Hint = resolveString (v);
					break;
				case "tag":
					view.Tag = new Java.Lang.String (resolveString (v));
					break;
				case "visibility":
					view.Visibility = v == "gone" ? ViewStates.Gone : v == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
					break;
				case "orientation":
					if (view is Widget.LinearLayout ll) ll.Orientation = v == "horizontal" ? Widget.Orientation.Horizontal : Widget.Orientation.Vertical;
					break;
				}
			}
			if (view is ViewGroup group)
				foreach (var c in e.Elements ()) {
					var child = build (c);
					child.LayoutParameters = layoutParams (group, c);
					group.AddView (child);
				}
			return view;
		}

		/// <summary>The layout params of the parent's kind, from layout_width and layout_height.</summary>
		ViewGroup.LayoutParams layoutParams (ViewGroup parent, XElement e)
		{
			int size (string name)
			{
				var v = (string)e.Attribute (A + name) ?? "wrap_content";
				if (v == "fill_parent" || v == "match_parent")
					return ViewGroup.LayoutParams.MatchParent;
				if (v == "wrap_content" || !char.IsDigit (v [0]))
					return ViewGroup.LayoutParams.WrapContent;
				// Any unit but px is scaled by density as dp, so sp and pt are treated as dp. A
				// value not starting with a digit, such as @dimen/x, becomes WrapContent instead
				// of being resolved.
				var n = float.Parse (new string (v.TakeWhile (ch => char.IsDigit (ch) || ch == '.').ToArray ()), System.Globalization.CultureInfo.InvariantCulture);
				return (int)(v.EndsWith ("px") ? n : n * _context.Resources.DisplayMetrics.Density);
			}
			int w = size ("layout_width"), h = size ("layout_height");
			if (parent is Widget.FrameLayout)
				return new Widget.FrameLayout.LayoutParams (w, h);
			if (parent is Widget.LinearLayout)
				return new Widget.LinearLayout.LayoutParams (w, h);
			if (parent is Widget.RelativeLayout)
				return new Widget.RelativeLayout.LayoutParams (w, h);
			return new ViewGroup.MarginLayoutParams (w, h);
		}

		string resolveString (string v) => v.StartsWith ("@string/") ? _context.Resources.GetString (AppResources.Id ("string", v.Substring (8))) : v;
	}

	/// <summary>Sets the view's properties at once: nothing is animated on this phone.</summary>
	public class ViewPropertyAnimator : Java.Lang.Object
	{
		readonly View _view;
		internal ViewPropertyAnimator (View view) { _view = view; }
		public ViewPropertyAnimator SetDuration (long duration) => this;
		public ViewPropertyAnimator TranslationX (float v) { _view.TranslationX = v; return this; }
		public ViewPropertyAnimator TranslationY (float v) { _view.TranslationY = v; return this; }
		public ViewPropertyAnimator ScaleX (float v) { _view.ScaleX = v; return this; }
		public ViewPropertyAnimator ScaleY (float v) { _view.ScaleY = v; return this; }
	}

	public class MotionEvent : Java.Lang.Object
	{
		public MotionEventActions Action { get; set; }
		public MotionEventActions ActionMasked => Action;
		public int ActionIndex => 0;
		public float X { get; set; }
		public float Y { get; set; }
		public float GetX () => X;
		public float GetY () => Y;
		/// <summary>
		/// Only one pointer exists: the index is ignored.
		/// </summary>
		public float GetX (int pointerIndex) => X;
		public float GetY (int pointerIndex) => Y;
		public int GetPointerId (int pointerIndex) => pointerIndex;
		public int FindPointerIndex (int pointerId) => pointerId == 0 ? 0 : -1;
		public int PointerCount { get; set; } = 1;
	}

	public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3, PointerDown = 5, PointerUp = 6 }

	public class GestureDetector : Java.Lang.Object
	{
		public GestureDetector (Context context, SimpleOnGestureListener listener) { }
		/// <summary>
		/// No gesture is ever detected and the listener is never called.
		/// </summary>
		public bool OnTouchEvent (MotionEvent e) => false;

		public class SimpleOnGestureListener : Java.Lang.Object
		{
			public virtual bool OnDown (MotionEvent e) => false;
			public virtual bool OnDoubleTap (MotionEvent e) => false;
			public virtual bool OnSingleTapConfirmed (MotionEvent e) => false;
		}
	}

	public class ScaleGestureDetector : Java.Lang.Object
	{
		public ScaleGestureDetector (Context context, SimpleOnScaleGestureListener listener) { }
		/// <summary>
		/// Never detects a scale, and ScaleFactor is always 1.
		/// </summary>
		public bool OnTouchEvent (MotionEvent e) => false;
		public float ScaleFactor => 1f;
		public bool IsInProgress => false;
		public float FocusX => 0f;
		public float FocusY => 0f;

		public class SimpleOnScaleGestureListener : Java.Lang.Object
		{
			public virtual bool OnScaleBegin (ScaleGestureDetector detector) => true;
			public virtual bool OnScale (ScaleGestureDetector detector) => false;
			public virtual void OnScaleEnd (ScaleGestureDetector detector) { }
		}
	}
}

namespace Android.Util
{
	public interface IAttributeSet { }

	public enum LogPriority { Verbose = 2, Debug = 3, Info = 4, Warn = 5, Error = 6 }

	public class DisplayMetrics : Java.Lang.Object
	{
		/// <summary>
		/// Fixed values, not the device's: density 2 and a 720 by 1280 screen.
		/// </summary>
		public float Density { get; set; } = 2f;
		public int WidthPixels { get; set; } = 720;
		public int HeightPixels { get; set; } = 1280;
	}

	public static class Log
	{
		static int write (string level, string tag, string msg)
		{
			// Writes to standard error, not logcat. Each call returns 0, while Android returns the
			// number of bytes written.
			Console.Error.WriteLine ("{0}/{1}: {2}", level, tag, msg);
			return 0;
		}
		public static int Debug (string tag, string msg) => write ("D", tag, msg);
		public static int Info (string tag, string msg) => write ("I", tag, msg);
		public static int Warn (string tag, string msg) => write ("W", tag, msg);
		public static int Error (string tag, string msg) => write ("E", tag, msg);
		public static int Debug (string tag, string format, params object[] args) => write ("D", tag, string.Format (format, args));
		public static int Info (string tag, string format, params object[] args) => write ("I", tag, string.Format (format, args));
		public static int Error (string tag, string format, params object[] args) => write ("E", tag, string.Format (format, args));
		public static int Verbose (string tag, string msg) => write ("V", tag, msg);
		/// <summary>
		/// Always true, whereas Android by default logs only Info and above, so Debug and Verbose
		/// give false there.
		/// </summary>
		public static bool IsLoggable (string tag, LogPriority level) => true;
	}
}
namespace Android.Util { public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2 } }

namespace Android.Views.InputMethods
{
	public enum ImeAction { None = 1, Go = 2, Search = 3, Send = 4, Next = 5, Done = 6 }
	public enum HideSoftInputFlags { None = 0 }

	/// <summary>The phone has no soft keyboard on screen: hiding it does nothing.</summary>
	public enum ShowFlags { Implicit = 1, Forced = 2 }

	public class InputMethodManager : Java.Lang.Object
	{
		public bool ShowSoftInput (View view, ShowFlags flags) => true;
		public bool HideSoftInputFromWindow (IBinder windowToken, HideSoftInputFlags flags) => true;
	}
}
