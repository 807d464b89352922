/*
 * These tests cover the list screens: offers, events, theme channels, cities, the services grid,
 * favourites and search, plus the place, date and around-me filters on offers. tapRow returns the
 * log length taken before its tap. WaitForLog then looks only for the route that this tap opened.
 * Filters set through the Qui panel are reset at the end of each test, because all tests share one
 * app.
 */
using System;
using System.Linq;
using CaldaVio.BL;
using CYTERIA.NavigationSystem;
using Xunit;

namespace CaldaVio.Tests
{
	[Collection ("app")]
	public class ListTests
	{
		readonly BootedApp _app = BootedApp.Get ();

		/// <summary>
		/// The mark is taken before the tap, so a route logged by an earlier step cannot match.
		/// </summary>
		int tapRow (string list, string text)
		{
			var mark = _app.Log.Length;
			_app.Phone.Run ("tap " + list + " " + _app.Row (list, text));
			return mark;
		}

		/// <summary>
		/// Splitting on the text gives one more piece than there are occurrences: "aXbX" split on
		/// "X" gives 3 pieces, so the count is 2.
		/// </summary>
		static int count (string screen, string text) => screen.Split (text).Length - 1;

		[Fact]
		public void OffersShowTheServersRowsWithTheirImagesAndOpenARow ()
		{
			var screen = _app.Open ("/offerte", "\"Mosaici e musei\"");
			Assert.Contains ("\"Settimana al mare\"", screen);
			Assert.Contains ("\"Spa e relax\"", screen);
			// Images load after the rows, so this waits for an ImageView that shows the 4x3 image.
			Assert.Contains ("lcil_imageView ImageView image:4x3", _app.Phone.WaitFor ("lcil_imageView ImageView image:4x3"));
			Assert.True (_app.WaitForLog (tapRow ("cellListViewContainer", "Spa e relax"), "/offerta/scheda/21"));
		}

		[Fact]
		public void EventsShowTheirDatesAndOpenARow ()
		{
			var screen = _app.Open ("/eventi", "\"Capodanno in piazza\"");
			// The expected event date is today plus 18 days, written in the it-IT "dd MMM yyyy"
			// form.
			var day = DateTime.Today.AddDays (18).ToString ("dd MMM yyyy", new System.Globalization.CultureInfo ("it-IT"));
			Assert.Contains ("\"Il " + day + "\"", screen);
			Assert.Contains ("\"Notte Rosa\"", screen);
			Assert.True (_app.WaitForLog (tapRow ("cellListViewContainer", "Notte Rosa"), "/eventi/scheda/42"));
			// A range of one day lists the events of that day.
			_app.Open ("/eventi", "\"Capodanno in piazza\"");
			_app.Phone.Run ("tap btQui");
			// Setting both From and To to the same day makes a one-day range.
			foreach (var field in new[] { "txtDal", "txtAl" }) {
				_app.Phone.Run ("tap " + field);
				_app.Phone.Run ("date datePicker " + DateTime.Today.AddDays (18).ToString ("yyyy-MM-dd"));
				_app.Phone.Run ("tap btOK");
			}
			_app.Phone.Run ("tap btVisualizzaQ");
			screen = _app.Phone.Run ("screen");
			Assert.Contains ("\"Il " + day + "\"", screen);
			Assert.DoesNotContain ("Notte Rosa", screen);
			_app.Phone.Run ("tap btQui");
			// This resets the date filter so later tests see the full list.
			_app.Phone.Run ("tap btResetQ");
		}

		[Fact]
		public void ThemeHolidaysOpenTheOffersOfTheirChannel ()
		{
			_app.Open ("/categorie", "\"BENESSERE\"");
			tapRow ("cell_list", "BENESSERE");
			var screen = _app.Phone.WaitFor ("\"Spa e relax\"");
			Assert.DoesNotContain ("\"Settimana al mare\"", screen);
		}

		[Fact]
		public void CitiesListTheTownsAndOpenOne ()
		{
			var screen = _app.Open ("/citta", "\"RIMINI\"");
			// Exactly four town rows must be shown, and no province rows.
			Assert.Equal (4, count (screen, "CittaItem_txtNome"));
			Assert.DoesNotContain ("PROVINCIA", screen);
			Assert.True (_app.WaitForLog (tapRow ("cell_list", "RICCIONE"), "/citta/scheda/12"));
		}

		[Fact]
		public void ServicesGridOpensTheServicesOfAKind ()
		{
			_app.Open ("/servizi", "\"STABILIMENTI\"");
			// This taps the third cell of the grid (index 2), which is expected to list Taxi
			// Rimini but not Farmacia.
			_app.Phone.Run ("tap gridView 2");
			var screen = _app.Phone.WaitFor ("\"Taxi Rimini\"");
			Assert.DoesNotContain ("Farmacia", screen);
			Assert.True (_app.WaitForLog (tapRow ("cell_list", "Taxi Rimini"), "/home/servizilink/62"));
		}

