/*
 * Shows a list of themed holiday channels from an OfferteCanaliViewModel under a localized
 * upper-case title. The data is loaded once while the view is built, not on every start, and this
 * screen overrides no filter hooks.
 */
namespace CaldaVio
{
    using CYTERIA.NavigationSystem;
    using Android.App;
    using Android.OS;
    using CaldaVio.ViewModels;
    using System;
    using CaldaVio.Screens;
    using Android.Widget;
    using Android.Views;
    using Android.Graphics;
    using Android.Content;

    [Android.Runtime.Preserve(AllMembers = true)]
    [Activity(Label = "VacanzeListView")]
    [NSRoute(@"/categorie", false)]
    public class VacanzeListView : ListViewBaseActivity
    {
        public OfferteCanaliViewModel Model { get; set; }

        protected override void OnStart()
        {
            base.OnStart();
            titolo.Text = CYTERIA.Catalog.L("VACANZE_A_TEMA").ToUpper();
        }

        protected override View LoadView(Bundle bundle)
        {
            var view = base.LoadView(bundle);
            // Model must already be set when the view is built, because the list is filled here.
            LoadData(cellContainer, Model);
            return view;
        }

        public async override void LoadData(ListView target, BaseListViewModel Model) 
        {
            try
            {
                var model = Model as OfferteCanaliViewModel;
                base.LoadData(target, model);
            }
            catch(Exception ex)
            {
                throw;
            }

        }

        protected override void OnDestroy()
        {
            // Drops the view model reference before the base teardown.
            Model = null;
            base.OnDestroy();
        }
    }
}
