/*
 * A pager scroller with two modes: in slideshow mode every scroll runs 3000 ms with an
 * accelerate-decelerate curve, otherwise it uses the requested duration with a decelerating curve.
 * It takes effect once installed through MultipageView.CustomScroller, and touching a page there
 * swaps the default scroller back in.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using SQLite;
using Newtonsoft.Json;
using CYTERIA.Properties;
using System.Timers;
using Android.Activities.Services;
using Android.Views.InputMethods;
using Components.Droid.Controls;
using Android.Views.Animations;
using Android.Widget;
using Android.Util;
using Android.Graphics.Drawables;
using Android.Support.V4.Util;
using Android.Support.V4.View;
using Android.InputMethodServices;

namespace CaldaVio.UI
{
	public class SlowSpeedScroller:Components.Droid.Controls.MultipageView.MultipageViewScroller {
		Android.Views.Animations.IInterpolator _interpolator;
		Android.Views.Animations.IInterpolator _normalInterpolator;
		Android.Views.Animations.IInterpolator _slideshowInterpolator;

		public SlowSpeedScroller (Components.Droid.Controls.MultipageView mpv) : base(mpv){
			_normalInterpolator = new DecelerateInterpolator ();
			_slideshowInterpolator = new AccelerateDecelerateInterpolator ();
			Interpolator = _normalInterpolator;
		}
		int mDuration = 3000;

		public Android.Views.Animations.IInterpolator Interpolator {
			get {
				return _interpolator;
			}
			set {
				// Change from android.widget.Scroller.mInterpolator
				IntPtr cl = JNIEnv.FindClass ("android/widget/Scroller");
				// Overwrites android.widget.Scroller's private mInterpolator through JNI; a null
				// value leaves the Java interpolator in place but is still recorded, so
				// IsInSlideShow reads false.
				IntPtr fd = JNIEnv.GetFieldID (cl, "mInterpolator", "Landroid/view/animation/Interpolator;");

				if(value != null){
					JNIEnv.SetField (Handle, fd, value.Handle);
				}

				_interpolator = value;
			}
		}
		public bool IsInSlideShow{
			get {
				// Compared by reference, so only the instance created in the constructor counts as
				// slideshow mode.
				return Interpolator == _slideshowInterpolator;
			}
			set {
				if (value == false) {
					Interpolator = _normalInterpolator;
				} else {
					Interpolator = _slideshowInterpolator;
				}
			}
		}
		public override void StartScroll (int startX, int startY, int dx, int dy, int duration){
			int mduration = duration;
			if (IsInSlideShow) {
				mduration = mDuration;
			}
			base.StartScroll (startX, startY, dx, dy, mduration);
		}
	}
}
