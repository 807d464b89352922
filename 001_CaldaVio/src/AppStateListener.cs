/*
 * Registered as a plugin for application lifecycle events, it acts only on resume, where it asks
 * the shared AppDatabase to update itself; every other callback is empty.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SQLite;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Content;
using CYTERIA;
using CaldaVio.DL;
using CYTERIA.NavigationSystem;

namespace CaldaVio
{
	[Plugin (typeof(IApplicationEventsListener))]
	public class AppStateListener : IApplicationEventsListener
	{
		static Action km;

		public AppStateListener ()
		{
		}

		#region IApplicationEvents implementation

		public void OnLaunch (Dictionary<string, object> info)
		{
		}

		public void OnSuspend (Dictionary<string, object> info)
		{
		}

		public void OnResume (Dictionary<string, object> info)
		{
			// Runs on a thread-pool task that is not awaited, so OnResume returns before the
			// database update finishes.
			Task.Run (() => {
				var db = Container.Default.Resolve<AppDatabase>();
				db.Update ();
			});
		}

		public void OnActivityStart (Activity activity)
		{
		}

		public void OnActivityStop (Activity activity)
		{
		}

		public void OnUserEvent (Dictionary<string, object> info)
		{
		}

		#endregion
	}
}
