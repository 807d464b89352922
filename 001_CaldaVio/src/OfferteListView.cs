/*
 * Shows a list of offers backed by the OfferteListaViewModel held in Model. The base list activity
 * draws the rows and filter controls, and this class hands it Model as the filterable view model.
 * It reloads the list on start, after a filter is applied, after one is cancelled and after the
 * location filter finishes, so the rows follow Model's current filter state. Model must be set
 * before OnStart, which reads its title.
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

    [Android.Runtime.Preserve(AllMembers = true)]
    [Activity(Label = "OfferteListView")]
    [NSRoute(@"/offerte-{UseGlobals}")]
    [NSRoute(@"/offerte", AliasOf="/offerte-false")]
    [NSRoute(@"/offerte/lista/(?<CanaleID>[^/]*)", true)]
    [NSRoute(@"/offerte/citta/(?<Citta>[^/]*)", true)]
    public class OfferteListView : ListViewBaseActivityLatLong
    {
        /// <summary>
        /// Gives the base class the model whose filters its controls edit.
        /// </summary>
        protected override IFilterableViewModel getFilterableViewModel() { return this.Model; }
        public OfferteListaViewModel Model { get; set; }

        protected override void OnStart()
        {
            base.OnStart();
            titolo.Text = this.Model.Titolo;
            this.LoadData(cellContainer, Model);

        }

        protected override View getContentView(Bundle bundle)
        {
            var view = base.getContentView(bundle);
            return view;
        }

        protected override View LoadView(Bundle bundle)
        {
            var view = base.LoadView(bundle);
            return view;
        }

        public async override void LoadData(ListView target, BaseListViewModel Model)
        {
            try
            {
                var model = Model as OfferteListaViewModel;
                base.LoadData(target, model);
            }
            catch(Exception ex)
            {
                throw;
            }

        }

        protected override void btVisualizzaClick(object sender, EventArgs e)
        {
            base.btVisualizzaClick(sender, e);
            // The base handler applies the chosen filter first, so this reload sees it.
            this.LoadData(cellContainer, Model);
        }

        protected override void cancelFilter(bool isQuando)
        {
            base.cancelFilter(isQuando);
            this.LoadData(cellContainer, Model );
        }

        protected async override void btAroundClick(object sender, EventArgs args)
        {
            // Waits for the GPS filter to finish before reloading, so the reload uses the location
            // it set.
            var isSending = await this.FilterGPS(sender);
            LoadData(cellContainer, Model);
        }

        protected override void OnDestroy()
        {
            Model = null;
            base.OnDestroy();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }
}
