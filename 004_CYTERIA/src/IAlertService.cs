using System;
using System.Threading.Tasks;

using CYTERIA.NavigationSystem;

namespace CYTERIA
{
	/// <summary>
	/// Implementations show user prompts and complete the task only once the user answers or
	/// dismisses the prompt.
	/// </summary>
	public interface IAlertService
	{
		/// <summary>
		/// Visualizza un messaggio semplice di avviso all'utente.
		/// </summary>
		/// <returns>Una task per operare in async/await</returns>
		/// <param name="title">Titolo del messaggio.</param>
		/// <param name="message">Testo da visualizzare.</param>
		/// <param name="buttonYes">Testo del tasto che si vuole visualizzare (se non è specificato viene utilizzato il default del sistema operativo).</param>
		/// <param name="buttonNo">Testo del tasto che si vuole visualizzare (se non è specificato viene utilizzato il default del sistema operativo).</param>
		/// Return true me la risposta è positiva, false se è negativa.
		Task<bool> AskYesNo(string title, string message, string buttonYes = null, string buttonNo = null);

		/// <summary>
		/// Visualizza un messaggio semplice di avviso all'utente e permette di monitorare che il messaggio sia stato
		/// chiuso dall'utente.
		/// </summary>
		/// <returns>Una task per operare in async/await</returns>
		/// <param name="title">Titolo del messaggio.</param>
		/// <param name="message">Testo da visualizzare.</param>
		/// <param name="button">Testo del tasto che si vuole visualizzare (se non è specificato viene utilizzato il default del sistema operativo).</param>
		Task Alert(string title, string message, string button);

		/// <summary>
		/// Richiede una conferma o annulla all'utente
		/// </summary>
		/// <param name="title">Title.</param>
		/// <param name="message">Message.</param>
		Task<bool> AskOkCancel(string title, string message);

		/// <summary>
		/// Richiede una conferma o annulla all'utente
		/// </summary>
		/// <param name="title">Title.</param>
		/// <param name="message">Message.</param>
		/// <param name="cancel">Label del tasto di cancellazione dell'operazione, null per usare quella di default del sistema operativo</param>
		/// <param name="buttons">Lista delle possibili label in risposta, nell'ordine che saranno intercettate indipdendentemente da ciò che viene scritto sui bottoni</param>
		/// <returns>L' indice (0 based) del pulsante premuto o -1 nel caso sia premuto il tasto di cancel via pulsante o via backbutton</returns>
		Task<int> Ask (string title, string message, string cancel, params string [] buttons);
	}
}
