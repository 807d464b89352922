/*
 * These tests drive the home screen: its yes/no wizard, the shake gesture, the side menu and the
 * language switch. They check the screen dump, the Globals filters, and the routes written to the
 * shared log. Because the log is shared and only grows, a test takes its length as a mark before
 * an action. It then searches only the text written after that mark, so an earlier test's output
 * cannot satisfy the wait.
 */
using System.Linq;
using Xunit;

namespace CaldaVio.Tests
{
	[Collection ("app")]
	public class HomeTests
	{
		readonly BootedApp _app = BootedApp.Get ();

		/// <summary>
		/// This opens the home screen and waits for the wizard's yes button, so every test starts
		/// from the same screen.
		/// </summary>
		string home () => _app.Open ("/home", "TestMainLayout_btnSi");

		[Fact]
		public void HomeShowsTheQuestionTheBottomBarAndTheSponsor ()
		{
			var screen = home ();
			Assert.Contains ("\"HAI GIÀ IN MENTE UNA DESTINAZIONE?\"", screen);
			Assert.Contains ("BottomBarButton_txtBottomBarButton TextView \"VACANZE A TEMA\"", screen);
			Assert.Contains ("sponsor FrameLayout", screen);
			Assert.Contains ("- BannerView", screen);
		}

		[Fact]
		public void WizardYesGoesFromPlacesToOffersOrEvents ()
		{
			home ();
			_app.Phone.Run ("tap TestMainLayout_btnSi");
			_app.Phone.WaitFor ("\"RICCIONE\"");
			// Row finds the index by the row's text, so the tap does not depend on the list's
			// order.
			_app.Phone.Run ("tap TestDoveLayout_lvDove " + _app.Row ("TestDoveLayout_lvDove", "RICCIONE"));
			_app.Phone.Run ("tap TestDoveLayout_btnAvanti");
			Assert.Contains ("\"VUOI VEDERE EVENTI O OFFERTE?\"", _app.Phone.WaitFor ("TestCanaliLayout_btnEventi"));
			_app.Phone.Run ("tap TestCanaliLayout_btnIndietro");
			_app.Phone.WaitFor ("\"RICCIONE\"");
			// After going back, the test selects Riccione again before pressing Avanti.
			_app.Phone.Run ("tap TestDoveLayout_lvDove " + _app.Row ("TestDoveLayout_lvDove", "RICCIONE"));
			_app.Phone.Run ("tap TestDoveLayout_btnAvanti");
			_app.Phone.WaitFor ("TestCanaliLayout_btnEventi");
			var mark = _app.Log.Length;
			_app.Phone.Run ("tap TestCanaliLayout_btnEventi");
			// The events route with its -true suffix is expected in the log. After that, the place
			// filter holds only Riccione and the channel filter is empty.
			Assert.True (_app.WaitForLog (mark, "/eventi-true"));
			Assert.Equal (new[] { "Riccione" }, Globals.FiltraDove);
			Assert.Empty (Globals.FiltraCanale);
		}

		[Fact]
		public void WizardNoGoesFromInterestsToOffers ()
		{
			home ();
			_app.Phone.Run ("tap TestMainLayout_btnNo");
			_app.Phone.WaitFor ("\"BENESSERE\"");
			_app.Phone.Run ("tap TestDoveLayout_lvDove " + _app.Row ("TestDoveLayout_lvDove", "BENESSERE"));
			_app.Phone.Run ("tap TestDoveLayout_lvDove " + _app.Row ("TestDoveLayout_lvDove", "MARE"));
			var mark = _app.Log.Length;
			_app.Phone.Run ("tap TestDoveLayout_btnAvanti");
			Assert.True (_app.WaitForLog (mark, "/offerte-true"));
			// Two interests are selected, and the filter's order is not checked, so it is sorted
			// before comparing.
			Assert.Equal (new[] { "Benessere", "Mare" }, Globals.FiltraCanale.OrderBy (c => c));
			Assert.Empty (Globals.FiltraDove);
		}

		[Fact]
		public void ShakeOpensOffersOrEventsOfThreeChannels ()
		{
			home ();
			var mark = _app.Log.Length;
			_app.Phone.Run ("shake");
			// A shake may open either offers or events, so only the common -true suffix is
			// awaited. The log must also show the SHAKE event, and the channel filter must hold
			// three distinct channels.
			Assert.True (_app.WaitForLog (mark, "-true"));
			Assert.Contains ("&ea=SHAKE", _app.LogSince (mark));
			Assert.Equal (3, Globals.FiltraCanale.Distinct ().Count ());
		}

		[Fact]
		public void MenuOpensAndItsItemsNavigate ()
		{
			home ();
			var mark = _app.Log.Length;
			// With the menu closed, a tap on its first item must not navigate. This check reads
			// the log at once rather than waiting for it.
			_app.Phone.Run ("tap layoutMenu 0");
			Assert.DoesNotContain ("/favourites", _app.LogSince (mark));
			_app.Phone.Run ("tap btMenu");
			// Once opened, the menu container is listed with a left= position.
			Assert.Contains ("layoutMenuContainer LinearLayout left=", _app.Phone.Run ("screen"));
			_app.Phone.Run ("tap layoutMenu 0");
			Assert.True (_app.WaitForLog (mark, "/favourites"));
		}

		[Fact]
		public void LanguageSwitchReloadsTheAppInEnglish ()
		{
			home ();
			_app.Phone.Run ("tap btLanguage");
			_app.Phone.Run ("tap footerList " + _app.Row ("footerList", "English"));
			var screen = _app.Phone.WaitFor ("\"DO YOU ALREADY HAVE A DESTINATION IN MIND?\"");
			Assert.Contains ("\"THEME HOLIDAYS\"", screen);
			Assert.Contains ("btLanguage ImageButton image:lang_en", screen);
			_app.Phone.Run ("tap btLanguage");
			// The test switches back to Italian so that later tests find the Italian texts they
			// look for.
			_app.Phone.Run ("tap footerList " + _app.Row ("footerList", "Italiano"));
			_app.Phone.WaitFor ("\"HAI GIÀ IN MENTE UNA DESTINAZIONE?\"");
		}
	}
}
