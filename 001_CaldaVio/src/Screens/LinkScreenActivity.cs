/*
 * Opens a web address outside the app: the model's Url goes into an ActionView intent, started
 * from the activity now on top, so the phone picks the app that shows it.
 */
using Android.App;
using Android.Content;
using CYTERIA.NavigationSystem;

namespace CaldaVio.Screens
{
	/// <summary>
	/// Opens a web address in the phone's browser.
	/// </summary>
	[Activity]
	[Android.Runtime.Preserve(AllMembers = true)]
	[NSRoute("/home/link/(?<Url>.*)$", false)]
	public class LinkScreenActivity : IModelLoadedListener, IView
	{
		public ICurrentTopActivityService TopActivity { get; set; }

		public WebLinkModel Link { get; set; }

		public void ModelsLoaded()
		{
			this.TopActivity.Activity.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(Link.Url)));
		}
	}
}
