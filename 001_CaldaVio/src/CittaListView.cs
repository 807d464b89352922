/*
 * Activity for the "/citta" route that shows the shared list screen from ListViewBaseActivity with
 * the section (back) bar hidden. It fills the list from its CittaListaViewModel and sets the
 * localized, upper-cased "CITTA" title. The Model property is read while the view loads and is set
 * to null again when the activity is destroyed.
 */
using System;
using CYTERIA;
using CaldaVio;
using CaldaVio.Screens;
using CaldaVio.ViewModels;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using CYTERIA.NavigationSystem;

using System.Runtime;
using Android.Runtime;

using CaldaVio.UI;
using CYTERIA.Logging;

namespace CaldaVio
{
	[NSRoute("/citta", false)]
	[Android.Runtime.Preserve(AllMembers=true)]
	[Activity(Label = "CittaListView")]			
	public class CittaListView : ListViewBaseActivity
	{
		public CittaListView ()
		{
		}

		public IFilterableViewModel getFilterableViewModel() { return Model; }

		public CittaListaViewModel Model { get; set; }

		protected override void OnStart ()
		{
			base.OnStart ();
		}

		protected override View getContentView (Android.OS.Bundle bundle) {
			View container = base.getContentView(bundle);
			return container;
		}

		protected override View LoadView (Android.OS.Bundle bundle)
		{
			View container = base.LoadView(bundle);
			// Must run after base.LoadView, which assigns cellContainer and titolo; before that
			// call both fields are still null.
			LoadData(cellContainer, Model);
			titolo.Text = Catalog.L ("CITTA").ToUpper();
			return container;
		}
		/// <summary>
		/// Returning true makes the base LoadView hide the sectionBar layout, which holds the back
		/// button.
		/// </summary>
		override public bool BackBarHidden { get { return true; }}
		public async override void LoadData(ListView target, BaseListViewModel Model) {
			// The cast throws InvalidCastException if a different BaseListViewModel subtype is
			// passed; the base method then does the actual loading.
			CittaListaViewModel mod = (CittaListaViewModel)Model;
			base.LoadData(target, mod);
		}
			
		protected override void OnDestroy ()
		{
			// Drops the view model reference when the activity ends; anything touching Model after
			// this sees null.
			Model = null;
			base.OnDestroy ();
		}
		protected override void Dispose (bool disposing)
		{
			base.Dispose (disposing);
		}
	}
}
