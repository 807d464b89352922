/*
 * Tracks the most recently resumed activity in a lazily created process-wide instance and pushes
 * each change to subscribers. Setting the same activity again notifies no one.
 */
using System;
using CYTERIA.Rx;


using Android.App;

namespace CYTERIA.NavigationSystem
{
	[global::Android.Runtime.Preserve(AllMembers = true)]
	internal class TopActivityManager : ICurrentTopActivityService, IObservable<Activity>
	{
		static TopActivityManager s_Default;
		public static void Initialize() {
			// Repeated calls keep the existing instance.
			if (Default == null)
				Default = new TopActivityManager ();
		}
		public static TopActivityManager Default {
			get {
				return s_Default;
			}
			protected set {
				s_Default = value; 
			}
		}

		/// <summary>
		/// Created on the first Subscribe; until then, changes are stored but not published.
		/// </summary>
		ObserverCollector<Activity> _observers;


		public TopActivityManager() {
		}

		public void SetCurrentTopActivity(Activity activity) {

			if (this.Activity != activity) {
				this.Activity = activity;

				if (_observers != null) {
					_observers.OnNext (activity);
				}
			}
		}

		public Activity Activity { get; protected set;}


		#region IObservable<Activity> implementation
		public IDisposable Subscribe (IObserver<Activity> observer)
		{
			if (_observers == null)
				_observers = new ObserverCollector<Activity> ();
			return _observers.Subscribe (observer);
		}
		#endregion
	}
}
