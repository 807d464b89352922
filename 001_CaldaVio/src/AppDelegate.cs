using Android.App;
using Android.Content;
using Android.Runtime;
using Android.OS;
using CYTERIA.NavigationSystem;
using CYTERIA.Logging;
using CYTERIA;
using CYTERIA.DownloadManager;

namespace CaldaVio
{
	[Activity(Label = "RomagnApp", MainLauncher = true)]
	public class AppDelegate : BootstrapperAppDelegate, INavigator
	{
		public AppDelegate ()
		{
		}

		public override void Bootstrap (Container container, Bundle bundle)
		{
			// Bootstrap always hands off to the loader route; the new-task and clear-task flags
			// leave the loader as the only activity in the task.
			// Registers for push, and hands on the notification whose tap opened the app.
			container.Resolve<AL.PushNotificationService> ().Initialize (this);

			Intent guards = this.IntentForRouteToActivity (this, "/loader");
			guards.SetFlags (ActivityFlags.NewTask | ActivityFlags.ClearTask);

			StartActivity (guards);
		}

		public override void Configure (Container container)
		{
			// Only these language codes are offered; the default must be one of them.
			SupportedLanguagesCodes = new string[]{ "en", "it" };
			DefaultLanguageCode = "it";
			BundleLanguageDictPattern = "dict_{0}.json";
			RemoteLanguageUrlPattern = string.Empty;
		}
	}	
}
