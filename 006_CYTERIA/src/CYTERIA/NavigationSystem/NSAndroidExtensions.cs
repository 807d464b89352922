/*
 * Links routes to activities. A route whose registered type derives from Activity becomes an
 * explicit Intent that carries the route string as an extra, and AutoInject reads that extra back
 * during creation to inject the route's model.
 */
using Android.App;
using Android.Content;

namespace CYTERIA.NavigationSystem
{
	public static class NSAndroidExtensions {

		private const string ROUTE_KEY = "__ns_route_";

		public static Intent IntentForRouteToActivity (this INavigator navMan, Context ctx, string route) {
			Intent intent = null;

			var route_view_type = navMan.GetTypeForRoute(route);
			if (route_view_type!=null && route_view_type.IsSubclassOf (typeof(Activity))) {

				intent = new Intent (ctx, route_view_type);
				intent.PutExtra (ROUTE_KEY, route);
			}
			// This is null when the route is unknown or maps to a type that is not an activity.
			return intent;

		}

		public static bool IsRoutingToActivity (this INavigator navMan, string route) {
			var route_view_type = navMan.GetTypeForRoute(route);
			return route_view_type!=null && route_view_type.IsSubclassOf (typeof(Activity));
		}

		#region Injection / Reg
		public static void AutoInject (this Activity View)
		{
			Container.Default.AutoInject (View);

			// handle forced Models (Shared ViewModels, no mvvm-framed-models)
			if (View.Intent.HasExtra (ROUTE_KEY)) {
				View.InjectModel (View.Intent.GetStringExtra (ROUTE_KEY));
			}
		}
		#endregion
	}
}
