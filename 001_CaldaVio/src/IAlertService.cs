using System.Threading.Tasks;

namespace CaldaVio
{
	public interface IAlertService
	{
		/// <summary>
		/// Asks the yes no.
		/// </summary>
		/// <returns>true if user agree, false otherwise</returns>
		Task<bool> AskYesNo(string title, string message, string buttonYes=null, string buttonNo=null);
		Task Alert(string title, string message, string button);
		Task<bool> AskOkCancel(string title, string message);

		/// <summary>
		/// Returns an index identifying which button the user chose.
		/// </summary>
		Task<int> Ask(string title, string message, string cancel, params string[] buttons);
	}
}
