/*
 * Reads the app's SQLite content (offers, events, cities, services, channels, banners) for the
 * current language code and shapes the rows into list and detail models. Every query runs through
 * exec, which holds DB.Syncroot and opens a connection that is disposed when the call ends, so
 * each lambda materializes its rows with ToList. List queries add Titolo, DisplayType and a
 * NavigationKey route column, so rows of different tables can be shown and navigated the same way.
 * A banner rotator keeps the last shown banner and when it was chosen, cycles through banners by
 * ORDINE and reports how long the current one has left on screen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CaldaVio.Models;
using CaldaVio.ViewModels;
using CYTERIA;
using CYTERIA.NavigationSystem;
using SQLite;
using System.IO;

namespace CaldaVio.DL
{
	[Plugin]
	public class DataFactory
	{
		public DataFactory (AppDatabase db, ILanguageManager lang,
			IWebDataContainer wc, IFileSystemService fs)
		{
			DB = db;
			Lang = lang;
			Web = wc;
			FS = fs;
		}

		protected AppDatabase DB{ get; set;}

		public ILanguageManager Lang{ get; set;}

		public IWebDataContainer Web{ get; set;}

		public IFileSystemService FS{ get; set;}

		/// <summary>
		/// All database work is serialized on DB.Syncroot. A new connection is opened for each call
		/// and disposed when the action returns, so nothing lazy over it may outlive the call.
		/// </summary>
		protected void exec(Action<SQLiteConnection> action)
		{
			lock(DB.Syncroot)
			{
				using(var c = DB.GetObjectsConnection())
				{
					action(c);
				}
			}
		}

		/// <summary>
		/// Returns whatever func returns. Results must be fully materialized inside func, because
		/// the connection is disposed before the caller enumerates them.
		/// </summary>
		protected T exec<T>(Func<SQLiteConnection,T> func)
		{
			T res = default(T);
			lock(DB.Syncroot)
			{
				using(var c = DB.GetObjectsConnection())
				{
					res = func(c);
				}
			}
			return res;

		}

		/// <summary>
		/// Hands out a raw connection without taking Syncroot. The caller owns it.
		/// </summary>
		public SQLiteConnection GetObjectsConnection()
		{
			return DB.GetObjectsConnection();
		}

		public IEnumerable<ListItemModel> GetOfferteCanali()
		{
			return exec<IEnumerable<CanaliItemModel>>((c) => {
				// The route is concatenated in SQL from the channel title, e.g. title 'Mare' gives
				// '/offerte/lista/Mare'.
				string NavigationKeyCondition = "'/offerte/lista/'||Titolo";
				string qry = @"
								Select Titolo as Titolo, 
								'canali' as DisplayType,
								ID as ID,
								IDIMG As Image,
								
								("+NavigationKeyCondition+@") as NavigationKey
								From Offerte_Canali  
								Where language = '" + Lang.GetLangCode() + "' Order By Titolo";
				return c.Query<CanaliItemModel>(qry).ToList();
			});
		}

		/// <summary>
		/// The channels, which events share with the offers.
		/// </summary>
		public IEnumerable<ListItemModel> GetEventiCanali()
		{
			return GetFilterCanali();
		}

		/// <summary>
		/// Searches offer titles by substring among offers that have not ended, latest end date
		/// first. A null search is bound as empty, so like '%%' matches every title.
		/// </summary>
		public IEnumerable<ListItemModel> GetOfferteSearch(string search)
		{
			string NavigationKeyCondition = "'/offerta/scheda/'|| o.ID";
			string qry = "Select *,offerta_titolo as Titolo,\n" +
						"							offerta_foto,\n" +
						"							'offerte' as DisplayType,\n" +
						"							("+NavigationKeyCondition+") as NavigationKey \n" +
						"							From  Offerte o\n" +
						"							where offerta_titolo like '%' || ? || '%'" +
						" AND language = '" + Lang.GetLangCode() + "'" +
						" AND offerta_fine >= DATETIME('now') order by offerta_fine desc ";

			return exec<IEnumerable<ListItemModel>>((c) => {
				return c.Query<OfferteItemModel>(qry, search ?? string.Empty).ToList();
			});
		}


		/// <summary>
		/// Same search over EventiAdria, with routes of the form '/eventi/scheda/ID'.
		/// </summary>
		public IEnumerable<ListItemModel> GetEventiSearch(string search)
		{
			string NavigationKeyCondition = "'/eventi/scheda/'|| o.ID";
			string qry = "Select *, evento_titolo as Titolo,\n" +
						"							 evento_foto,\n" +
						"							 'evento' as DisplayType,\n" +
						"							 ("+NavigationKeyCondition+") as NavigationKey \n" +
						"							From EventiAdria o\n" +
						"							where evento_titolo like '%' || ? || '%'" +
						" AND language = '" + Lang.GetLangCode() + "'" +
						" AND evento_fine >= DATETIME('now')  order by evento_fine desc";

			return exec<IEnumerable<ListItemModel>>((c) => {
				return c.Query<EventoItemModel>(qry, search ?? string.Empty).ToList();
			});

		}
		/// <summary>
		/// Favourite offers are joined on RefID with FavType 'offerte', most recently added first.
		/// </summary>
		public IEnumerable<ListItemModel> GetOfferteFav()
		{
			string NavigationKeyCondition = "'/offerta/scheda/'|| o.ID";
			string qry = "Select *,offerta_titolo as Titolo,\n" +
						"							offerta_foto,\n" +
						"							'offerte' as DisplayType,\n" +
						"							("+NavigationKeyCondition+") as NavigationKey \n" +
						"							From Favourite f inner join Offerte o\n" +
						"								on f.RefID = o.ID \n" +
						"								and FavType = 'offerte'\n" +
						"						where f.Language = '" + Lang.GetLangCode() + "'"+
						"order by DateAdded desc";

			return exec<IEnumerable<ListItemModel>>((c) => {
				return c.Query<OfferteItemModel>(qry).ToList();
			});
		}


		/// <summary>
		/// Favourite events use the same join with FavType 'eventi'.
		/// </summary>
		public IEnumerable<ListItemModel> GetEventiFav()
		{
			string NavigationKeyCondition = "'/eventi/scheda/'|| o.ID";
			string qry = "Select *, evento_titolo as Titolo,\n" +
						"							 evento_foto,\n" +
						"							 'evento' as DisplayType,\n" +
						"							 ("+NavigationKeyCondition+") as NavigationKey \n" +
						"							From Favourite f inner join EventiAdria o\n" +
						"								on f.RefID = o.ID \n" +
						"								and FavType = 'eventi'\n" +
						"						where f.Language = '" + Lang.GetLangCode() + "'"+
						"order by DateAdded desc";
			return exec<IEnumerable<ListItemModel>>((c) => {
				return c.Query<EventoItemModel>(qry).ToList();
			});
		}


		/// <summary>
		/// FiltroData is inserted verbatim as an SQL boolean expression, so an empty value leaves
		/// 'where ()'. Channels are OR-ed together, and FiltroDove is AND-ed only when non-empty.
		/// </summary>
		public IEnumerable<ListItemModel> GetOfferteForCanali(IEnumerable<string> canali, string FiltroDove,string FiltroData,bool needsLocation)
		{
			string CanaliWhereSection = string.Empty;
			foreach (string canale in canali) {
				if (!string.IsNullOrEmpty (CanaliWhereSection)) {
					CanaliWhereSection += " OR ";	
				}
				// A row matches when its stored value, with a leading '|' added, contains
				// '|name|'. E.g. stored 'mare|sport|' becomes '|mare|sport|' and matches sport.
				// Quotes in names are doubled to keep the literal intact.
				CanaliWhereSection += string.Format("('|'|| offerta_canali like '%|' || '{0}' || '|%')",canale.Replace("'","''"));
			}
			// With no channels no channel clause is added, so every channel matches.
			if (!string.IsNullOrEmpty (CanaliWhereSection)) {
				CanaliWhereSection = " AND (" + CanaliWhereSection + ")";
			}
			string NavigationKeyCondition = "'/offerta/scheda/'|| o.ID";
			string qry ="Select *,offerta_titolo as Titolo,\n" +
					"							offerta_foto,\n" +
						"							'offerte' as DisplayType,\n" +
						"							("+NavigationKeyCondition+") as NavigationKey \n" +
						"							From Offerte o \n" 
						+"						where ("+ FiltroData +")"
						+ CanaliWhereSection
						+ " AND language = '" + Lang.GetLangCode() + "'";

			// The location variant returns one row per OfferteLocation joined to its offer and
			// adds coordinates and a location description. It also drops offers whose end date has
			// passed; a NULL end counts as still open.
			if (needsLocation) {
				qry ="Select *,offerta_titolo as Titolo,\n" +
				"				offerta_foto,\n" +
				"				'offerte' as DisplayType,\n" +
				"				ol.Latitudine as Latitudine,\n" +
				"				ol.Longitudine as Longitudine,\n" +
				"				ol.Descr as Location,\n" +
				"				( " + NavigationKeyCondition + ") as NavigationKey \n" +
				"				From OfferteLocation ol \n" +
				"					inner join Offerte o on ol.OffertaID = o.ID \n" +
				"				where ((offerta_fine IS NULL) OR (offerta_fine >= DATETIME('now'))) AND " +
				" ( " + FiltroData + ")" +
				CanaliWhereSection +
				" AND o.language = '" + Lang.GetLangCode () + "'";
			}
			// FiltroDove is appended after the language condition, so it applies to either query
			// shape.
			if (!string.IsNullOrEmpty (FiltroDove))
				qry += " AND (" + FiltroDove + ")";
			// The ordering is appended last so that it follows any FiltroDove clause.
			qry+=" order by offerta_fine asc";

			return exec<IEnumerable<ListItemModel>>((c) => {
				return c.Query<OfferteItemModel>(qry).ToList();
			});
		}

		/// <summary>
		/// Event counterpart of GetOfferteForCanali with the same filter rules, but the results are
		/// sorted in memory instead of in SQL.
		/// </summary>
		public IEnumerable<EventoItemModel> GetEventiList(IEnumerable<string> canali, string FiltroDove,string FiltroData, bool needsLocation)
		{
			string CanaliWhereSection = string.Empty;
			foreach (string canale in canali) {
				if (!string.IsNullOrEmpty (CanaliWhereSection)) {
					CanaliWhereSection += " OR ";	
				}
				// Same pipe-delimited channel matching as the offers, applied to evento_canali.
				CanaliWhereSection += string.Format("('|'|| evento_canali like '%|' || '{0}' || '|%')",canale.Replace("'","''"));
			}
			if (!string.IsNullOrEmpty (CanaliWhereSection)) {
				CanaliWhereSection = string.Format(" AND ({0})", CanaliWhereSection);
			}
			string NavigationKeyCondition = "'/eventi/scheda/'|| o.ID";
			string qry = string.Format(@"Select *, evento_titolo as Titolo,
							 evento_foto,
							 'evento' as DisplayType,
							 ({0}) as NavigationKey
							From EventiAdria o
							where ({1}) {2} AND language = '" + Lang.GetLangCode() + "'",
				NavigationKeyCondition,
				FiltroData,
				CanaliWhereSection);
			
			// The location variant joins EventiLocation, returns one row per location and excludes
			// events that have already ended.
			if (needsLocation) {
				qry = string.Format(@"Select *, evento_titolo as Titolo,
							 evento_foto,
							 'evento' as DisplayType,
							ol.Latitudine as Latitudine,
							ol.Longitudine as Longitudine,
							ol.Descr as Location,
							 ( {0}) as NavigationKey
							From EventiLocation ol 
								inner join EventiAdria o on ol.EventoID = o.ID 
								where ((evento_fine IS NULL) OR (evento_fine >= DATETIME('now'))) AND ( {1} ){2} AND o.language = '" + Lang.GetLangCode() + "'",
					NavigationKeyCondition,
					FiltroData,
					CanaliWhereSection);
			}
			if (!string.IsNullOrEmpty(FiltroDove))
				qry += " AND (" + FiltroDove + ")";
			return exec<IEnumerable<EventoItemModel>>((c) => {
				// Sorts by how many whole days lie between today and the nearer of start and end,
				// then by start. E.g. an event that started 10 days ago and ends in 3 gives
				// min(10,3)=3. The sort runs over the already built list, so later enumeration
				// does not touch the connection.
				return c.Query<EventoItemModel>(qry).ToList().OrderBy(it=> Math.Min( Math.Abs(( DateTime.Today - it.evento_inizio).Days),
					(Math.Abs((it.evento_fine - DateTime.Today).Days)))).ThenBy(it=>it.evento_inizio);
			});
		}

		/// <summary>
		/// Returns a single event by ID in the current language, or null when there is none.
		/// NavigationKey is blank for this detail record.
		/// </summary>
		public EventiAdria GetEvento(int eventoID)
		{
			return exec<EventiAdria>((c) => {
				string qry = "Select *,evento_titolo as Titolo,'evento' as DisplayType,'' as NavigationKey " +
								"From EventiAdria where ID = ? AND language = '" + Lang.GetLangCode() + "'";
				return c.Query<EventiAdria>(qry, eventoID).FirstOrDefault();
			});
		}

		/// <summary>
		/// Returns a single offer by ID in the current language, or null when there is none.
		/// </summary>
		public Offerte GetOfferta(int offertaID)
		{
			return exec<Offerte>((c) => {
				string qry = "Select *,offerta_titolo as Titolo,'offerte' as DisplayType,'' as NavigationKey " +
					"From Offerte where ID = ? AND language = '" + Lang.GetLangCode() + "'";
				return c.Query<Offerte>(qry, offertaID).FirstOrDefault();
			});
		}

		public IEnumerable<ListItemModel> GetListaCitta(string FiltroDove,string FiltroData)
		{
			// Lists only cities with citta_gruppo = 0, routed to '/citta/scheda/ID'.
			return exec<IEnumerable<CittaItemModel>>((c) => {
				string NavigationKeyCondition = "'/citta/scheda/'|| ID";
				string qry = @"Select *, citta_nome as Titolo, 
							 foto_1,
							 'citta' as DisplayType,
							 (" + NavigationKeyCondition + @") as NavigationKey 
							From Citta WHERE citta_gruppo = 0 AND language = '" + Lang.GetLangCode() + "' Order By citta_nome ";
				return c.Query<CittaItemModel>(qry).ToList();
			});
		}


		public IEnumerable<ListItemModel> GetListaServizi(int TipoID)
		{
			// Lists services of one type, routed via '/home/servizilink/ID'. TipoID is an int, so
			// it is concatenated directly.
			return exec<IEnumerable<ServiziItemModel>>((c) => {
				string NavigationKeyCondition = "'/home/servizilink/'||ID";
				string qry = ("Select *,servizi_titolo as Titolo,\n" +
					"							'servizi' as DisplayType,\n" +
					"							("+NavigationKeyCondition+") as NavigationKey \n" +
					"							From Servizi"+
						" Where servizi_tipo="+TipoID.ToString() +
						" AND language = '" + Lang.GetLangCode()+ "'" +
						"Order By servizi_titolo ");
				return c.Query<ServiziItemModel>(qry).ToList();
			});
		}


		/// <summary>
		/// Returns null when no service has that ID in the current language.
		/// </summary>
		public Servizi GetServizio(string ID)
		{
			return exec<Servizi>((c) => {
				string qry =("Select *\n" +
					"							From Servizi \n" +
					"							Where ID=?" +
					" AND language = '" + Lang.GetLangCode()+ "'");
				return c.Query<Servizi>(qry, ID).FirstOrDefault();
			});
		}


		/// <summary>
		/// Returns null when no city has that ID in the current language.
		/// </summary>
		public Citta GetCitta(string CittaID)
		{
			return exec<Citta>((c) => {
				string qry = "Select *,citta_nome as Titolo,'citta' as DisplayType,'' as NavigationKey "+
							"From Citta where ID = ?" +
							" AND language = '" + Lang.GetLangCode()+ "'";
				return c.Query<Citta>(qry, CittaID).FirstOrDefault();
			});
		}

		/// <summary>
		/// City filter options are sorted by province, then rows with higher citta_gruppo before
		/// plain cities, then by name.
		/// </summary>
		public IEnumerable<ListItemModel> GetFilterDove()
		{
			return exec<IEnumerable<CheckedItemModel>>((c) => {
				string qry = "Select citta_nome AS titolo, * " +
							"From Citta "+
					"Where language = '" + Lang.GetLangCode()+ "'" +
					" Order By citta_provincia, citta_gruppo desc, citta_nome ";
				return c.Query<CheckedItemModel>(qry).ToList();
			});
		}

		/// <summary>
		/// Channel filter options come from Offerte_Canali. GetEventiCanali returns the same list.
		/// </summary>
		public IEnumerable<ListItemModel> GetFilterCanali()
		{
			return exec<IEnumerable<CheckedItemModel>>((c) => {
				string qry = "Select  * " +
							"From Offerte_Canali "+
					"Where language = '" + Lang.GetLangCode()+ "'" +
					" Order By Titolo";
				return c.Query<CheckedItemModel>(qry).ToList();
			});
		}

		/// <summary>
		/// Falls back to banners of every language when the current language has none. The ORDINE
		/// ordering is what GetNextBanner relies on.
		/// </summary>
		public IEnumerable<Banner> GetBanner()
		{
			return exec<IEnumerable<Banner>>((c) => {
				string qry = "Select  * From Banner Where language = '" + Lang.GetLangCode() + "' Order By ORDINE";
				IEnumerable<Banner> lbnr = null;
				// The count check runs the query once, and the chosen branch runs it again.
				if ( c.Query<Banner>(qry).Count == 0) {
					qry = "Select  * From Banner Order By ORDINE";
					lbnr = c.Query<Banner>(qry).ToList();
				} else {
					lbnr = c.Query<Banner>(qry).ToList();
				}
				return lbnr;
			});
		}


		public string GetDisplayTemplate(string template)
		{
			return getTemplateFromFile(template);
		}

		/// <summary>
		/// Resolves the file service from Container.Default rather than FS, then reads
		/// 'templates/&lt;name&gt;.html' from the bundle. A null or empty read becomes
		/// string.Empty.
		/// </summary>
		protected string getTemplateFromFile(string dataObjectType)
		{
			var filename = Path.Combine("templates", string.Format("{0}.html", dataObjectType));
			var fs = Container.Default.Resolve<IFileSystemService>();
			var res = fs.ReadTextFromBundle(filename);
			if (!string.IsNullOrEmpty(res))
			{
				return res;
			}
			return string.Empty;
		}

		private Banner _lastBanner;
		public Banner CurrentBanner
		{
			get
			{
				// Picks the first banner lazily on first access. After that it returns the cached
				// one until GetNextBanner advances it.
				return _lastBanner ?? (_lastBanner = GetNextBanner());
			}
		}

		private DateTime _lastBannerShot;
		public int BannerRemainingMS
		{
			get
			{
				// Each banner gets 3000 ms from when GetNextBanner chose it. E.g. 1200 ms elapsed
				// leaves 1800, while 5000 ms elapsed gives -2000, which is clamped to the minimum
				// of 100.
				double tlms = 3000 - DateTime.Now.Subtract(_lastBannerShot).TotalMilliseconds;
				
				tlms = Math.Max(tlms, (int)100);
				return (int)tlms;
			}
		}



		/// <summary>
		/// Filled by GetListBanner. CountBanner and GetBannerList read it as it is, and
		/// DisposeBanner sets it to null.
		/// </summary>
		private IEnumerable<Banner> _listBanner;
		public bool CountBanner()
		{
			return _listBanner.Count() > 0;
		}

		public void GetListBanner() {
			_listBanner = GetBanner ();
		}

		public void DisposeBanner() {
			_listBanner = null;
		}

		public IEnumerable<Banner> GetBannerList()
		{
			return _listBanner;
		}

		/// <summary>
		/// Reloads the list on every call, then takes the first banner whose ORDINE is greater than
		/// the last one's. Because the list is sorted by ORDINE, this is the next in sequence, and
		/// past the end it wraps to the lowest. E.g. ORDINE 1,2,3 with last 3 gives no match, so 1
		/// is chosen. Banners sharing the last ORDINE are skipped. Choosing a banner resets the
		/// display timer.
		/// </summary>
		public Banner GetNextBanner()
		{
			Banner next = null;
			GetListBanner ();
			if (null != _lastBanner)
				next = _listBanner.Where(b => (b.ORDINE > _lastBanner.ORDINE)).FirstOrDefault();
			if (null == next)
			{
				next = _listBanner.OrderBy(b => b.ORDINE).FirstOrDefault();
			}
			_lastBannerShot = DateTime.Now;
			_lastBanner = next;
			return _lastBanner;
		}
	}
}
