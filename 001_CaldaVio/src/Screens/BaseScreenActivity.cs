/*
 * Base for screen activities: after injection it locks portrait, inflates an optional wrapper
 * layout and places the subclass's LoadView result inside the wrapper's content host. Pause and
 * resume are forwarded as "Disappear" and "Appear" commands.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using CYTERIA.NavigationSystem;
using CYTERIA.Logging;


namespace CaldaVio.Screens
{
	public abstract class BaseScreenActivity : ActivityView, IView
	{
		protected abstract View LoadView (Bundle bundle); 

		protected BaseScreenActivity ()
		{
		}

		public INavigationService Nav {
			get;
			set;
		}

		protected virtual int GetResIDForBaseView(){ return -1;}
		protected virtual int GetResIDForContentHost(){ return -1;}

		public string Route{get;set;}

		public override void OnBackPressed ()
		{
			// "/home" trims to "home" with no "/", so back is ignored; a nested route such as
			// "/Ricerca/Values/x" lets the base class finish the activity.
			var canGoBack = this.Route.TrimStart('/').TrimEnd('/').Contains("/");

			if (canGoBack)
				base.OnBackPressed ();
		}

		protected override void OnCreateAndInjected(Bundle bundle)
		{
			RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;
			var baseView = createBaseView (bundle);
			if (baseView != null)
				SetContentView (baseView);

		}

		protected virtual View createBaseView (Bundle bundle)
		{
			var resID = GetResIDForBaseView ();
			// The default ID of -1 means no wrapper; then null is returned and SetContentView is
			// skipped.
			if (resID >= 0) {
				var root = LayoutInflater.Inflate (GetResIDForBaseView (), null) as ViewGroup;
				
				// GetResIDForContentHost must name a ViewGroup in the wrapper layout, or
				// FindViewById returns null and AddView throws.
				root.FindViewById<ViewGroup> (GetResIDForContentHost ())
					.AddView (LoadView (bundle));

				return root;

			} else {
				return null;
			}
		}

		protected override void OnPause ()
		{
			this.DispatchCommand("Disappear");
			base.OnPause ();
		}

		protected override void OnResume ()
		{
			this.DispatchCommand("Appear");
			base.OnResume ();
		} 
	}
}
