/*
 * List cell for CanaliItemModel. The constructor inflates VacanzeCellLayout and styles the title
 * label. UpdateWithItem upper-cases the title and looks up a bundled drawable named "v" plus the
 * lower-cased Image value. It then shows that drawable through this class's own GetDrawableByURL
 * overload, which takes a resource id and reads a local resource, not a URL.
 */
using System;
using System.Collections.Generic;
using CYTERIA;
using CaldaVio;
using CaldaVio.Screens;
using CaldaVio.ViewModels;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Runtime;
using Java.Lang;
using CYTERIA.NavigationSystem;
using CYTERIA.Logging;
using System.Runtime;
using Components.Net;
using Android.Graphics.Drawables;

namespace CaldaVio
{
	public class VacanzeCell : AbstractCellFactory<ListItemModel>.CustomCell
	{
		private ImageView img;
		private TextView lbTitolo;	

		/// <summary>
		/// Holds the bound item without keeping it alive; it is replaced on every bind.
		/// </summary>
		private WeakReference<ListItemModel> _modelReference;
		private CellUtils cellutil;

		public VacanzeCell (Context context) : base(context) 
		{
			this.Initialize ();
		}

		private void Initialize()
		{
			var inflater = (this.Context as Activity).LayoutInflater;
			inflater.Inflate (Resource.Layout.VacanzeCellLayout, this);
			cellutil = new CellUtils ();
			img = FindViewById<ImageView> (Resource.Id.vacanze_picture);
			lbTitolo =  FindViewById<TextView> (Resource.Id.vacanze_titolo);
			lbTitolo.SetTypeface (Measures.GetTFSemiBold(this.Context), TypefaceStyle.Normal);
			lbTitolo.SetTextSize (ComplexUnitType.Px,this.Resources.GetDimension(Resource.Dimension.Dim16));
		}

		override public void UpdateWithItem (IEnumerable<ListItemModel> source, ListItemModel item, ViewGroup tableView) {

			// Throws InvalidCastException if the item is not a CanaliItemModel.
			var cit = (CanaliItemModel)item;
			_modelReference = new WeakReference<ListItemModel>(item);
			lbTitolo.Text = cit.Titolo.ToUpper();
			// Example: Image "Mare" gives the name "vmare". GetIdentifier returns 0 when no
			// drawable has that name, and Resources.GetDrawable(0) then throws
			// Resources.NotFoundException.
			var id = Resources.GetIdentifier("v" + cit.Image.ToLower(), "drawable", this.Context.PackageName);
			GetDrawableByURL (id, img, item);

		}

		/// <summary>
		/// Resolves the registered IWebDataContainer and casts it with "as", so the result is null
		/// when the registered instance is not a DownloadManager.
		/// </summary>
		DownloadManager dc {
			get {
				return CYTERIA.NavigationSystem.Container.Default.Resolve<CYTERIA.IWebDataContainer> () as DownloadManager;
			}
		}

		public async void GetDrawableByURL(int iRes, ImageView iv, ListItemModel model)
		{
			bool stream = true;
			Drawable img = Resources.GetDrawable (iRes);

			if (stream)
				iv.SetImageDrawable (img);
			// Dispose releases only the managed wrapper; the ImageView keeps its own reference to
			// the Java drawable set above.
			img.Dispose ();
		}
	}
}
