/*
 * Central router and activity-lifecycle listener for the app, registered in the default container
 * as the INavigationService that screens call. NavigateTo turns a route into an activity intent,
 * started from the current top activity with a slide transition, or into an object created for the
 * route. One-segment routes start a fresh task, which works with BaseScreenActivity's rule that
 * back is ignored on such routes. A static counter tracks created minus destroyed activities for
 * logging.
 */
using System;
using Android.App;
using CYTERIA;
using CYTERIA.NavigationSystem;
using Android.Content;
using CYTERIA.Logging;
using Android.Runtime;
using Android.OS;

namespace CaldaVio
{
	[Preserve(AllMembers=true)]
	[Application(Theme = "@android:style/Theme.Black.NoTitleBar", LargeHeap = true)]
	public class ApplicationManager : BootstrapperApplicationManager, INavigationService, INavigator
	{
		/// <summary>
		/// Raised in OnActivityCreated and lowered in OnActivityDestroyed, so it holds the number
		/// of live activities.
		/// </summary>
		static int s_activityRefCount = 0;
	
		public ApplicationManager (IntPtr ptr, JniHandleOwnership os)
			: base(ptr, os){
		}

		public override void CreatedAndRegistered ()
		{
			RegisterListener(typeof(AppStateListener));
			// Screens obtain navigation by resolving INavigationService, so this registration must
			// happen before any of them navigate.
			CYTERIA.NavigationSystem.Container.Default.Register<INavigationService>(this);
		}

		public void Reset()
		{
			NavigateTo("/loader");
		}

		public void Back()
		{
			CurrTopActivity.Finish();
		}

		public void NavigateTo(string route)
		{
			var intent = null as Intent;
			if(route.Equals("/lastsearch")){
				// "/lastsearch" becomes the stored route if there is one, else
				// "/Ricerca/Values/{LastSearch}", else empty, which falls through to the error log
				// below.
				route = string.IsNullOrEmpty(Globals.LastSearchNavRoute) ? 
							string.IsNullOrEmpty(Globals.LastSearch) ? 
							 	string.Empty : string.Format("/Ricerca/Values/{0}",Globals.LastSearch)
							 : Globals.LastSearchNavRoute;
			}
			if(!string.IsNullOrEmpty(route) && this.CanHandleRoute(route))
			{
				if(this.IsRoutingToActivity(route))
				{
					
					intent = this.IntentForRouteToActivity(CurrTopActivity, route);
					
					// A route with one segment, such as "/home", gets NewTask|ClearTask and
					// replaces the back stack. "/Ricerca/Values/x" trims to "Ricerca/Values/x",
					// contains "/", and is stacked on the current screen.
					var isStartingNewPage = !route.TrimStart('/').TrimEnd('/').Contains("/");
					if (isStartingNewPage)
					{
						intent.AddFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
					}
					
				}
				else
					{
						Log.Info(this,"creating object for route: {0}",route);
						// Routes that do not map to an activity leave intent null, so nothing is
						// started below.
						this.CreateObjectForRoute(route);
					}
			}
			else
			{
				Log.Error(this, "no route to: {0}", route);
			}
			
			if(intent != null)
			{
				Log.Info(this,"starting intent for route: {0}",route);
				CurrTopActivity.StartActivity(intent);
				CurrTopActivity.OverridePendingTransition(CaldaVio.Resource.Animation.slide_in_fade,CaldaVio.Resource.Animation.slide_out);
			}
		}

		public override void OnActivityCreated (Activity activity, Bundle savedInstanceState)
		{
			Log.Debug(this,"live activity count: {0}", ++s_activityRefCount);

			base.OnActivityCreated (activity, savedInstanceState);

		}

		public override void OnActivityDestroyed(Activity activity)
		{
			Log.Debug(this,"live activity count: {0}", --s_activityRefCount);

			base.OnActivityDestroyed(activity);

			// Forces a collection after each activity teardown so the native resources of its
			// views are released sooner.
			System.GC.Collect ();
		}

		public override void OnLowMemory ()
		{
			base.OnLowMemory (); 

			System.GC.Collect(System.GC.MaxGeneration); 
		}

		public void OnActivityResumed (Activity activity)
		{
			Container.Default.Resolve<IAnalyticsService>().AppActivated();
		}
	}
}
