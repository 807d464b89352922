/*
 * Describes the home screen: GetButtonList builds the eight main buttons, and Items returns no
 * list rows. Each tuple holds the localized label in upper case, a function returning the
 * navigation route, an image file name, and a short extra tag, which is empty except for the
 * VACANZE_A_TEMA and CITTA buttons. Nav, Lang, Questionario and Servizi are settable properties
 * that nothing shown here reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CYTERIA.NavigationSystem;
using CYTERIA.Rx;
using Newtonsoft.Json.Linq;
using CaldaVio.SL;

namespace CaldaVio.ViewModels
{
    public class HomeViewModel : ViewModelWithMenu
    {
        public HomeViewModel()
        {
        }

        public INavigationService Nav { get; set; }
        public CYTERIA.ILanguageManager Lang { get; set; }
        public bool Questionario { get; set; }
        public bool Servizi { get; set; }

        public static IEnumerable<Tuple<string, Func<string>, string, string>> GetButtonList()
        {
            var result = new List<Tuple<string, Func<string>, string, string>>();
            // Labels are looked up through CYTERIA.Catalog.L on every call and upper-cased with
            // the current culture, so the list reflects the language active when it is built.
            // Routes are wrapped as Func<string>, so callers obtain a route by invoking it. The
            // buttons appear in the order they are added here.
            result.Add(Tuple.Create(CYTERIA.Catalog.L("VACANZE_A_TEMA").ToUpper(), (Func<string>)(() => "/categorie"), "BtnVacanze.png",  "tema"));
            result.Add(Tuple.Create(CYTERIA.Catalog.L("OFFERTE").ToUpper(), (Func<string>)(() => "/offerte"), "BtnOfferte.png", string.Empty));
            result.Add(Tuple.Create(CYTERIA.Catalog.L("EVENTI").ToUpper(), (Func<string>)(() => "/eventi"), "BtnEventi.png", string.Empty));
            result.Add(Tuple.Create(CYTERIA.Catalog.L("CITTA").ToUpper(), (Func<string>)(() => "/citta"), "BtnCitta.png", "sulla costa"));
            result.Add(Tuple.Create(CYTERIA.Catalog.L("SERVIZI").ToUpper(), (Func<string>)(() => "/servizi"), "BtnInfo.png",  string.Empty));
            result.Add(Tuple.Create(CYTERIA.Catalog.L("TEST").ToUpper(), (Func<string>)(() => "/questionario"), "BtnTest.png", string.Empty));
            result.Add(Tuple.Create(CYTERIA.Catalog.L("PREFERITI").ToUpper(), (Func<string>)(() => "/favourites"), "BtnPreferiti.png", string.Empty));
            result.Add(Tuple.Create(CYTERIA.Catalog.L("RICERCA").ToUpper(), (Func<string>)(() => "/ricerca"), "BtnCerca.png", string.Empty));

            return result;
        }

        public override IEnumerable<ListItemModel> Items()
        {
            return Enumerable.Empty<ListItemModel>();
        }

        public override void Concretize()
        {
            base.Concretize();
        }
    }
}
