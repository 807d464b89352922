/*
 * Defines the row models for the lists: a base item holding a title, a thumbnail and a Reference
 * object, plus subclasses that add behaviour on Select. Most subclasses report a display type
 * taken from a settable DisplayType and, when selected, navigate to their NavigationKey through
 * the container's INavigationService. CheckedItemModel toggles a flag instead. NavigationItemModel
 * and CanaliItemModel parse optional JSON from rawExtra on each read of Extra. Date texts use the
 * culture named by the localized CultureInfo string.
 */
using System;

using CYTERIA.NavigationSystem;
using System.Globalization;
using Newtonsoft.Json.Linq;


namespace CaldaVio.ViewModels
{
    public class ListItemModel
    {
        public ListItemModel()
        {
        }

        virtual public string Titolo { get; set; }
        virtual public string ThumbUrl { get; set; }
        public object Reference { get; set; }

        /// <summary>
        /// Reports the type name of Reference when one is set, otherwise this object's own runtime
        /// type name. For example, a ListItemModel whose Reference is a string gives "String".
        /// </summary>
        virtual public string GetDisplayType()
        {
            if (this.Reference != null)
            {
                return this.Reference.GetType().Name;
            }
            else
            {
                return this.GetType().Name;
            }
        }
    }

    public class ActionListItemModel : ListItemModel
    {
        public ActionListItemModel()
        {
        }

        public System.Action<object> ActionWithReference { get; set; }

        /// <summary>
        /// Passes Reference to ActionWithReference. With no action set, selecting does nothing.
        /// </summary>
        virtual public void Select()
        {
            if (this.ActionWithReference != null)
            {
                this.ActionWithReference(this.Reference);
            }
        }
    }

    public class CheckedItemModel : ActionListItemModel
    {
        public CheckedItemModel()
        {
        }

        public bool Checked { get; set; }
		/// <summary>
		/// titolo is a separate property from the inherited Titolo, and setting one does not change
		/// the other.
		/// </summary>
		public string titolo { get; set;}
        public string citta_provincia { get; set; }
        public bool citta_gruppo { get; set; }

        /// <summary>
        /// Entries with citta_gruppo true report checkboxGruppo, and all other entries report
        /// checkbox.
        /// </summary>
        public override string GetDisplayType()
        {
            if (this.citta_gruppo)
            {
                return "checkboxGruppo";
            }
            else
            {
                return "checkbox";
            }
        }

        /// <summary>
        /// Selecting only flips Checked and never calls ActionWithReference.
        /// </summary>
        public override void Select()
        {
            this.Checked = !this.Checked;
        }
    }

    public class NavigationItemModel : ActionListItemModel
    {
        public NavigationItemModel()
        {
        }

        public override string GetDisplayType()
        {
            return this.DisplayType;
        }

        virtual public string Sottotitolo { get; set; }
        public string DisplayType { get; set; }
        public string NavigationKey { get; set; }
        
        public string rawExtra { get; set; }
        /// <summary>
        /// rawExtra is parsed anew on every read, so each access returns a new JObject and changes
        /// made to it are not kept. A null or empty rawExtra gives null, and text that is not a
        /// JSON object makes JObject.Parse throw.
        /// </summary>
        public JObject Extra
        {
            get
            {
                if (!string.IsNullOrEmpty(rawExtra))
                {
                    return JObject.Parse(rawExtra);
                }
                return null;
            }
        }

        /// <summary>
        /// Selection navigates by NavigationKey and ignores ActionWithReference.
        /// </summary>
        public override void Select()
        {
            Container.Default.Resolve<INavigationService>().NavigateTo(this.NavigationKey);
        }
    }

    public class EventoItemModel : LatLongItemModel
    {
        public EventoItemModel()
        {
        }

        public override string GetDisplayType()
        {
            return this.DisplayType;
        }

        public int ID { get; set; }
        public string DisplayType { get; set; }
        public DateTime Data { get; set; }
        public DateTime evento_inizio { get; set; }
        public DateTime evento_fine { get; set; }
        public string evento_foto { get; set; }
        public string NavigationKey { get; set; }

        /// <summary>
        /// The setter discards its value; the subtitle is always Data in the general G pattern of
        /// the localized culture.
        /// </summary>
        public string Sottotitolo
        {
            get
            {
                return this.Data.ToString("G", new CultureInfo(CYTERIA.Catalog.L("CultureInfo")));
            }
            set { }
        }

        public override void Select()
        {
			Container.Default.Resolve<INavigationService>().NavigateTo(this.NavigationKey);
        }

