/*
 * These tests open the detail pages of offers, events, cities and info, and also the info-request
 * form, a choice dialog and the questionnaire, all through the shared BootedApp. Each test opens a
 * route, drives the screen with Phone.Run commands and then checks one of three things: the screen
 * dump text, the intents recorded in AppProcess.ExternalIntents, or the Globals filters. Every
 * class in the "app" collection uses the same running app, so favourites and filters set here stay
 * set for later tests. For that reason the favourite test toggles its offer twice, leaving it as
 * it found it.
 */
using System;
using System.Linq;
using Android.App;
using Xunit;

namespace CaldaVio.Tests
{
	[Collection ("app")]
	public class DetailTests
	{
		/// <summary>
		/// BootedApp.Get boots the app and waits for the first sync only on its first call. Every
		/// later test instance gets that same app.
		/// </summary>
		readonly BootedApp _app = BootedApp.Get ();

		/// <summary>
		/// The caller passes the count of external intents taken before its action. The assert
		/// fails unless at least one new intent was recorded since then. Passing n, n+1, n+2 in
		/// turn therefore checks that each action added one more intent.
		/// </summary>
		Android.Content.Intent lastExternal (int before)
		{
			Assert.True (AppProcess.ExternalIntents.Count > before);
			return AppProcess.ExternalIntents.Last ();
		}

		[Fact]
		public void OfferPageShowsTheOfferAndItsFavouriteToggles ()
		{
			// Open returns only once the hotel name is shown, so the asserts below read a loaded
			// page.
			var screen = _app.Open ("/offerta/scheda/21", "Consorzio Riccione Hotels");
			Assert.Contains ("barBricioleTitle TextView \"OFFERTE > SPA E RELAX\"", screen);
			Assert.Contains ("A partire da 220", screen);
			// The first tap adds the offer to the favourites and the second tap, further down,
			// removes it again, so the shared app's favourites end as they began.
			_app.Phone.Run ("tap SchedaBarFavourite");
			Assert.Contains ("\"Spa e relax\"", _app.Open ("/favourites", "\"Spa e relax\""));
			_app.Open ("/offerta/scheda/21", "Consorzio Riccione Hotels");
			_app.Phone.Run ("tap SchedaBarFavourite");
			// This waits for the list cell rather than for the title, because the title must now
			// be absent.
			Assert.DoesNotContain ("Spa e relax", _app.Open ("/favourites", "cell_container"));
			// Back on the bar still closes the page after the app was in the background.
			_app.Open ("/offerta/scheda/21", "Consorzio Riccione Hotels");
			_app.Phone.Run ("pause");
			_app.Phone.Run ("resume");
			_app.Phone.Run ("tap SchedaBarTitle");
			Assert.DoesNotContain ("Consorzio Riccione Hotels", _app.Phone.Run ("screen"));
		}

		[Fact]
		public void OfferPageLinksReachTheirScreensAndApps ()
		{
			_app.Open ("/offerta/scheda/21", "Consorzio Riccione Hotels");
			// Each link command below is expected to add exactly one external intent, which
			// lastExternal (n + k) checks in turn.
			var n = AppProcess.ExternalIntents.Count;
			_app.Phone.Run ("link tel:0541 0001");
			Assert.Equal ("tel:0541 0001", lastExternal (n).Data.ToString ());
			_app.Phone.Run ("link mailto:info@riccione-hotels.example");
			Assert.Equal ("mailto:info@riccione-hotels.example", lastExternal (n + 1).Data.ToString ());
			_app.Phone.Run ("link http://riccione-hotels.example");
			Assert.Equal ("http://riccione-hotels.example", lastExternal (n + 2).Data.ToString ());
			_app.Phone.Run ("link action:externmap");
			// The map action becomes a geo URI whose query is the offer's address, URL-escaped: a
			// space becomes %20 and & becomes %26.
			Assert.Equal ("geo:0,0?q=Riccione%20Via%20del%20Mare%202%20%26%204%20RN", lastExternal (n + 3).Data.ToString ());
			// A navigate: link opens an in-app route instead of an external intent. Here it leads
			// to the Riccione offers list, which must hold Spa e relax but not the Mosaici offer.
			_app.Phone.Run ("link navigate:/offerte/citta/Riccione");
			var screen = _app.Phone.WaitFor ("lcil_titolo");
			Assert.Contains ("\"Spa e relax\"", screen);
			Assert.DoesNotContain ("Mosaici", screen);
		}

		[Fact]
		public void MissingOfferShowsNoData ()
		{
			// An id with no record shows the no_result image and the NESSUN RISULTATO text, both
			// for an offer and for an event.
			Assert.Contains ("image:no_result", _app.Open ("/offerta/scheda/999", "\"NESSUN RISULTATO\""));
			Assert.Contains ("image:no_result", _app.Open ("/eventi/scheda/999", "\"NESSUN RISULTATO\""));
		}

