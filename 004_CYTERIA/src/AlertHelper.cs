/*
 * Static shortcuts that resolve IAlertService from Container.Default on every call and await the
 * matching dialog method. Every argument passes through unchanged and the service's result is
 * returned, so the service must be registered before the first call.
 */
using System;
using System.Threading.Tasks;

using CYTERIA.NavigationSystem;
using System.Runtime.CompilerServices;

namespace CYTERIA
{

	public static class AlertHelper 
	{
		/// <summary>
		/// Visualizza un messaggio semplice di avviso all'utente
		/// </summary>
		/// <param name="title">Title.</param>
		/// <param name="message">Message.</param>
		/// <param name="button">Button.</param>
		public static async Task Alert(string title, string message, string button) {
			await Container.Default.Resolve<IAlertService> ().Alert (title, message, button);
		}

		public static async Task<bool> AskYesNo(string title, string message, string buttonYes = null, string buttonNo = null) {
			return await Container.Default.Resolve<IAlertService> ().AskYesNo (title, message, buttonYes, buttonNo);
		}

		public static async Task<bool> AskOkCancel(string title, string message) {
			return await Container.Default.Resolve<IAlertService> ().AskOkCancel (title, message);
		}

		/// <summary>
		/// The service decides the returned index; its contract gives the 0-based position in
		/// buttons, or -1 for cancel or the back button.
		/// </summary>
		public static async Task<int> Ask(string title, string message, string cancel, params string[] buttons) {
			return await Container.Default.Resolve<IAlertService> ().Ask (title, message, cancel, buttons);
		}
	}
}
