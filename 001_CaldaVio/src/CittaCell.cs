/*
 * A list cell that shows a city's photo and its name in upper case. The layout is inflated and its
 * views found once, then UpdateWithItem refills them for each item shown.
 */
using System;
using Android.Content;
using System.Collections.Generic;
using Android.Graphics.Drawables;
using Android.Graphics;
using CYTERIA;
using Android.App;
using Android.Views;
using CaldaVio.ViewModels;
using Android.Widget;
using CaldaVio.UI;
using Android.Util;
using Android.Content.Res;

namespace CaldaVio
{
	public class CittaCell : BaseDorderenCell
	{
		ImageView _img;
		TextView _titolo;

		public CittaCell (Context context) : base (context)
		{
			Initialize ();
		}

		private void Initialize()
		{
			(Context as Activity).LayoutInflater.Inflate(Resource.Layout.CittaItem, this);

			_img = FindViewById<ImageView>(Resource.Id.CittaItem_imgCitta);

			_titolo = FindViewById<TextView>(Resource.Id.CittaItem_txtNome);
            _titolo.SetTypeface(Measures.GetTFBold(this.Context), TypefaceStyle.Normal);
            _titolo.SetTextSize(ComplexUnitType.Px, this.Resources.GetDimension(Resource.Dimension.font_verysmall_18));
		}

		public override void UpdateWithItem (IEnumerable<ListItemModel> source, ListItemModel item, ViewGroup tableView)
		{
			// Only CittaItemModel items are accepted; any other ListItemModel makes this cast
			// throw.
			CittaItemModel model = (CittaItemModel)item;

			_titolo.Text = model.Titolo.ToUpper ();

			// Loading the photo is left to the base cell, which also receives the item.
			GetDrawableByURL (model.foto_1, _img,item);

		}
	}
}
