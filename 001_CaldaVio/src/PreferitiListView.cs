/*
 * Shows the favourites screen for the "/favourites" route as a list with two tab buttons, offers
 * and events. A tab click writes "offerte" or "eventi" into Model.FavType, which is bound to
 * FavouritesType. The setter highlights the matching tab and reloads the list. LoadData awaits
 * Model.GetItems and hands the items to the resolved ListItemsCellFactory, which fills the
 * ListView. The model is cleared on destroy before the base teardown.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using CYTERIA;
using CYTERIA.NavigationSystem;
using CaldaVio.ViewModels;
using CaldaVio.Screens;
using CaldaVio.UI;
using CYTERIA.Rx;
using CYTERIA.Logging;


namespace CaldaVio
{
	[Preserve(AllMembers = true)]
	[NSRoute("/favourites",false)]
	[Activity (Label = "PreferitiListView")]
	public class PreferitiListView : ListViewBaseActivity
	{
		protected override ViewStates homeVisibility {
			get {
				return ViewStates.Visible;
			}
		}

		protected override void OnStart ()
		{
			base.OnStart ();
		}
			
		public FavouritesViewModel Model { get; set; }

		private Button btFavOfferte;
		private Button btFavEventi;
		string favouritesType;

		public string FavouritesType {
			get {
				return favouritesType;
			}
			set {
				// The guard skips work when the type is unchanged, so tapping the tab that is
				// already active does not reload the list.
				if (favouritesType != value) {
					favouritesType = value;
					// Exactly one tab is highlighted for "eventi" or "offerte"; any other value
					// clears both backgrounds.
					btFavEventi.SetBackgroundColor(favouritesType=="eventi"?Measures.GetColorAzzurro(BaseContext):CYTERIA.Color.Clear);
					btFavOfferte.SetBackgroundColor(favouritesType=="offerte"?Measures.GetColorAzzurro(BaseContext):CYTERIA.Color.Clear);
					// LoadData is async void and is not awaited, so the setter returns before the
					// list is filled.
					LoadData (cellContainer,Model);
				}
			}
		}

		protected override View LoadView (Bundle bundle)
		{
			var frame = new FrameLayout(this);
			var content = LayoutInflater.Inflate (Resource.Layout.ListViewBase,frame);

			//--HEADER----
			cellContainer =  frame.FindViewById<ListView>(Resource.Id.cell_container);

			titolo = frame.FindViewById<TextView>(Resource.Id.lb_titolo);
			titolo.SetBackgroundColor(Measures.GetColorGrigioBriciole(BaseContext));
			titolo.SetTypeface (Measures.GetTFRegular (BaseContext), TypefaceStyle.Normal);
			titolo.Text = Catalog.L("PREFERITI").ToUpper();

			//--HEADER----


			//--TABACTIF----

			btFavOfferte = frame.FindViewById<Button> (Resource.Id.btFavOfferte);
			btFavOfferte.Text = Catalog.L ("OFFERTE").ToUpper();
			btFavOfferte.SetTypeface (Measures.GetTFSemiBold (BaseContext), TypefaceStyle.Normal);
			btFavOfferte.SetTextSize (ComplexUnitType.Px, Resources.GetDimension (Resource.Dimension.tt_8));
			btFavOfferte.Click += btFavClick;

			btFavEventi = frame.FindViewById<Button> (Resource.Id.btFavEventi);
			btFavEventi.Text = Catalog.L ("EVENTI").ToUpper();
			btFavEventi.SetTypeface (Measures.GetTFSemiBold (BaseContext), TypefaceStyle.Normal);
			btFavEventi.SetTextSize (ComplexUnitType.Px, Resources.GetDimension (Resource.Dimension.tt_8));
			btFavEventi.Click += btFavClick;

			// Simulating the offers click sets Model.FavType to "offerte", so the screen opens on
			// the offers tab. Model must already be assigned here.
			btFavOfferte.PerformClick ();
			// The binding is created only after both buttons are looked up, because the
			// FavouritesType setter dereferences them.
			Model.FavType.Bind(()=>FavouritesType);
			//--TABACTIF----


			return frame;
		}

		/// <summary>
		/// Both tab buttons share this handler and are told apart by comparing the sender
		/// reference.
		/// </summary>
		protected void btFavClick(object sender,EventArgs args)
		{
			if (sender == btFavOfferte)
				Model.FavType.Value = "offerte";
			if (sender == btFavEventi)
				Model.FavType.Value = "eventi";

		}

		/// <summary>
		/// The Model parameter hides the property of the same name. Only the fill step sits in the
		/// try block, so a failure while building cells is logged rather than propagated.
		/// </summary>
		public async void LoadData(ListView target,FavouritesViewModel Model)
		{
			var ui = this;
			IEnumerable<ListItemModel> source = await Model.GetItems ();

			try {
				Container.Default
					.Resolve<ListItemsCellFactory> ()
					.FillWithSource (target, source);
			} catch (Exception e) {
				// This prevent a possible crash
				CYTERIA.Logging.Log.Exception (ui, e, e.Message.ToString ());
			}

		}


		protected override void OnDestroy()
		{
			// release VM
			Model = null;
			// call base(must be done AFTER)
			base.OnDestroy();
		}
	}

}
