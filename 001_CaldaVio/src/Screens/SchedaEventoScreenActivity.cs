/*
 * Shows an event's detail page from HTML that its view model renders, with GetUrl giving null and
 * a fixed temporary file name. OnStart ties the model's Favourite value to this page's Favourite
 * property, then hooks the bar's favourite touch and the model's no-data signal. OnResume sets the
 * bar title, and OnDestroy lets the model go.
 */
using System;
using Android.App;
using CaldaVio.ViewModels;

namespace CaldaVio.Screens
{
    [Activity()]
    [Android.Runtime.Preserve(AllMembers = true)]
    [CYTERIA.NavigationSystem.NSRoute("/eventi/scheda/{EventoID}", false)]
    public class SchedaEventoScreenActivity : BrowserScreenActivity
    {
        private bool _fav;

        public SchedaEventoViewModel Model { get; set; }

        public override string GetUrl()
        {
            return null;
        }

        protected override string GetTemporaryName()
        {
            return "schedaEvento.html";
        }

        protected override string RenderHtmlPage()
        {
            return Model.RenderHTMLPage();
        }

        protected override void OnStart()
        {
            base.OnStart();

            Model.Favourite.Bind(() => Favourite);

            // Each touch asks the model to set the opposite of its current Favourite value.
            SchedaBar.FavouritesTouch += (object sender, EventArgs e) => {
                Model.SetFavourite(!Model.Favourite);
            };

            // When the model reports no data, the page shows its no-results view.
            Model.NoData += (object sender, EventArgs e) =>
            {
                NoResultsVisible();
            };
        }

        protected override void OnResume()
        {
            base.OnResume();

            this.NavigateBar.SetTitle(Model.EventoTitle);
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
                // The button shows Rgb(0, 175, 236) for a favourite and black otherwise, and
                // RequestLayout asks for a new layout pass so the change is drawn.
                SchedaBar._favBtn.SetBackgroundColor(value ? Android.Graphics.Color.Rgb(0, 175, 236) : CYTERIA.Color.Black);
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
