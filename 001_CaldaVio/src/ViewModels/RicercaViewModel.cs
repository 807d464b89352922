/*
 * Turns a search string into navigation to "/Ricerca/Values/" followed by the raw text, for the
 * results screen.
 */
using CYTERIA.NavigationSystem;
using CYTERIA;
using CYTERIA.Rx;

namespace CaldaVio.ViewModels
{
	public class RicercaViewModel :IViewModel
	{
		// Nav
		public INavigationService Nav { get; set; }

		public RicercaViewModel ()
		{
		}

		public void Concretize ()
		{
		}

		public void Search(string value)
		{
			Nav.NavigateTo("/Ricerca/Values/"+value);	
		}
	}
}