		[Fact]
		public void InfoRequestRefusesMissingConsentOrFieldsThenOpensTheMail ()
		{
			_app.Open ("/offerta/scheda/20", "Consorzio Rimini Hotels");
			_app.Phone.Run ("link action:richiestaInfo");
			_app.Phone.WaitFor ("bInvia");
			// With nothing filled in, the consent message comes first. This shows that consent is
			// checked before the required fields.
			_app.Phone.Run ("tap bInvia");
			Assert.Contains ("\"Per inviare la richiesta devi accettare il trattamento dei dati\"", _app.Phone.Run ("screen"));
			_app.Phone.Run ("dialog 0");
			_app.Phone.Run ("tap tToggle");
			_app.Phone.Run ("tap bInvia");
			Assert.Contains ("\"Compila tutti i campi obbligatori\"", _app.Phone.Run ("screen"));
			_app.Phone.Run ("dialog 0");
			_app.Phone.Run ("type txtNome Mario Rossi");
			_app.Phone.Run ("type txtMil mario@example.org");
			_app.Phone.Run ("type txtTel 333 1234567");
			_app.Phone.Run ("tap txtArrivo");
			// A date picked as 2027-01-12 must appear in the mail as 12/1/2027, day first and with
			// no leading zeros, as checked below.
			_app.Phone.Run ("date Dpdate 2027-01-12");
			_app.Phone.Run ("tap BtDatePicker");
			_app.Phone.Run ("tap txtPartenza");
			_app.Phone.Run ("date Dpdate 2027-01-19");
			_app.Phone.Run ("tap BtDatePicker");
			_app.Phone.Run ("tap txtAdulti");
			_app.Phone.WaitFor ("alertButtonContainer");
			// The second button of the adults choice (index 1) is expected to give "Numero adulti
			// 2" in the mail text.
			_app.Phone.Run ("tap alertButtonContainer 1");
			_app.Phone.WaitFor ("bInvia");
			_app.Phone.Run ("tap txtTratt");
			_app.Phone.WaitFor ("alertButtonContainer");
			// Index 1 of the treatment choice is expected to be Mezza pensione, which the next
			// WaitFor confirms on screen.
			_app.Phone.Run ("tap alertButtonContainer 1");
			_app.Phone.WaitFor ("\"Mezza pensione\"");
			// The intent count is taken here so that lastExternal sees only the mail intent sent
			// by bInvia.
			var n = AppProcess.ExternalIntents.Count;
			_app.Phone.Run ("tap bInvia");
			var mail = lastExternal (n);
			Assert.Equal (Android.Content.Intent.ActionSend, mail.Action);
			// The mail goes to two recipients: a fixed offers address first, then the offer's own
			// address.
			Assert.Equal (new[] { "offers@travel-offers.example", "info@rimini-hotels.example" }, mail.GetStringArrayExtra (Android.Content.Intent.ExtraEmail));
			var text = mail.GetStringExtra (Android.Content.Intent.ExtraText);
			Assert.StartsWith ("Settimana al mare", text);
			Assert.Contains ("Nome e cognome Mario Rossi", text);
			Assert.Contains ("Data di arrivo 12/1/2027", text);
			Assert.Contains ("Numero adulti 2", text);
			Assert.Contains ("Trattamento Mezza pensione", text);
		}

		[Fact]
		public void AChoiceShowsItsQuestionAndCancelLabelAndBackCancelsIt ()
		{
			_app.Open ("/scheda/info", "WebViewEx");
			// Ask runs on the main looper and returns a task, which stays pending until the dialog
			// is answered. Pressing back must complete it with -1.
			var choice = Android.OS.Looper.MainLooper.Invoke (() => CYTERIA.NavigationSystem.Container.Default.Resolve<CaldaVio.IAlertService> ().Ask ("Camere", "Quante camere?", "Chiudi", "1", "2"));
			var screen = _app.Phone.WaitFor ("alertButtonContainer");
			Assert.Contains ("\"Quante camere?\"", screen);
			Assert.Contains ("alertCancelButton Button \"Chiudi\"", screen);
			_app.Phone.Run ("back");
			Assert.True (choice.Wait (5000));
			Assert.Equal (-1, choice.Result);
		}

		[Fact]
		public void QuestionnaireEndsOnAResultAndDiscoversItsOffers ()
		{
			_app.Open ("/questionario", "quest_start_button");
			_app.Phone.Run ("tap quest_start_button");
			// Five answers of index 2 are expected to lead to result 2, shown as CERCATORE DI
			// RELAX with the result_2 image.
			for (int i = 0; i < 5; i++)
				_app.Phone.Run ("tap quest_answer_2_button");
			var screen = _app.Phone.WaitFor ("quest_scopri_button");
			Assert.Contains ("\"CERCATORE DI RELAX\"", screen);
			Assert.Contains ("image:result_2", screen);
			_app.Phone.Run ("tap quest_scopri_button");
			screen = _app.Phone.WaitFor ("\"Spa e relax\"");
			Assert.DoesNotContain ("Mosaici", screen);
			// The discover button sets the channel filter to Benessere alone, which is why Mosaici
			// is missing from the list.
			Assert.Equal (new[] { "Benessere" }, Globals.FiltraCanale);
		}

		[Fact]
		public void EventCityAndInfoPagesShowTheirData ()
		{
			Assert.Contains ("Evento a Ravenna.", _app.Open ("/eventi/scheda/41", "\"EVENTI > MERCATINI DI NATALE\""));
			// The city text keeps its link markup, here [navigate:...], inside the shown text.
			Assert.Contains ("Ravenna, citta della riviera. OFFERTE [navigate:/offerte/citta/Ravenna]", _app.Open ("/citta/scheda/14", "\"CITTÀ > RAVENNA\""));
			Assert.Contains ("Guida turistica della Riviera", _app.Open ("/scheda/info", "WebViewEx"));
		}
	}
}
