/*
 * Answers /action/share by starting a plain-text send intent whose text is the localised InfoText
 * string, from the activity now on top, so the phone offers the apps that can take it.
 */
using Android.App;
using Android.Content;
using CYTERIA;
using CYTERIA.NavigationSystem;

namespace CaldaVio.Screens
{
	/// <summary>
	/// Shares the app's description through the phone's share sheet.
	/// </summary>
	[Activity]
	[Android.Runtime.Preserve(AllMembers = true)]
	[NSRoute("/action/share", false)]
	public class ShareActivity : IModelLoadedListener, IView
	{
		public ICurrentTopActivityService TopActivity { get; set; }

		public void ModelsLoaded()
		{
			var share = new Intent(Intent.ActionSend);
			share.SetType("text/plain");
			share.PutExtra(Intent.ExtraText, Catalog.L("InfoText"));
			this.TopActivity.Activity.StartActivity(share);
		}
	}
}
