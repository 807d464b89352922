/*
 * Android application base that, in OnCreate, hooks its own activity lifecycle callbacks and
 * publishes itself as IApplicationEventsManager in Container.Default. Listener types are
 * registered by type and resolved lazily from the container the first time any notification is
 * sent. Activities that have resumed and not yet stopped are kept in a set, which is used to
 * detect first launch, return from background and going to background. The current top activity is
 * tracked through ICurrentTopActivityService. Subclasses hook in through CreatedAndRegistered,
 * which runs after registration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Runtime;
using CYTERIA;
using CYTERIA.NavigationSystem;
using CYTERIA.Logging;

namespace CYTERIA
{
	/// <summary>
	/// Questo SDK permette di gestire i principali eventi del ciclo di vita delle applicazioni Android
	/// </summary>
	[Android.Runtime.Preserve (AllMembers = true)]
	public abstract class BootstrapperApplicationManager : Application, Application.IActivityLifecycleCallbacks, IApplicationEventsManager
	{
		public const string THEME_BLACK_NOTITLEBAR = "@android:style/Theme.Black.NoTitleBar";

		/// <summary>
		/// Maps each listener type to its resolved instance; a null value marks a type not yet
		/// resolved. It is created in initialize, which both constructors call.
		/// </summary>
		Dictionary<Type, IApplicationEventsListener> listenersInstances = null;

		public BootstrapperApplicationManager () 
		{ 
			initialize ();
		}

		public BootstrapperApplicationManager (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {
			initialize ();
		}

		/// <summary>
		/// Registering a type that is already present resets its entry to null, so its instance is
		/// resolved again on the next notification.
		/// </summary>
		public void RegisterListener(Type typeOfListener) {
			listenersInstances[typeOfListener] = null;
		}

		public void NotifyLaunch(Dictionary<string, object> eventInfo) {
			listeners().ForEach (l => l.OnLaunch (eventInfo));
		}

		public void NotifySuspend(Dictionary<string, object> eventInfo) {
			listeners ().ForEach (l => l.OnSuspend (eventInfo));
		}

		public void NotifyResume(Dictionary<string, object> eventInfo) {
			listeners ().ForEach (l => l.OnResume (eventInfo));
		}

		public void NotifyUserEvent(string eventName, Dictionary<string, object> eventInfo) {
			listeners ().ForEach (l => l.OnUserEvent (eventInfo));
		}

		public void NotifyActivityStart (Activity activity) {
			listeners ().ForEach (l => l.OnActivityStart (activity));
		}

		public void NotifyActivityStop (Activity activity) {
			listeners ().ForEach (l => l.OnActivityStop (activity));
		}

		/// <summary>
		/// The first pass resolves each pending type; the cast uses as, so an object that is not a
		/// listener becomes null. The second pass then drops every entry that is still null, so
		/// such a type must be registered again. ToList copies each selection first because the
		/// dictionary cannot be changed while it is being enumerated.
		/// </summary>
		protected List<IApplicationEventsListener> listeners() {
			listenersInstances.Where (ls => ls.Value == null).ToList ().ForEach (ls => listenersInstances [ls.Key] = Container.Default.Resolve (ls.Key) as IApplicationEventsListener);

			listenersInstances.Where (ls => ls.Value == null).ToList ().ForEach (ls => listenersInstances.Remove (ls.Key));

			return listenersInstances.Values.ToList ();
		}

		/// <summary>
		/// Overrides must still create listenersInstances, because RegisterListener and every
		/// Notify method use it.
		/// </summary>
		protected virtual void initialize () {
			listenersInstances = new Dictionary<Type, IApplicationEventsListener> ();
		}

		/// <summary>
		/// Callbacks are hooked before the instance is published, and CreatedAndRegistered runs
		/// last, so a subclass can already resolve IApplicationEventsManager there and call
		/// RegisterListener.
		/// </summary>
		public sealed override void OnCreate () {
			base.OnCreate ();
			RegisterActivityLifecycleCallbacks (this);
			Container.Default.Register<IApplicationEventsManager> (this);
			CreatedAndRegistered ();
		}

		/// <summary>
		/// This can be null after the top activity stops, because OnActivityStopped clears it.
		/// </summary>
		public Activity CurrTopActivity {
			get { 
				return Container.Default.Resolve<ICurrentTopActivityService> ().Activity;
			}
		}


		public abstract void CreatedAndRegistered();

		#region Gestore delle notifiche
		void onFirstLaunch()
		{
			CYTERIA.Logging.Log.Debug(this, "first activity launched");
		}

		void resumeFromBackground()
		{
			CYTERIA.Logging.Log.Debug(this, "resuming from background");
		}

		void goingToBackground()
		{
			CYTERIA.Logging.Log.Debug(this, "going to background");
		}
		#endregion

		#region IActivityLifecycleCallbacks

		/// <summary>
		/// Imposta l'activity creata come activity corrente in primo piano
		/// </summary>
		/// <param name="activity">Activity.</param>
		/// <param name="savedInstanceState">Saved instance state.</param>
		public virtual void OnActivityCreated (Activity activity, Bundle savedInstanceState) {
			CYTERIA.NavigationSystem.Container.Default.Resolve<CYTERIA.NavigationSystem.ICurrentTopActivityService> ().SetCurrentTopActivity(activity);
		}

		/// <summary>
		/// Dummy implementation
		/// </summary>
		/// <param name="activity">Activity.</param>
		public virtual void OnActivityDestroyed (Activity activity) {
		}

		/// <summary>
		/// Dummy implementation
		/// </summary>
		/// <param name="activity">Activity.</param>
		public virtual void OnActivityPaused (Activity activity) {
		}

		/// <summary>
		/// Traccia l'activity e notifica il primo avvio o il ritorno dal background
		/// </summary>
		/// <param name="activity">Activity.</param>
		public virtual void OnActivityResumed (Activity activity) {
			// An empty set means no activity is in the foreground. On the very first resume this
			// counts as launch and is only logged; after that it counts as a return from
			// background, and listeners get OnResume with the activity under "fromActivity".
			if (_activityStack.Count == 0) {
				if (firstActivity) {
					firstActivity = false;
					onFirstLaunch ();
				} else {
					resumeFromBackground ();
					NotifyResume (new Dictionary<string, object>{ { "fromActivity", activity } });
				}
			}

			// Because this is a HashSet, resuming the same activity twice without a stop in
			// between adds nothing.
			_activityStack.Add (activity);
		}

		/// <summary>
		/// Dummy implementation
		/// </summary>
		/// <param name="activity">Activity.</param>
		/// <param name="outState">Out state.</param>
		public virtual void OnActivitySaveInstanceState (Activity activity, Bundle outState) {
		}

		/// <summary>
		/// Notifica l'avvio dell'activity ai listener
		/// </summary>
		/// <param name="activity">Activity.</param>
		public virtual void OnActivityStarted (Activity activity) {
			NotifyActivityStart (activity);
		}

		/// <summary>
		/// Notifica l'arresto dell'activity ai listener e, se non ci sono più activity attive, il passaggio in background
		/// </summary>
		/// <param name="activity">Activity.</param>
		public virtual void OnActivityStopped (Activity activity) {
			NotifyActivityStop (activity);

			// The top activity is cleared only if the stopping activity is still the top one, so a
			// newer activity that OnActivityCreated set is kept.
			if (CYTERIA.NavigationSystem.Container.Default.Resolve<CYTERIA.NavigationSystem.ICurrentTopActivityService> ().Activity == activity)
				CYTERIA.NavigationSystem.Container.Default.Resolve<CYTERIA.NavigationSystem.ICurrentTopActivityService> ().SetCurrentTopActivity(null);

			_activityStack.Remove (activity);
			// Suspend fires only when the last tracked activity stops. When A opens B, B resumes
			// before A stops, so the set goes {A,B} to {B} and nothing is sent.
			if (_activityStack.Count == 0) {
				goingToBackground ();
				NotifySuspend (new Dictionary<string, object>{ { "fromActivity", activity } });
			}
		}
		#endregion

		HashSet<Activity> _activityStack = new HashSet<Activity> ();
		/// <summary>
		/// Stays true until the first resume that finds the set empty.
		/// </summary>
		bool firstActivity = true;
	}
}
