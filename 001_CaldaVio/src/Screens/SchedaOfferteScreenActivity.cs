/*
 * Shows one offer's detail page, built from its view model rather than a URL, under the route
 * /offerta/scheda/{OffertaID}. The page's "richiestaInfo" action opens the info request screen.
 * The tab bar's favourite button flips the model's favourite flag, and the bound value recolours
 * that button.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.Content;
using Android.Views;
using Android.Widget;
using CaldaVio.ViewModels;
using Android.Net;
using CYTERIA;
using Android.Graphics;
using Android.Webkit;
using CYTERIA.NavigationSystem;

namespace CaldaVio.Screens
{
    [Activity()]
    [Android.Runtime.Preserve(AllMembers = true)]
    [CYTERIA.NavigationSystem.NSRoute("/offerta/scheda/{OffertaID}", false)]
    public class SchedaOfferteScreenActivity : BrowserScreenActivity
    {
        private bool _fav;

        public override string GetUrl()
        {
            // Null makes Reload render RenderHtmlPage into schedaOfferta.html in the cache.
            return null;
        }

        protected override string GetTemporaryName()
        {
            return "schedaOfferta.html";
        }

        protected override string RenderHtmlPage()
        {
            return Model.RenderHTMLPage();
        }

        private void handleRichiestaInfo()
        {
            // The offer's title and email are passed on through static fields, set before
            // NavigateTo.
            RequestInfoScreenActivity.offertaDesc = Model.Offerta.offerta_titolo;
            RequestInfoScreenActivity.offertaMail = Model.Offerta.consorzio_email;
            Nav.NavigateTo("/request/info");
        }

        protected override bool handleAction(string action)
        {
            switch (action)
            {
                case "richiestaInfo":
                    handleRichiestaInfo();
                    return true;
            }

            // Any other action goes to the base dispatch to the model.
            return base.handleAction(action);
        }



        public SchedaOffertaViewModel Model { get; set; }

        protected override void OnStart()
        {
            base.OnStart();

            // Model must be set before OnStart, because it is read here without a null check.
            Model.Favourite.Bind(() => Favourite);

            SchedaBar.FavouritesTouch += (object sender, EventArgs e) => {
                Model.SetFavourite(!Model.Favourite);
            };

            Model.NoData += (object sender, EventArgs e) =>
            {
                NoResultsVisible();
            };
        }
        
        protected override void OnResume()
        {
            base.OnResume();

            this.NavigateBar.SetTitle(Model.OffertaTitolo);
        }
        
        protected override void Dispose(bool disposing)
        {
            // The null check covers a Model already cleared by OnDestroy.
            Model?.Favourite.Unbind();
            base.Dispose(disposing);
        }
        
        public bool Favourite
        {
            get
            {
                return _fav;
            }
            set
            {
                _fav = value;
                // True gives the favourite button an RGB (0, 175, 236) background and false gives
                // it black; a new layout pass is then requested.
                SchedaBar._favBtn    
                            .SetBackgroundColor(value ?
                                Android.Graphics.Color.Rgb(0, 175, 236) :
                                CYTERIA.Color.Black);

                SchedaBar._favBtn.RequestLayout();
            }
        }

        protected override void OnDestroy()
        {
            Model = null;
            base.OnDestroy();
        }
    }
}