        /// <summary>
        /// An event that starts and ends on the same date is shown as that single date.
        /// </summary>
        public string StringDate()
        {
            // Only the calendar dates are compared, so an event with different start and end times
            // on the same day still gets the single-date form. Otherwise the text is the localized
            // Dal, the start date, the localized Al and the end date, each date in dd MMM yyyy.
            if (evento_inizio.Date == evento_fine.Date)
            {
                return string.Format("{0} {1}", CYTERIA.Catalog.L("Il"), evento_inizio.ToString("dd MMM yyyy", new CultureInfo(CYTERIA.Catalog.L("CultureInfo"))));

            }
            else
            {
                return string.Format(
                    "{0} {1} {2} {3}", CYTERIA.Catalog.L("Dal"),
                    evento_inizio.ToString("dd MMM yyyy", new CultureInfo(CYTERIA.Catalog.L("CultureInfo"))),
                    CYTERIA.Catalog.L("Al"), 
                    evento_fine.ToString("dd MMM yyyy", new CultureInfo(CYTERIA.Catalog.L("CultureInfo"))));
            }
        }
    }

    public class CittaItemModel : NavigationItemModel
    {
        public CittaItemModel()
        {
        }

        public string ID { get; set; }
        public DateTime Data { get; set; }
        public string foto_1 { get; set; }

        public override string Sottotitolo
        {
            get
            {
                // Overrides the inherited subtitle so it is always Data in G format, and any value
                // set is discarded.
                return this.Data.ToString("G", new CultureInfo(CYTERIA.Catalog.L("CultureInfo")));
            }
            set { }
        }

        public override void Select()
        {
			Container.Default.Resolve<INavigationService>().NavigateTo(this.NavigationKey);
        }
    }

    public class ServiziItemModel : NavigationItemModel
    {
        public ServiziItemModel()
        {
        }

        public string ID { get; set; }
        /// <summary>
        /// This Titolo hides the inherited one. Code holding the item as ListItemModel therefore
        /// reads a different property than code holding a ServiziItemModel.
        /// </summary>
        public string Titolo { get; set; }
        public string servizi_sottotitolo_1 { get; set; }
        public string servizi_sottotitolo_2 { get; set; }
        public string servizi_telefono { get; set; }
        public string servizi_mail { get; set; }
        public string servizi_url { get; set; }
        public string servizi_foto { get; set; }
        public int servizi_tipo { get; set; }
        public int Language { get; set; }

        public override void Select()
        {
			Container.Default.Resolve<INavigationService>().NavigateTo(this.NavigationKey);
        }
    }

    public class LatLongItemModel : ActionListItemModel
    {
        public LatLongItemModel()
        {
        }

        public float Latitudine { get; set; }
        public float Longitudine { get; set; }
        public string Location { get; set; }
    }

    public class OfferteItemModel : LatLongItemModel
    {
        public OfferteItemModel()
        {
        }

        public override string GetDisplayType()
        {
            return this.DisplayType;
        }

        public int ID { get; set; }
        public DateTime offerta_fine { get; set; }
        public string DisplayType { get; set; }
        public string NavigationKey { get; set; }
        public string offerta_foto { get; set; }
        public string rawExtra { get; set; }

        public override void Select()
        {
			Container.Default.Resolve<INavigationService>().NavigateTo(this.NavigationKey);
        }
    }

    public class CanaliItemModel : ActionListItemModel
    {
        public CanaliItemModel()
        {
        }

        public override string GetDisplayType()
        {
            return this.DisplayType;
        }

        public int ID { get; set; }
		public string Sottotitolo { get; set; }
        public string DisplayType { get; set; }
        public string NavigationKey { get; set; }
        public string Image { get; set; }
		/// <summary>
		/// Section is the first ASCII letter or digit anywhere in Titolo, with its case kept. For
		/// example, "#9 Blu" gives "9". A title with no such character gives an empty string, and a
		/// null or empty title gives null.
		/// </summary>
		public string Section
		{
			get
			{ 
				if (!string.IsNullOrEmpty(this.Titolo)) 
				{
					return System.Text.RegularExpressions.Regex.Match(this.Titolo, "[0-9A-Za-z]").Value;
				}
				else
				{
					return null;
				}
			}
		}
        public string rawExtra { get; set; }
        public JObject Extra
        {
            get
            {
                if (!string.IsNullOrEmpty(rawExtra))
                {
                    return JObject.Parse(rawExtra);
                }
                return null;
            }
        }

        public override void Select()
        {
			Container.Default.Resolve<INavigationService>().NavigateTo(this.NavigationKey);
        }
    }

    public class MenuItemModel : ActionListItemModel
    {
        public MenuItemModel()
        {
        }

        public override string GetDisplayType()
        {
            return this.DisplayType;
        }

        public int ID { get; set; }
        public string DisplayType { get; set; }
        public string NavigationKey { get; set; }
        public string Image { get; set; }
        public string Sigla { get; set; }

        public override void Select()
        {
			Container.Default.Resolve<INavigationService>().NavigateTo(this.NavigationKey);
        }
    }

    public class MenuMappaItemModel : ActionListItemModel
    {
        public MenuMappaItemModel()
        {
        }

        public override string GetDisplayType()
        {
            return this.DisplayType;
        }

        public string DisplayType { get; set; }
        /// <summary>
        /// Color uses Android.Graphics.Color, which ties this model to the Android graphics type.
        /// </summary>
        public Android.Graphics.Color Color {get;set;}

    }
}
