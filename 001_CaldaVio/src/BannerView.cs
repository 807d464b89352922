/*
 * Shows a rotating strip of banner images. LoadBanner fetches the banner records and gets each
 * image from the download manager's local copy or through ImageLoader. It wraps each image in a
 * BannerLink and binds the set as pages of a MultipageView. After binding, a timer advances the
 * pages every five seconds on the UI thread, returning to the first page after the last. Dispose
 * sets a flag that LoadBanner checks after each await, then stops and releases the timer.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using System.Collections.Generic;
using Components.Droid.Controls;
using CaldaVio.Models;
using CYTERIA;
using System.Threading.Tasks;
using System.Timers;

namespace CaldaVio
{
	public class BannerView:Android.Widget.FrameLayout
	{
		MultipageView _mv;
		ImageAdapter _imageAdapter;
		List<BannerLink> _images;
		public Timer timerBanner;
		bool _disposed;

		Context _ctx;

		public BannerView (Android.Content.Context ctx):base(ctx) {
			_ctx = ctx;
			LoadBanner ();
		}

		/// <summary>
		/// Resolved from the container on every access; the as cast gives null if the registered
		/// IWebDataContainer is not a DownloadManager.
		/// </summary>
		Components.Net.DownloadManager dc
		{
			get{
				return CYTERIA.NavigationSystem.Container.Default.Resolve<CYTERIA.IWebDataContainer> () as Components.Net.DownloadManager;
			}
		}
		public async Task<Android.Graphics.Drawables.Drawable> GetDrawableByURL(string sURL)
		{
			bool isLocalCopyExisted = dc.LocalCopyExists (sURL);
			Android.Graphics.Drawables.Drawable drawableHead = null;
			if (isLocalCopyExisted) {
				string strLocalFilePath = dc.GetFilePath (sURL);
				drawableHead = Android.Graphics.Drawables.Drawable.CreateFromPath (strLocalFilePath);
			} else {
				drawableHead = await ImageLoader.LoadImageFromUrlOrBundleAsync (sURL, Resource.Drawable.default_small_banner_330x109, 100, false);
			}
			return drawableHead;
		}

		public async void LoadBanner ()
		{
			var imgs = await App.BannerManager.LoadBannersAsync ();
			// A view disposed while the banners load builds no pages and starts no timer.
			if (_disposed) return;
			// A single horizontal banner makes the whole set ImageLink: types vertical and
			// horizontal give two ImageLinks, while a set with no horizontal entry gives a
			// BannerSimple for each entry.
			bool isSimple = true;
			foreach (var b in imgs) {
				if (b.TypeBanner == "horizontal") {
					isSimple = false;
					break;
				}
			}
			_images = new List<BannerLink> ();
			foreach (var b in imgs) {
				var d = await GetDrawableByURL (b.Url);
				if (_disposed) return;
				BannerLink bannerlink = isSimple ? new BannerSimple ()  : new ImageLink () ;
				bannerlink.BannerImage = d;
				bannerlink.URL = b.Link;
				_images.Add (bannerlink);
			}
			// The pages show the loaded images; the timer below turns them.
			_imageAdapter = new ImageAdapter ();
			_images.ForEach (bl => _imageAdapter.AddImage (bl.BannerImage, bl.URL));
			_mv = new MultipageView (_ctx) { Source = _imageAdapter };
			AddView (_mv);
			_mv.Bind ();
			timerBanner = new Timer (5000);
			timerBanner.Elapsed += new ElapsedEventHandler (OnBannerTimerElapsed);
			timerBanner.Start ();
		}


		protected override void Dispose (bool disposing){
			_disposed = true;
			if (timerBanner != null) {
				timerBanner.Stop ();
				timerBanner.Dispose ();
				timerBanner = null;
			}
			_imageAdapter = null;
			_images = null;
			base.Dispose (disposing);
		}

		/// <summary>
		/// Timer Elapsed fires on a pool thread, so the page change is posted to the UI thread,
		/// which needs the constructor's context to be an Activity.
		/// </summary>
		private void OnBannerTimerElapsed(object sender, ElapsedEventArgs e){
			(_ctx as Activity).RunOnUiThread (()=>{
				if (_imageAdapter != null) {
					var next = _mv.CurrentPage + 1;
					if (next > _imageAdapter.Imgs.Count - 1) {
						next = 1;
						_mv.FocusPage(0,false);
					} else {
						_mv.FocusPage(next,true);
					}
				}
			});
		}
	}
}
