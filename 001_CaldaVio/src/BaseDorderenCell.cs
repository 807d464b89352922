/*
 * Base list cell that loads an item's image asynchronously while guarding against cell reuse.
 * GetDrawableByURL clears the view, records the model, awaits the loader, and shows the image only
 * if the recorded model is still the same; otherwise the bitmap is recycled. Errors are logged,
 * not thrown.
 */
using System;

using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;

using CaldaVio.SL;
using CYTERIA;
using Components.Net;
using CaldaVio.ViewModels;
using CYTERIA.Logging;
using Log = CYTERIA.Logging.Log;

namespace CaldaVio
{
	public abstract class BaseDorderenCell : AbstractCellFactory<ListItemModel>.CustomCell
	{
		/// <summary>
		/// Each call replaces this with its own model, which is how an older pending load notices
		/// it is stale.
		/// </summary>
		private WeakReference<ListItemModel> _modelReference;
		private static DownloadManager s_dm;

		public BaseDorderenCell(Context context) : base(context)
		{

		}

		DownloadManager DM { get { return s_dm ?? (s_dm = CYTERIA.NavigationSystem.Container.Default.Resolve<IWebDataContainer>() as DownloadManager); } }

		public async void GetDrawableByURL(string sURL, ImageView iv, ListItemModel model)
		{
			try
			{
				iv.SetImageDrawable(null);
				_modelReference = new WeakReference<ListItemModel>(model);

				var drawable = await ImageLoader.LoadImageFromCacheOrUrlOrBundleAsync(sURL, 2130837728);
				if(drawable!=null)
				{
					ListItemModel vmReference = null;
					if(_modelReference.TryGetTarget(out vmReference))
					{
						// Example: the cell is reused for model B before model A's image arrives;
						// A's load finds B here and recycles its bitmap instead of showing it.
						if (vmReference == model)
						{
							var bitmapDrawable = iv.Drawable as BitmapDrawable;
							iv.SetImageDrawable(drawable);

							if (bitmapDrawable != null && bitmapDrawable.Bitmap != null)
							{
								bitmapDrawable.Bitmap.Dispose();
							};
						}
						else
						{
							if((drawable as BitmapDrawable).Bitmap != null)
								(drawable as BitmapDrawable).Bitmap.Recycle();
						}
					}
					else
					{
						if ((drawable as BitmapDrawable).Bitmap != null)
							(drawable as BitmapDrawable).Bitmap.Recycle();
					}

					drawable.Dispose(); // clean reference
				}
			}
			catch (Exception ex)
			{
				Log.Info(this, "GetDrawableByUrl " + ex.Message);
			}
		}
	}
}
