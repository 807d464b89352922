using Android.App;
using Android.Content;
using CYTERIA.NavigationSystem;

namespace CaldaVio.Screens
{
	/// <summary>
	/// Opens a mailto: address in the phone's mail app.
	/// </summary>
	[Activity]
	[Android.Runtime.Preserve(AllMembers = true)]
	[NSRoute("/home/mailto/(?<Value>.*)$", true)]
	public class MailtoScreenActivity : IModelLoadedListener, IView
	{
		public ICurrentTopActivityService TopActivity { get; set; }

		public ModelValue<string> Status { get; set; }

		public void ModelsLoaded()
		{
			this.TopActivity.Activity.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(Status.Value)));
		}
	}
}
