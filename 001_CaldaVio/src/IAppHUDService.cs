using System;

namespace CaldaVio
{
	public interface IAppHUDService
	{
		/// <summary>
		/// Shows the progress running. In case an HUD is already open,
		/// this function has no effect.
		/// </summary>
		/// <param name="text">Text.</param>
		/// <param name="progress">Progress.</param>
		void ShowProgress(string text=null, float progress = -1);

		/// <summary>
		/// Hides the HUD.
		/// </summary>
		void Dismiss ();
	}
}
