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
	[NSRoute("/home/externmap/(?<Value>.*)$",true)]
	public class ExternMapActivity : IModelLoadedListener,IView
	{
		public ExternMapActivity()
		{
		}

		public ICurrentTopActivityService TopActivity {get;set;}

		public void ModelsLoaded()
		{
			// A geo:0,0 URI with a q parameter asks the map app to search for the text. Encoding
			// keeps spaces and reserved characters (#, &, +) from breaking the URI, so "Via Roma 1"
			// is sent as "Via%20Roma%201".
			var url = string.Format("geo:0,0?q={0}", System.Uri.EscapeDataString(Status.Value));
			Intent mapIntent = new Intent (Android.Content.Intent.ActionView , Android.Net.Uri.Parse(url));  
			this.TopActivity.Activity.StartActivity (mapIntent);  
		}

		public ModelValue<string> Status {get;set;}
	}
}
