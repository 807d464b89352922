/*
 * Activity for the "/loader" and "/loader-{Language}" routes that shows LoaderLayout. Through the
 * two GetResID overrides it gives BaseScreenActivity LoaderLayout as its base view and
 * LoaderContentHost as the content host, and LoadView also inflates LoaderLayout into a new
 * FrameLayout as the screen's content. The LoaderViewModel reference is cleared in OnDestroy.
 */
using CYTERIA;
using CaldaVio;
using CaldaVio.Screens;
using CaldaVio.ViewModels;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using CYTERIA.NavigationSystem;
using CYTERIA.Logging;
using Java.Lang;

using Android.Runtime;


namespace CaldaVio.Screens
{
	[NSRoute("/loader", false)]
	[NSRoute("/loader-{Language}", false)]
	[Android.Runtime.Preserve(AllMembers=true)]
	[Activity]
	public class LoaderScreenActivity : BaseScreenActivity
	{
		public LoaderScreenActivity() {}
		public LoaderViewModel Model {get;set;}
		protected override void OnCreateAndInjected(Android.OS.Bundle bundle)
		{
			base.OnCreateAndInjected(bundle);
		}
		protected override int GetResIDForBaseView ()
		{
			return Resource.Layout.LoaderLayout;
		}
		protected override int GetResIDForContentHost ()
		{
			return Resource.Id.LoaderContentHost;
		}
		protected override View LoadView (Android.OS.Bundle bundle)
		{
			var container = new FrameLayout(this); 
			// The same layout as GetResIDForBaseView is inflated again here into a separate frame,
			// which becomes the view this method returns.
			this.LayoutInflater.Inflate(Resource.Layout.LoaderLayout, container);
			return container;
		}
		protected override void OnStart ()
		{
			base.OnStart ();
		}
		
		protected override void OnDestroy ()
		{
			Model = null;
			base.OnDestroy ();
		}
	}
}
