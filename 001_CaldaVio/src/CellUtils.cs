/*
 * Loads an image into a list cell's ImageView. It prefers a locally downloaded copy and falls back
 * to the image loader with a placeholder.
 */
using System;

using Android.Content.Res;
using Android.Graphics;
using Android.Net;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using CYTERIA;
using CYTERIA.DownloadManager;
using CYTERIA.NavigationSystem;
using Android.Graphics.Drawables;
using CaldaVio.ViewModels;

namespace CaldaVio
{
    public class CellUtils
    {
        public Components.Net.DownloadManager WebData
        {
            get { return Container.Default.Resolve<CYTERIA.IWebDataContainer>() as Components.Net.DownloadManager; }
        }
        
		public WeakReference<ListItemModel> ModelReference;
		
        public async void GetDrawableByURL(string sURL, ImageView iv, ListItemModel model)
        {
            // The old bitmap is detached and recycled first, so the view stays empty until the new
            // image arrives.
            if (iv.Drawable is BitmapDrawable)
            {
                using (var bm=(iv.Drawable as BitmapDrawable).Bitmap) {
                    iv.SetImageDrawable(null);
                    bm.Recycle();
                }
            }

            var filecopy = WebData.LocalCopyExists(sURL);

            Drawable result = null;

            if (filecopy)
            {
                var path = WebData.GetFilePath(sURL);
                result = Drawable.CreateFromPath(path);
            }

            // Reached when there is no local copy or the cached file could not be decoded.
            if (result == null)
				result = await CYTERIA.ImageLoader.LoadImageFromUrlOrBundleAsync(sURL, Resource.Drawable.placeholder);

            if (result!=null) {

				ListItemModel current = null;
				// Cells are reused, so the image is applied only if ModelReference still points at
				// the model this load began for. A late result therefore never lands on a cell
				// that now shows another item.
				if (ModelReference.TryGetTarget(out current) && current == model)
                    iv.SetImageDrawable(result);
                
				result.Dispose();
            }
        }
    }
}
