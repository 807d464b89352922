/*
 * Entry activity for the application. Before creation it captures the UI task scheduler and
 * registers the top-activity tracker if none exists. After injection it runs CreateActivity,
 * configures the container on a background task, and then calls FinishedConfiguringAndLaunching
 * once the await resumes on the captured UI context.
 */
using System;
using System.Reflection;

using System.Threading.Tasks;
using CYTERIA.Rx;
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
	public abstract class AppDelegate : ActivityView
	{
		public static TaskScheduler UIScheduler { get; private set;}

		protected AppDelegate () :base(){

		}
		
		#region Core Life cycle
		protected override void OnCreateBefore(Bundle bundle) { // pre : container, route, services
			// This must run on the UI thread, since FromCurrentSynchronizationContext binds to the
			// calling thread's context.
			UIScheduler = TaskScheduler.FromCurrentSynchronizationContext ();

			if (!Container.Default.IsRegistered<ICurrentTopActivityService>()) {
				TopActivityManager.Initialize ();
				Container.Default.Register<ICurrentTopActivityService> (() => TopActivityManager.Default);
			}
		}

		protected sealed override async void OnCreateAndInjected (Bundle bundle)
		{
			CreateActivity (bundle);
			await Task.Run (RegisterContainerServices);

			FinishedConfiguringAndLaunching (bundle);
		}
		/// <summary>
		/// The flag is static, so configuration runs once per process even if this activity is
		/// created again.
		/// </summary>
		static bool configured = false;
		void RegisterContainerServices ()
		{
			if (!configured) {
				configured = true;

				var autoRegisterViewTypesInThisAssembly = true;
				// Configure may set the flag to false to skip the reflective registration of view
				// types below.
				Configure (Container.Default, ref autoRegisterViewTypesInThisAssembly );

				if (autoRegisterViewTypesInThisAssembly) {
					this.GetType ().Assembly.RegisterAssemblyViewTypes ();
				}
			}
		}
		#endregion

		#region Abstracts
		public abstract void FinishedConfiguringAndLaunching (Bundle bundle);
		public abstract void Configure(Container container, ref bool autoRegisterViewTypesInThisAssembly);

		public virtual void CreateActivity (Bundle bundle) {
		}
		#endregion


		protected override void OnResume ()
		{
			Container.Default.Resolve<ICurrentTopActivityService> ().SetCurrentTopActivity (this);
			base.OnResume ();
		}

	}
}
