/*
 * Shows a town's detail page from HTML that its view model renders, so GetUrl gives null and the
 * page has a fixed temporary file name. Each resume hides the bar's favourite button and titles
 * the bar from the model.
 */
using Android.App;
using Android.Views;

namespace CaldaVio.Screens
{
    [Activity()]
    [Android.Runtime.Preserve(AllMembers = true)]
    [CYTERIA.NavigationSystem.NSRoute("/citta/scheda/{CittaID}", false)]
    public class SchedaCittaScreenActivity : BrowserScreenActivity
    {
        public SchedaCittaViewModel Model { get; set; }

        public override string GetUrl()
        {
            return null;
        }

        protected override string GetTemporaryName()
        {
            return "schedaCitta.html";
        }

        protected override string RenderHtmlPage()
        {
            return Model.RenderHTMLPage();
        }

        protected override void OnResume()
        {
            base.OnResume();

            // A town is not a favourite.
            SchedaBar._favBtn.Visibility = ViewStates.Gone;
            this.NavigateBar.SetTitle(Model.CittaTitolo);
        }

        protected override void OnDestroy()
        {
            // The model is let go before the base teardown, so a later RenderHtmlPage or OnResume
            // call would throw.
            Model = null;
            base.OnDestroy();
        }
    }
}
