using System;
using System.Collections.Generic;
using Android.App;

namespace CYTERIA
{
	/// <summary>
	/// Definisce un gestore di eventi del ciclo di vita dell'applicazione
	/// </summary>
	public interface IApplicationEventsManager
	{
		/// <summary>
		/// Registra una classe che implementa IApplicationEventsListener da notificare quando ci sono eventi dell'applcicazione
		/// </summary>
		/// <param name="typeOfListener">Classe da registrare</param>
		void RegisterListener(Type typeOfListener);

		/// <summary>
		/// Raised after Bootstrap has completed.
		/// </summary>
		void NotifyLaunch(Dictionary<string, object> eventInfo);

		/// <summary>
		/// Raised when the last visible activity stops.
		/// </summary>
		void NotifySuspend(Dictionary<string, object> eventInfo);

		void NotifyResume(Dictionary<string, object> eventInfo);

		void NotifyActivityStart(Activity activity);
		void NotifyActivityStop(Activity activity);
		void NotifyUserEvent(string eventName, Dictionary<string, object> eventInfo);
	}
}
