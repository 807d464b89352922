/*
 * Supplies the fixed list of main menu buttons as plain data. Each entry has a localized,
 * uppercased title, a navigation route, an icon file name, and background and text colours.
 */
using System.Collections.Generic;
using CYTERIA.NavigationSystem;

namespace CaldaVio.ViewModels
{
    public class MenuViewModel : ViewModel
    {
        public MenuViewModel()
        {
        }

        public static IEnumerable<MenuCell> GetButtonList()
        {
            // A new list is built on every call. Its four entries alternate between a #87cfef
            // background with white text and the reverse.
            var buttons = new List<MenuCell>();

            buttons.Add(new MenuCell
            {
                Titolo = CYTERIA.Catalog.L("MYPREFERITI").ToUpper(),
                NavTo = "/favourites",
                Immagine = "btn_preferiti.png",
                Color = "#87cfef",
                TextColor = "#ffffff"
            });

            buttons.Add(new MenuCell
            {
                Titolo = CYTERIA.Catalog.L("UltimaRicerca").ToUpper(),
                NavTo = "/lastsearch",
                Immagine = "btn_ricerche.png",
                Color = "#ffffff",
                TextColor = "#87cfef"
            });

            buttons.Add(new MenuCell
            {
                Titolo = CYTERIA.Catalog.L("Info").ToUpper(),
                NavTo = "/scheda/info",
                Immagine = "btn_info.png",
                Color = "#87cfef",
                TextColor = "#ffffff"
            });

            buttons.Add(new MenuCell
            {
                Titolo = CYTERIA.Catalog.L("Condividi").ToUpper(),
                NavTo = "/action/share",
                Immagine = "btn_condividi.png",
                Color = "#ffffff",
                TextColor = "#87cfef"
            });

            return buttons;
        }

        /// <summary>
        /// Its fields match MenuButton's constructor arguments: title, image name with its .png
        /// suffix, route, background colour and text colour, with the colours as strings
        /// Color.ParseColor can read.
        /// </summary>
        public class MenuCell
        {
            public MenuCell()
            {
            }

            public string Titolo { get; set; }
            public string NavTo { get; set; }
            public string Immagine { get; set; }
            public string Color { get; set; }
            public string TextColor { get; set; }
        }
    }
}
