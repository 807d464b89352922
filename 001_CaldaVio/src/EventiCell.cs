/*
 * List cell that displays one EventoItemModel; ListItemsCellFactory maps that model type to this
 * cell. The constructor inflates InfoCellLayout into the cell once and styles the title, subtitle
 * and location labels with fixed colours, sizes and typeface. UpdateWithItem runs on each bind: it
 * fills the labels from the event, shows or hides the location, and passes evento_foto to the
 * inherited GetDrawableByURL for the picture.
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
using Android.Runtime;
using Components.Net;

namespace CaldaVio
{
	public class EventiCell : BaseDorderenCell
	{
		private ImageView img;
		private TextView lbTitolo;
		private TextView lbSub;	
		private TextView lbLoc;

		public EventiCell (Context context) : base(context) 
		{ 
			this.Initialize ();
		}

		private void Initialize()
		{
			// The cell's Context must be an Activity; otherwise the "as" cast gives null and the
			// Inflate call throws NullReferenceException.
			var inflater = (this.Context as Activity).LayoutInflater;
			inflater.Inflate (Resource.Layout.InfoCellLayout, this);
			img = FindViewById<ImageView> (Resource.Id.InfoCellImageview);
			lbTitolo =  FindViewById<TextView> (Resource.Id.InfoCellTitolo);
			lbTitolo.SetTextColor(Measures.GetColorViola(this.Context));
			// Sizes come from dimension resources in pixels, so they follow the density the
			// resource defines.
			lbTitolo.SetTextSize (ComplexUnitType.Px,this.Resources.GetDimension(Resource.Dimension.Dim16));
			lbTitolo.SetTypeface (Measures.GetTFRegular(this.Context), TypefaceStyle.Normal);
			lbSub =  FindViewById<TextView> (Resource.Id.InfoCellSottotitolo);
			lbSub.SetTextColor(Measures.GetColorGrigio(this.Context));
			lbSub.SetTextSize (ComplexUnitType.Px,this.Resources.GetDimension(Resource.Dimension.Dim15));
			lbSub.SetTypeface (Measures.GetTFRegular(this.Context), TypefaceStyle.Normal);
			lbLoc =  FindViewById<TextView> (Resource.Id.InfoCellLocation);
			lbLoc.SetTypeface (Measures.GetTFRegular(this.Context), TypefaceStyle.Normal);
			lbLoc.SetTextSize (ComplexUnitType.Px,this.Resources.GetDimension(Resource.Dimension.Dim15));
		}

		override public async void UpdateWithItem (IEnumerable<ListItemModel> source, ListItemModel item, ViewGroup tableView) {
			// The default picture is set first on every bind, so a reused cell shows it rather
			// than the previous event's image unless GetDrawableByURL replaces it.
			img.SetImageResource (Resource.Drawable.defaultEventi);
			// Throws InvalidCastException if the item is not an EventoItemModel.
			var evt = (EventoItemModel)item;
			lbTitolo.Text = evt.Titolo;
			lbSub.Text = evt.StringDate ();
			// Location and title share the space: with a location the title is capped at 2 lines,
			// without one the location view is Gone (takes no room) and the title may use 3.
			if (evt.Location != null) {
				lbLoc.Visibility = ViewStates.Visible;
				lbLoc.Text = evt.Location.ToUpper();
				lbTitolo.SetMaxLines(2);
			} else {
				lbLoc.Visibility = ViewStates.Gone;
				lbTitolo.SetMaxLines(3);
			}
			GetDrawableByURL(evt.evento_foto, img, item);
		}
	}
}
