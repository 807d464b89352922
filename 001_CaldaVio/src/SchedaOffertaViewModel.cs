/*
 * Backs the offer detail page, and Concretize must run first. It sets up a lazy load of the offer
 * by OffertaID, picks the title, tracks the view, seeds Favourite from FavouriteManager for Route
 * and builds the one-item menu. Appear then ties Favourite to FavouriteManager updates for Route
 * and raises NoData when the offer is missing, while Disappear passes null to Observe.
 * SetFavourite writes to the manager only when the requested state differs from the stored one.
 * RenderHTMLPage switches to the "nodata" template for a missing offer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;

using CaldaVio.Models;
using CaldaVio.ViewModels;
using CYTERIA.Logging;

namespace CaldaVio
{
	public class SchedaOffertaViewModel : ViewModelWithMenu
	{
		Lazy<Offerte> _offerta;

		public SchedaOffertaViewModel ()
		{
			Favourite =  new CYTERIA.Rx.BindableProperty<bool> ();
		}

		public CaldaVio.BL.FavouriteManager FM { get; set;}

		public string Route {get;set;}

		public void Appear() {
			CYTERIA.Logging.Log.Info(this, "Offerta Model Appear");
			// FM is queried as an observable stream: only updates whose NavigationKey equals this
			// page's Route reach Favourite, each carrying its Added flag.
			Favourite.Observe(FM.Where (fa => fa.NavigationKey == this.Route).Select(fa => fa.Added));
			// This needs the lazy loader created by Concretize; the load already ran there, so
			// this only checks its cached result.
			if (_offerta.Value == null) {
				if (NoData != null) NoData (this, new EventArgs ());
			}
			CYTERIA.Logging.Log.Info(this, "Offerta Model Fine Appear");
		}

		public void Disappear() {
			//rimuove tutti gli handlers
			this.Favourite.Observe(null);
		}

		public string textPromosso() {
			return CYTERIA.Catalog.L ("PromossoDa");
		}

		public CYTERIA.Rx.BindableProperty<bool> Favourite {get;set;}

		public void SetFavourite(bool fav) {
			// Comparing with the stored state first makes repeated calls harmless. Asking for true
			// when already a favourite adds nothing, and asking for false when not one removes
			// nothing.
			var curr = FM.IsFavourite (Route);
			if (curr != fav) {
				//cambia lo stato
				if (fav) {
					// The new favourite records the offer ID, uses Route as its key and takes the
					// current language code resolved from the container.
					FM.AddFavourite(new BL.Favourite() {
						DateAdded = DateTime.Now,
						FavType = "offerte",
						NavigationKey = Route,
						RefID = OffertaID,
						Language = CYTERIA.NavigationSystem.Container.Default.Resolve<CYTERIA.ILanguageManager>().GetLangCode(),
					});
				} else {
					FM.RemoveFavourite(Route);
				}
			}
		}

		public int MenuItemCount{ get{ return 1; } }

		public override IEnumerable<CaldaVio.ViewModels.ListItemModel> Items() {
			return innerItems ().ToList ();
		}

		protected IEnumerable<CaldaVio.ViewModels.ListItemModel> innerItems() {
			var offSiti = new CaldaVio.ViewModels.MenuItemModel ();



			offSiti.DisplayType = "mainmenu";
			// The single menu entry points at "/action/evento/" plus the offer ID, for example
			// "/action/evento/42" for OffertaID 42.
			offSiti.NavigationKey = string.Format ("/action/evento/{0}",OffertaID);
			offSiti.Image = "SchedaViewController/menupreferiti";


			yield return offSiti;
		}

		public CaldaVio.DL.DataFactory DF { get; set;}
		public CYTERIA.ILanguageManager Lang { get; set;}

		public INavigationService Nav{ get; set; }

		public int OffertaID{ get; set;}

		public Offerte Offerta {
			get {return _offerta.Value;}
		}
		public string OffertaTitolo {
			get { return CYTERIA.Catalog.L ("OFFERTE").ToUpper () +" > "+ Titolo.ToUpper ();}
		}

		public override void  Concretize ()
		{
			CYTERIA.Logging.Log.Info(this, "Offerta Model Concretize");
			// The loader runs on the first Value read, which is the null check just below.
			_offerta = new Lazy<Offerte> (()=>{
				return DF.GetOfferta(OffertaID);
			});
			// A missing offer, or one without a title, gets "OPS".
			if (_offerta.Value != null) {
				CYTERIA.Logging.Log.Info(this, "Offerta Model Concretize titolo");
				this.Titolo = string.IsNullOrEmpty (this.Offerta.offerta_titolo) ? "OPS" : this.Offerta.offerta_titolo;
			} else {
				CYTERIA.Logging.Log.Info(this, "Offerta Model Concretize no titolo");
				this.Titolo = "OPS";
			}
			CYTERIA.NavigationSystem.Container.Default.Resolve<IAnalyticsService>().TrackView("OFFERTA :: "+this.Titolo);
			// Favourite starts from the manager's stored state, and Appear later subscribes to
			// changes.
			this.Favourite.Value = FM.IsFavourite (Route);
			base.Concretize ();
			CYTERIA.Logging.Log.Info(this, "Offerta Model Fine Concretize");
		}

		public string ProdutctImage{ get {if (this._offerta.Value != null) {if(!string.IsNullOrEmpty(this.Offerta.offerta_foto))
							return this.Offerta.offerta_foto;
						return null;
					}
					return null;
				} }
		/// <summary>
		/// Formats the offer end date as day, abbreviated month and year in the culture named by
		/// the "CultureInfo" catalog entry, placed after the upper-cased "ScadenzaValidita" text
		/// and a space.
		/// </summary>
		public string Valida{ get {if (this._offerta.Value != null)
						return string.Format (CYTERIA.Catalog.L ("ScadenzaValidita").ToUpper ()+" {0}", this.Offerta.offerta_fine.Value.ToString ("dd MMM yyyy", new System.Globalization.CultureInfo(CYTERIA.Catalog.L ("CultureInfo"))));
					return null;
				} }
		public string APartire{ get { return CYTERIA.Catalog.L ("APartire"); } }
		public string RichiediInfo{ get { return CYTERIA.Catalog.L ("RichiediInfo"); } }


		public void handleViewAction(string action){
			switch (action){
			case "externmap":
				// Joins city, address and province with spaces and escapes them as one path
				// segment, so "Rimini Via Roma 1 RN" becomes "Rimini%20Via%20Roma%201%20RN".
				Nav.NavigateTo ("/home/externmap/" + Uri.EscapeDataString(string.Format("{0} {1} {2}",Offerta.consorzio_citta, Offerta.consorzio_indirizzo, Offerta.consorzio_provincia)));
				break;
			}
		} 

		public event EventHandler NoData;

		public string RenderHTMLPage(){
			string template = "schedaOfferta";

			// A missing offer selects the "nodata" template, which is still formatted against this
			// object.
			if (_offerta.Value == null) {
				template = "nodata";
			}

			try{
				// Any template or formatting exception is logged, and the page becomes an empty
				// string.
				return SmartFormat.Smart.Format(DF.GetDisplayTemplate(template), this);

			}catch(Exception ex){
				CYTERIA.Logging.Log.Exception (this, ex);
			}
			return string.Empty;
		}

	}
}
