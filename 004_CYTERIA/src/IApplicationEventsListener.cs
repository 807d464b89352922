using System.Collections.Generic;
using Android.App;

namespace CYTERIA
{
	/// <summary>
	/// Interfaccia che le shell dell'applicazione deve implementare per essere notificate sul ciclo di vita
	/// </summary>
	public interface IApplicationEventsListener
	{
		/// <summary>
		/// info is the dictionary built by the manager, for example the "bundle" key on launch or
		/// "fromActivity" on suspend and resume.
		/// </summary>
		void OnLaunch(Dictionary<string, object> info);
		void OnSuspend(Dictionary<string, object> info);
		void OnResume(Dictionary<string, object> info);
		void OnActivityStart (Activity activity);
		void OnActivityStop (Activity activity);
		void OnUserEvent(Dictionary<string, object> info);
	}
}
