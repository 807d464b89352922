/*
 * Base activity that fixes the creation order: a pre-create hook runs before the platform
 * OnCreate, then registered services fill null reference properties, then subclasses get their own
 * create hook; on resume it records itself as the top activity.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;

using Android.Runtime;

namespace CYTERIA.NavigationSystem
{
	[Preserve(AllMembers = true)]
	public abstract class ActivityView : Activity
	{
		protected ActivityView () : base () {

		}

		#region Life cycle
		protected virtual void OnCreateBefore(Bundle bundle) { // pre : container, route, services
		}

		protected sealed override void OnCreate (Bundle bundle)
		{
			OnCreateBefore(bundle);
			base.OnCreate (bundle);

			// Injection runs before OnCreateAndInjected, so subclasses can use resolved properties
			// there.
			this.AutoInject ();

			//// our protected events
			OnCreateAndInjected (bundle);
		}

		protected abstract void OnCreateAndInjected (Bundle bundle);

		protected override void OnResume ()
		{
			Container.Default.Resolve<ICurrentTopActivityService> ().SetCurrentTopActivity (this);
			base.OnResume ();
		}
		#endregion
	}
}
