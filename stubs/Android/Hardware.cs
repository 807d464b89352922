// Stand-in for Android.Hardware: the accelerometer, fed by the device's shake command.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.Hardware
{
	public enum SensorType { Accelerometer = 1 }
	public enum SensorDelay { Fastest = 0, Game = 1, Ui = 2, Normal = 3 }
	public enum SensorStatus { Unreliable = 0, AccuracyLow = 1, AccuracyMedium = 2, AccuracyHigh = 3 }

	public class Sensor : Java.Lang.Object
	{
		public SensorType Type { get; internal set; }
	}

	public class SensorEvent : Java.Lang.Object
	{
		public Sensor Sensor { get; internal set; }
		public IList<float> Values { get; internal set; }
	}

	public interface ISensorEventListener
	{
		void OnAccuracyChanged (Sensor sensor, SensorStatus accuracy);
		void OnSensorChanged (SensorEvent e);
	}

	public class SensorManager : Java.Lang.Object
	{
		internal static readonly SensorManager Instance = new SensorManager ();
		static readonly Sensor s_accelerometer = new Sensor { Type = SensorType.Accelerometer };
		readonly List<ISensorEventListener> _listeners = new List<ISensorEventListener> ();

		public Sensor GetDefaultSensor (SensorType type) => type == SensorType.Accelerometer ? s_accelerometer : null;
		/// <summary>
		/// The sensor and rate are ignored, and true is returned even for a null sensor, where
		/// Android returns false.
		/// </summary>
		public bool RegisterListener (ISensorEventListener listener, Sensor sensor, SensorDelay rate)
		{
			if (!_listeners.Contains (listener))
				_listeners.Add (listener);
			return true;
		}
		public void UnregisterListener (ISensorEventListener listener, Sensor sensor) => _listeners.Remove (listener);

		/// <summary>An accelerometer reading, handed to the listeners on the UI thread.</summary>
		public static void Feed (float x, float y, float z) => OS.Looper.MainLooper.Invoke (() => {
			var e = new SensorEvent { Sensor = s_accelerometer, Values = new[] { x, y, z } };
			Instance._listeners.ToList ().ForEach (l => l.OnSensorChanged (e));
			return 0;
		});
	}
}

namespace Android.Runtime
{
	[AttributeUsage (AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
	public sealed class GeneratedEnumAttribute : Attribute { }

	/// <summary>No Java VM here: lookups give no handle and setting a field does nothing.</summary>
	public static class JNIEnv
	{
		public static IntPtr FindClass (string classname) => IntPtr.Zero;
		public static IntPtr GetFieldID (IntPtr jclass, string name, string sig) => IntPtr.Zero;
		public static void SetField (IntPtr jobject, IntPtr jfieldID, IntPtr val) { }
		public static void DeleteGlobalRef (IntPtr jobject) { }
	}
}

namespace Android.Views.Animations
{
	public interface IInterpolator { }

	public class Animation : Java.Lang.Object { }

	public class TranslateAnimation : Animation
	{
		public TranslateAnimation (float fromXDelta, float toXDelta, float fromYDelta, float toYDelta) { }
	}
}

namespace Android.Widget
{
	public class Scroller : Java.Lang.Object
	{
		public Scroller (Content.Context context) { }
		public Scroller (Content.Context context, Views.Animations.IInterpolator interpolator) { }
		public Scroller (Content.Context context, Views.Animations.IInterpolator interpolator, bool flywheel) { }
		public virtual void StartScroll (int startX, int startY, int dx, int dy, int duration) { }
	}
}

namespace Android.Support.V4.View
{
	/// <summary>Shows the adapter's current page only.</summary>
	public class ViewPager : Views.ViewGroup
	{
		PagerAdapter _adapter;
		IOnPageChangeListener _listener;

		public ViewPager (Content.Context context) : base (context) { }

		public interface IOnPageChangeListener
		{
			void OnPageScrollStateChanged (int state);
			void OnPageScrolled (int position, float positionOffset, int positionOffsetPixels);
			void OnPageSelected (int position);
		}

		public PagerAdapter Adapter
		{
			get => _adapter;
			set {
				_adapter = value;
				CurrentItem = 0;
				show ();
			}
		}

		public int CurrentItem { get; private set; }

		public void SetOnPageChangeListener (IOnPageChangeListener listener) => _listener = listener;

		public void SetCurrentItem (int item, bool smoothScroll)
		{
			// The item is not clamped to the adapter's range as on Android. OnPageSelected fires
			// even when the item is unchanged, which Android skips.
			CurrentItem = item;
			show ();
			_listener?.OnPageSelected (item);
			_listener?.OnPageScrollStateChanged (0);
		}

		void show ()
		{
			RemoveAllViews ();
			if (_adapter != null && CurrentItem < _adapter.Count)
				_adapter.InstantiateItem (this, CurrentItem);
		}
	}

	public abstract class PagerAdapter : Java.Lang.Object
	{
		public abstract int Count { get; }
		public abstract bool IsViewFromObject (Views.View view, Java.Lang.Object obj);
		public virtual Java.Lang.Object InstantiateItem (Views.ViewGroup container, int position) => null;
		public virtual void DestroyItem (Views.ViewGroup container, int position, Java.Lang.Object obj) { }
		/// <summary>
		/// Does nothing here, so the pager keeps its view until Adapter or SetCurrentItem is set
		/// again.
		/// </summary>
		public void NotifyDataSetChanged () { }
	}
}
