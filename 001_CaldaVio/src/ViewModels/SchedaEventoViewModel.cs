/*
 * Backs the event detail page with the same lifecycle as the offer page. Concretize lazily loads
 * the event by EventoID, sets the title, tracks the view, seeds Favourite and builds a one-item
 * menu, and it must run before Appear, Evento or RenderHTMLPage are used. Appear links Favourite
 * to FavouriteManager updates for Route and raises NoData when no event exists, and Disappear
 * detaches it. Favourites are stored with type "eventi" and the event ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;

using CaldaVio.Models;

namespace CaldaVio.ViewModels
{
	public class SchedaEventoViewModel : ViewModelWithMenu
	{
		public SchedaEventoViewModel ()
		{
			Favourite =  new CYTERIA.Rx.BindableProperty<bool> ();
		}

		public CaldaVio.BL.FavouriteManager FM { get; set;}

		Lazy<EventiAdria> _evento;

		public string Route {get;set;}

		public event EventHandler NoData;

		public void Appear() {
			// Only updates whose NavigationKey equals Route pass through, each mapped to its Added
			// flag.
			this.Favourite.Observe(FM.Where (fa => fa.NavigationKey == this.Route).Select(fa => fa.Added));
			if (_evento.Value == null) {
				if (NoData != null) NoData (this, new EventArgs ());
			}
		}

		public void Disappear() {
			this.Favourite.Observe(null);
		}

		public string textPromosso() {
			return CYTERIA.Catalog.L ("MaggioriInfo").ToUpper ();
		}

		public CYTERIA.Rx.BindableProperty<bool> Favourite {get;set;}

		public void SetFavourite(bool fav) {
			// Nothing is written unless the requested state differs from the stored one.
			var curr = FM.IsFavourite (Route);
			if (curr != fav) {
				//cambia lo stato
				if (fav) {
					FM.AddFavourite(new BL.Favourite() {
						DateAdded = DateTime.Now,
						FavType = "eventi",
						NavigationKey = Route,
						RefID = EventoID,
						Language = CYTERIA.NavigationSystem.Container.Default.Resolve<CYTERIA.ILanguageManager>().GetLangCode(),
					});
				} else {
					FM.RemoveFavourite(Route);
				}
			}
		}

		public int MenuItemCount{ get{ return 1; } }

		public override IEnumerable<ListItemModel> Items() {
			return innerItems ().ToList ();
		}

		protected IEnumerable<ListItemModel> innerItems() {
			var offSiti = new MenuItemModel ();



			offSiti.DisplayType = "mainmenu";

			// The single menu entry points at the event action route, for example
			// "/action/evento/42" for EventoID 42.
			offSiti.NavigationKey = string.Format ("/action/evento/{0}",EventoID);
			offSiti.Image = "SchedaViewController/menupreferiti";


			yield return offSiti;
		}

		public CaldaVio.DL.DataFactory DF { get; set;}
		public CYTERIA.ILanguageManager Lang { get; set;}

		public INavigationService Nav{ get; set; }

		public int EventoID{ get; set;}
		public EventiAdria Evento{
			get{ return _evento.Value; }
		}

		public string EventoTitle {
			get {return CYTERIA.Catalog.L ("EVENTI").ToUpper ().ToUpper()+" > "+ Titolo.ToUpper ();}
		}

		public override void  Concretize ()
		{
			_evento = new Lazy<EventiAdria> (()=>{
				// The loader runs on the first Value read, which is the null check just below, so
				// DF and EventoID must be set before Concretize.
				return DF.GetEvento(EventoID);
			});
			// A missing event, or one without a title, shows "OPS".
			if (_evento.Value != null) {
				this.Titolo = string.IsNullOrEmpty (this.Evento.evento_titolo) ? "OPS" : this.Evento.evento_titolo;
			} else {
				this.Titolo = "OPS";
			}
			CYTERIA.NavigationSystem.Container.Default.Resolve<IAnalyticsService>().TrackView("EVENTO :: "+this.Titolo);
			// The initial favourite state comes from the manager, and Appear subscribes to later
			// changes.
			this.Favourite.Value = FM.IsFavourite (Route);
			base.Concretize ();
		}

		public string ProdutctImage{ get {if (this._evento.Value != null) {if(!string.IsNullOrEmpty(this.Evento.evento_foto))
							return this.Evento.evento_foto;
						return null;
					}
					return null;
				} }


		public void handleViewAction(string action){
			switch (action){
			case "externmap":
				// Appends " Italia" to the event locality before escaping, so "Rimini" becomes
				// "Rimini%20Italia" in the externmap route.
				Nav.NavigateTo ("/home/externmap/" + Uri.EscapeDataString(Evento.evento_localita+" Italia"));
				break;
			}
		} 

		public string RenderHTMLPage(){
			string template = "schedaEvento";

			// A missing event selects the nodata template.
			if (_evento.Value == null) {
				template = "nodata";
			}

			try{
				// Any template or formatting exception is logged and yields an empty page.
				return SmartFormat.Smart.Format(DF.GetDisplayTemplate(template), this);

			}catch(Exception ex){
				CYTERIA.Logging.Log.Exception (this, ex);
			}
			return string.Empty;
		}
	}
}
