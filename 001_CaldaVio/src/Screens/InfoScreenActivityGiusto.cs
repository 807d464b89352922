/*
 * Activity routed at /scheda/info that shows an info sheet whose HTML is rendered by its
 * InfoViewModel, under a fixed temporary file name.
 */
using CYTERIA.NavigationSystem;
using Android.App;
using Android.Runtime;
using CYTERIA;
using Android.Webkit;
using Android.Graphics;
using Android.OS;
using Android.Views;

namespace CaldaVio.Screens
{
	/*Schermata di visualizzazione schede informative alle quali vengono passati
 	i dati impacchettati e il template da utilizzare*/
	[Activity(), Preserve(AllMembers=true)]
	[NSRoute("/scheda/info", false)]
	public class InfoScreenActivityGiusto : BrowserScreenActivity
	{
		public InfoScreenActivityGiusto ()
		{
		}
		public override string GetUrl ()
		{
			return null;
		}
		protected override string GetTemporaryName ()
		{
			return "schedaInfo.html";
		}

		protected override string RenderHtmlPage ()
		{
			return Model.RenderHTMLPage ();
		}

		public InfoViewModel Model { get; set; }

		protected override void OnResume ()
		{
			base.OnResume ();

			// Hidden after base.OnResume on every resume.
			SchedaBar.Visibility = ViewStates.Gone;
			NavigateBar.Visibility = ViewStates.Gone;
		}

		protected override void OnDestroy ()
		{
			// Dropping Model lets the view model go with the destroyed activity.
			Model = null;
			base.OnDestroy ();
		}

	}
}