		[Fact]
		public void FavouritesListTheSavedOffersAndEvents ()
		{
			var fm = Container.Default.Resolve<FavouriteManager> ();
			// The favourite is added straight through FavouriteManager, skipping the UI. The
			// finally block removes it so other tests start without it.
			fm.AddFavourite (new Favourite { NavigationKey = "/offerta/scheda/21", FavType = "offerte", RefID = 21, Language = "it" });
			try {
				var screen = _app.Open ("/favourites", "\"Spa e relax\"");
				Assert.DoesNotContain ("Mosaici", screen);
				_app.Phone.Run ("tap btFavEventi");
				// On the events tab, the saved offer must not be listed.
				Assert.DoesNotContain ("Spa e relax", _app.Phone.Run ("screen"));
			} finally {
				fm.RemoveFavourite ("/offerta/scheda/21");
			}
		}

		[Fact]
		public void SearchFindsOffersAndEventsAndTheLastSearchReopensIt ()
		{
			_app.Open ("/ricerca", "txRic EditText");
			_app.Phone.Run ("type txRic natale");
			_app.Phone.Run ("tap btRic");
			_app.Phone.WaitFor ("btFavEventi");
			_app.Phone.Run ("tap btFavEventi");
			Assert.Contains ("\"Mercatini di Natale\"", _app.Phone.WaitFor ("\"Mercatini di Natale\""));
			_app.Open ("/home", "TestMainLayout_btnSi");
			_app.Phone.Run ("tap btMenu");
			// The second menu item (index 1) reopens the last search, which Globals.LastSearch
			// keeps as "natale".
			_app.Phone.Run ("tap layoutMenu 1");
			Assert.Contains ("RicercaValueActivity", _app.Phone.WaitFor ("RicercaValueActivity"));
			Assert.Equal ("natale", Globals.LastSearch);
		}

		[Fact]
		public void PlacesAndDatesNarrowTheOffersAndAnEmptyResultShowsTheNoResultImage ()
		{
			_app.Open ("/offerte", "\"Mosaici e musei\"");
			_app.Phone.Run ("tap btDove");
			tapRow ("locList", "PROVINCIA DI RAVENNA");
			_app.Phone.Run ("tap btVisualQuiT");
			var screen = _app.Phone.WaitFor ("btDove");
			Assert.Contains ("\"Mosaici e musei\"", screen);
			// With only the Ravenna province selected, one row is left: Mosaici e musei.
			Assert.Equal (1, count (screen, "lcil_titolo"));
			_app.Phone.Run ("tap btDove");
			tapRow ("locList", "PROVINCIA DI RAVENNA");
			tapRow ("locList", "PROVINCIA DI RAVENNA");
			// A town tapped after its province follows the province's new state.
			tapRow ("locList", "RAVENNA");
			_app.Phone.Run ("tap btVisualQuiT");
			// An empty filter result shows the nosearch image, whereas a missing record in
			// DetailTests shows no_result.
			Assert.Contains ("image:nosearch", _app.Phone.WaitFor ("\"NESSUN RISULTATO\""));

			_app.Open ("/offerte", "\"Mosaici e musei\"");
			_app.Phone.Run ("tap btQui");
			_app.Phone.Run ("tap txtAl");
			// Only the To date is set, 90 days ahead, and this leaves Settimana al mare as the one
			// row.
			_app.Phone.Run ("date datePicker " + DateTime.Today.AddDays (90).ToString ("yyyy-MM-dd"));
			_app.Phone.Run ("tap btOK");
			_app.Phone.Run ("tap btVisualizzaQ");
			screen = _app.Phone.Run ("screen");
			Assert.Contains ("\"Settimana al mare\"", screen);
			Assert.Equal (1, count (screen, "lcil_titolo"));
			_app.Phone.Run ("tap btQui");
			_app.Phone.Run ("tap btResetQ");
		}

		[Fact]
		public void AroundMeOrdersTheOffersByDistance ()
		{
			_app.Open ("/offerte", "\"Mosaici e musei\"");
			_app.Phone.Run ("tap btAround");
			_app.Phone.Run ("gps 44.4184 12.2035");
			var screen = _app.Phone.WaitFor ("lcil_location");
			var order = new[] { "Mosaici e musei", "Settimana al mare", "Spa e relax" }.Select (t => screen.IndexOf (t)).ToArray ();
			// Rows are ordered by their positions in the screen dump. The dump is passed as the
			// message so a failure shows the actual order.
			Assert.True (order [0] < order [1] && order [1] < order [2], screen);
		}
	}
}
