/*
 * Handles the tel and mailto routes: once models are loaded, it parses the captured Value into an
 * Android URI and starts a view intent from the current top activity.
 */
using System;
using System.Web;
using CYTERIA.NavigationSystem;
using Android.Content;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Net;
using Android.Widget;
using Android.Graphics;

using CYTERIA;

namespace CaldaVio.Screens
{
	[Activity]
	[Android.Runtime.Preserve(AllMembers = true)]
	[NSRoute("/home/tel/(?<Value>.*)$",true)]
	[NSRoute("/home/mailto/(?<Value>.*)$",true)]
	public class TelScreenActivity : IModelLoadedListener,IView
	{
		public TelScreenActivity()
		{
		}

		public ICurrentTopActivityService TopActivity {get;set;}

		public void ModelsLoaded()
		{
			// No scheme is added here; the intent uses Value exactly as it is parsed.
			Android.Net.Uri uri = Android.Net.Uri.Parse (Status.Value);  
			Intent mapIntent = new Intent (Android.Content.Intent.ActionView, uri);  
			this.TopActivity.Activity.StartActivity (mapIntent);  
		}

		public ModelValue<string> Status {get;set;}
	}
}
