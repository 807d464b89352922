/*
 * List cell that displays one OfferteItemModel; ListItemsCellFactory maps that model type to this
 * cell. The constructor inflates ListCellImageLayout once and styles the title in red, the
 * subtitle in grey, and the location label. UpdateWithItem fills the title, an expiry line built
 * from offerta_fine, and the optional location on each bind, then asks the inherited
 * GetDrawableByURL to load offerta_foto into the image.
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
using CYTERIA.NavigationSystem;
using System.Runtime;
using Android.Runtime;
using Components.Net;

namespace CaldaVio
{
	public class OfferteCell : BaseDorderenCell
	{
		private ImageView img;
		private TextView lbTitolo;
		private TextView lbSub;	
		private TextView lbLoc;

		public OfferteCell (Context context) : base(context) 
		{ 
			this.Initialize ();
		}

		private void Initialize()
		{
			// Requires the Context to be an Activity; a non-Activity context makes the "as" cast
			// null and Inflate throws.
			var inflater = (this.Context as Activity).LayoutInflater;
			inflater.Inflate (Resource.Layout.ListCellImageLayout, this);
			img = FindViewById<ImageView> (Resource.Id.lcil_imageView);
			lbTitolo =  FindViewById<TextView> (Resource.Id.lcil_titolo);
			lbTitolo.SetTextColor(Measures.GetColorRosso(this.Context));
			lbTitolo.SetTypeface (Measures.GetTFRegular(this.Context), TypefaceStyle.Normal);
			lbTitolo.SetTextSize (ComplexUnitType.Px,this.Resources.GetDimension(Resource.Dimension.Dim16));
			lbSub =  FindViewById<TextView> (Resource.Id.lcil_sottotitolo);
			lbSub.SetTextColor(Measures.GetColorGrigio(this.Context));
			lbSub.SetTypeface (Measures.GetTFRegular(this.Context), TypefaceStyle.Normal);
			lbSub.SetTextSize (ComplexUnitType.Px,this.Resources.GetDimension(Resource.Dimension.Dim15));
			lbLoc =  FindViewById<TextView> (Resource.Id.lcil_location);
			lbLoc.SetTypeface (Measures.GetTFRegular(this.Context), TypefaceStyle.Normal);
			lbLoc.SetTextSize (ComplexUnitType.Px,this.Resources.GetDimension(Resource.Dimension.Dim15));
		}

		override public async void UpdateWithItem (IEnumerable<ListItemModel> source, ListItemModel item, ViewGroup tableView) {

			// Throws InvalidCastException for any item that is not an OfferteItemModel.
			var off = (OfferteItemModel)item;
			lbTitolo.Text = off.Titolo;
			// The subtitle is the localized "ScadenzaValidita" label, upper-cased, followed by the
			// date. The format's leading space separates label and date, and the month
			// abbreviation uses the culture named by the localized "CultureInfo" string. An
			// unknown culture name makes the CultureInfo constructor throw.
			lbSub.Text = Catalog.L("ScadenzaValidita").ToUpper() + off.offerta_fine.ToString(
				" dd MMM yyyy", new System.Globalization.CultureInfo(Catalog.L("CultureInfo"))); 
			// With a location the title keeps 2 lines; without one the location view is Gone and
			// the title may take 3.
			if (off.Location != null) {
				lbLoc.Visibility = ViewStates.Visible;
				lbLoc.Text = off.Location.ToUpper();
				lbTitolo.SetMaxLines(2);
			} else {
				lbLoc.Visibility = ViewStates.Gone;
				lbTitolo.SetMaxLines(3);
			}
			GetDrawableByURL(off.offerta_foto, img, item);
		}
	}
}
