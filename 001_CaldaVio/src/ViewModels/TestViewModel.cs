/*
 * Backs a search wizard that collects destination, channel and date choices and turns them into
 * global filters before opening the offers or events list. ElaboraRisposta clears the Globals
 * filters, applies Dove only when HoGiaSceltoLaDestinazione is set, applies Canali, and navigates
 * to "/eventi-true" or "/offerte-true". Shake fills the same fields at random and submits them.
 * Items builds the language menu without the current language.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CaldaVio.Models;
using CYTERIA.NavigationSystem;

namespace CaldaVio.ViewModels
{
	public class TestViewModel : CYTERIA.NavigationSystem.ViewModel, IFilterableViewModel
	{
		const int NUMBER_OF_RANDOM_CANALI = 3;

		public static int sceltaAttuale;

		public TestViewModel ()
		{
		}

		public bool FilterDoveActive{ get { return false; } }
		public bool FilterQuandoActive{ get { return false; } }
		public INavigationService Nav {get;set;}


		public CaldaVio.DL.DataFactory DF { get; set;}



		public bool HoGiaSceltoLaDestinazione { get; set; }


		public bool VoglioVedereEventi { get; set; }


		public List<string> Dove { get; set; }

		public List<string> Canali { get; set; }

		public DateTime[] Quando { get; set; }

		public IEnumerable<ListItemModel> GetFilterCanali(){
			return DF.GetFilterCanali();
		}

		public IEnumerable<ListItemModel> GetFilterDove(){
			return DF.GetFilterDove ();
		}

		public void FiltraDove(IEnumerable<string> dove){
			// A null selection becomes an empty list, so Dove is not null after this call.
			Dove = (dove ??  new List<string>()).ToList();
		}

		/// <summary>
		/// The wizard has no location order.
		/// </summary>
		public System.Threading.Tasks.Task<bool> OrderByLocation(){
			return System.Threading.Tasks.Task.FromResult(false);
		}

		public bool StopOrderByLocation(){
			return false;
		}

		public IEnumerable<DateTime> GetFilterQuando(){
			// Offers a date range from today to one year ahead.
			return new DateTime[]{DateTime.Today, DateTime.Today.AddYears(1)};
		}

		public void FiltraCanali(IEnumerable<string> result){
			Canali = (result ?? new List<string> ()).ToList ();
		}

		public void FiltraQuando(IEnumerable<DateTime> quando){
			Quando = quando.ToArray();
		}

		public void ElaboraRisposta(){
			Globals.FiltraDove = null;
			Globals.FiltraQuando = null;
			Globals.FiltraCanale = null;
			Globals.LastSearchNavRoute = string.Empty;

			// Location applies only when a destination was already chosen; otherwise FiltraDove
			// stays null.
			if (HoGiaSceltoLaDestinazione) {
				Globals.FiltraDove = this.Dove;
			}
			Globals.FiltraCanale = this.Canali;

			string navAction = "/offerte-true";

			if (VoglioVedereEventi)
				navAction = "/eventi-true";

			Nav.NavigateTo (navAction);
		}

		public void Shake(){
			CYTERIA.NavigationSystem.Container.Default.Resolve<IAnalyticsService>().TrackEvent("EVENTO", "SHAKE", string.Empty, 0);
			var rnd = new Random( Environment.TickCount);

			// Channel titles come from the filter items, each read as a CheckedItemModel.
			var canaliItems = GetFilterCanali ().Select (i=> (i as CheckedItemModel).titolo).ToList();
			var randomCanali = new List<string>();

			// Draws NUMBER_OF_RANDOM_CANALI distinct channels by removing each pick from the list.
			// With five channels the first pick is from five, then four, then three, so at least
			// three channels are needed.
			for (int i=0; i < NUMBER_OF_RANDOM_CANALI; i++) {
				var indx = rnd.Next (canaliItems.Count);
				randomCanali.Add (canaliItems [indx]);
				canaliItems.RemoveAt (indx);
			}

			HoGiaSceltoLaDestinazione = false;
			Dove = null;
			Canali = randomCanali;

			// Next(2) yields 0 or 1, so events and offers are chosen with equal odds.
			VoglioVedereEventi = rnd.Next (2) == 1;
			ElaboraRisposta ();
		}

		public IEnumerable<ListItemModel> Items (){

			int counter = 0;

			var menuItems = new List<ListItemModel> ();

			menuItems.Add (new MenuItemModel () {
				Titolo = "Italiano",
				DisplayType="langmenu",
				Image="lang_it",
				Sigla="it",
				NavigationKey = "/loader-it",
			});

			menuItems.Add (new MenuItemModel () {
				Titolo = "English",
				DisplayType="langmenu",
				Image="lang_en",
				Sigla="en",
				NavigationKey = "/loader-en",
			});

			menuItems.Add (new MenuItemModel () {
				Titolo = "Deutsch",
				DisplayType="langmenu",
				Image="lang_de",
				Sigla="de",
				NavigationKey = "/loader-de",
			});

			menuItems.Add (new MenuItemModel () {
				Titolo = "Français",
				DisplayType="langmenu",
				Image="lang_fr",
				Sigla="fr",
				NavigationKey = "/loader-fr",
			});

			var curr = menuItems;
			var toRemove = new List<ListItemModel> ();

			foreach (ListItemModel share in curr) {
				// Marks each entry whose Sigla equals the current language code, using a
				// culture-sensitive comparison.
				if (string.Compare((share as MenuItemModel).Sigla, CYTERIA.NavigationSystem.Container.Default.Resolve<CYTERIA.ILanguageManager>().GetLangCode())==0) {
					toRemove.Add (share);
				}
			}

			// Only the first match is removed, so with current language "en" the menu keeps it, de
			// and fr.
			curr.Remove (toRemove.ElementAt (0));

			// IDs are renumbered from zero in the remaining order, giving 0, 1, 2 for three
			// entries.
			foreach (ListItemModel share in curr) {
				(share as MenuItemModel).ID = counter;
				counter++;
			}

			return curr;
		}
	}
}
