/*
 * SQLite-mapped data objects for offers, channels, cities, events, services, banners and map
 * locations. Each type derives from the empty DTO base, and the SQLite attributes set a primary
 * key on ID and an index where marked. Most types carry a language column, so one record can be
 * held once per language. EventiAdria is the only type with logic, a localized date-range string.
 */
using System;
using SQLite;
using CaldaVio.ViewModels;
using System.Globalization;
using CYTERIA.Logging;
using CYTERIA;

namespace CaldaVio.Models
{
	/// <summary>
	/// An empty common base, so the model classes can be handled through one type.
	/// </summary>
	public class DTO
	{
		public DTO ()
		{
		}
	}

	public class Offerte : DTO
	{
		public Offerte ()
		{
		}

		/// <summary>
		/// [PrimaryKey] makes ID the table key in SQLite, so inserting a row with an existing ID
		/// conflicts with the stored row.
		/// </summary>
		[PrimaryKey]public int ID { get; set; }
		public string offerta_titolo{ get; set; }
		public DateTime? offerta_fine{ get; set; }
		public string offerta_foto{ get; set; }
		public string offerta_prezzo{ get; set; }
		public string offerta_province{ get; set; }
		public string offerta_canali{ get; set; }
		public string offerta_categoria{ get; set; }
		public string offerta_descrizione{ get; set; }
		public string offerta_localita{ get; set; }
		public string consorzio_logo{ get; set; }
		public string consorzio_nome{ get; set; }
		public string consorzio_email{ get; set; }
		public string consorzio_tel{ get; set; }
		public string consorzio_fax{ get; set; }
		public string consorzio_citta{ get; set; }
		public string consorzio_provincia{ get; set; }
		public string consorzio_indirizzo{ get; set; }
		public string consorzio_sito{ get; set; }
		public string language{ get; set; }
	}

	public class Offerte_Canali : DTO
	{
		public Offerte_Canali ()
		{
		}
		[PrimaryKey]public int ID { get; set; }
		public string titolo{ get; set; }
		public string language{ get; set; }
		public int IDIMG{ get; set; }
	}

	public class Citta : DTO
	{
		public Citta ()
		{
		}
		[PrimaryKey]public int ID { get; set; }
		public string citta_nome{ get; set; }
		public string citta_provincia{ get; set; }
		/// <summary>
		/// Coordinates are held here as strings, unlike the float Latitudine and Longitudine of the
		/// location tables.
		/// </summary>
		public string latitudine_gmap{ get; set; }
		public string longitudine_gmap{ get; set; }
		public string citta_descrizione_1{ get; set; }
		public string citta_descrizione_2{ get; set; }
		public string foto_1{ get; set; }
		public string foto_2{ get; set; }
		public string foto_3{ get; set; }
		public string foto_4{ get; set; }
		public string foto_5{ get; set; }
		public string foto_6{ get; set; }
		public string foto_7{ get; set; }
		public string foto_8{ get; set; }
		public string citta_gruppo{ get; set; }
		public string language{ get; set; }
	}

	public class EventiAdria : DTO
	{
		public EventiAdria ()
		{
		}
		[PrimaryKey]public int ID { get; set; }
		public string evento_titolo{ get; set; }
		public string evento_tipologia{ get; set; }
		public DateTime? evento_inizio{ get; set; }
		public DateTime? evento_fine{ get; set; }
		public string evento_foto{ get; set; }
		public string evento_localita{ get; set; }
		public string evento_province{ get; set; }
		public string evento_canali{ get; set; }
		public string evento_descrizione{ get; set; }
		public string evento_email{ get; set; }
		public string evento_tel{ get; set; }
		public string evento_sito{ get; set; }

		/// <summary>
		/// Both evento_inizio and evento_fine must be set, because .Value on a null DateTime?
		/// throws InvalidOperationException. Comparing .Date ignores the time of day, so a same-day
		/// event yields "Il" plus one date, and any other yields "Dal … Al …" with two. Dates use
		/// the "dd MMM yyyy" pattern in the culture named by the localized "CultureInfo" entry, so
		/// month names follow the app's language.
		/// </summary>
		public string StringDate ()
		{
			if (evento_inizio.Value.Date == evento_fine.Value.Date)
				return string.Format ("{0} {1}", Catalog.L ("Il"), evento_inizio.Value.ToString ("dd MMM yyyy", new CultureInfo (Catalog.L ("CultureInfo"))));
			else
				return string.Format ("{0} {1} {2} {3}", Catalog.L ("Dal"), evento_inizio.Value.ToString ("dd MMM yyyy", new CultureInfo (Catalog.L ("CultureInfo"))), Catalog.L ("Al"), evento_fine.Value.ToString ("dd MMM yyyy", new CultureInfo (Catalog.L ("CultureInfo"))));
		}

		public string language{ get; set; }
	}


	public class EventiLocation : DTO
	{
		public EventiLocation ()
		{
		}

		/// <summary>
		/// Location rows key on a string ID and point back to their event through EventoID, so one
		/// event can have several locations.
		/// </summary>
		[PrimaryKey]public string ID { get; set; }
		public int EventoID{ get; set; }
		public float Latitudine{ get; set; }
		public float Longitudine{ get; set; }
		public string Descr{ get; set; }
		public string language{ get; set; }
	}

	public class OfferteLocation : DTO
	{
		public OfferteLocation ()
		{
		}
		
		[PrimaryKey]public string ID { get; set; }
		/// <summary>
		/// Like EventiLocation, one offer can own several location rows via OffertaID.
		/// </summary>
		public int OffertaID{ get; set; }
		public float Latitudine{ get; set; }
		public float Longitudine{ get; set; }
		public string Descr{ get; set; }
		public string language{ get; set; }
	}

	public class Servizi : DTO
	{
		public Servizi ()
		{
		}

		[PrimaryKey]public int ID { get; set; }
		public string servizi_titolo{ get; set; }
		public string servizi_foto{ get; set; }
		public string servizi_url{ get; set; }
		public string servizi_sottotitolo_1{ get; set; }
		public string servizi_sottotitolo_2{ get; set; }
		public string servizi_telefono{ get; set; }
		public string servizi_mail{ get; set; }
		public int servizi_tipo{ get; set; }
		public string language{ get; set; }
	}

	public class Banner : DTO
	{
		public Banner ()
		{
		}

		[PrimaryKey]public int ID { get; set; }
		public string IMG_URL{ get; set; }
		public int DURATA{ get; set; }
		public string LINK_URL{ get; set; }
		public string language{ get; set; }
		/// <summary>
		/// ORDINE is indexed for queries that sort or filter by it; DURATA is a plain int whose
		/// unit the shown code does not use.
		/// </summary>
		[Indexed]public int ORDINE { get; set; }
	}
}
