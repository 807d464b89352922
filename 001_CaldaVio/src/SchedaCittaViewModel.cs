/*
 * Builds the city detail page. Concretize creates a lazy loader for the city named by CittaID and
 * reads it at once to set Titolo and record an analytics view. It then builds the menu through the
 * base class. RenderHTMLPage fills the "schedaCitta" display template with this object's
 * properties and returns an empty string if formatting throws.
 */
using System;
using CaldaVio.Models;
namespace CaldaVio
{
	public class SchedaCittaViewModel : ViewModelWithMenu
	{
		private IDisposable observeFavourite;
		public SchedaCittaViewModel ()
		{
		}

		public CaldaVio.DL.DataFactory DF { get; set;}
		public CYTERIA.ILanguageManager Lang { get; set;}
		public string CittaID{ get;set; }
		Lazy<Citta> _citta;
		public Citta Citta{
			get{ return _citta.Value; }
		}

		public string CittaTitolo {
			get {return CYTERIA.Catalog.L ("CITTA").ToUpper() +" > "+ Titolo.ToUpper ();}
		}

		public override void  Concretize ()
		{
			_citta = new Lazy<Citta> (()=>{
				return DF.GetCitta(CittaID);
			});

			// Reading Citta here runs the lazy loader, so DF and CittaID must be set before
			// Concretize is called.
			this.Titolo = this.Citta.citta_nome;
			CYTERIA.NavigationSystem.Container.Default.Resolve<IAnalyticsService>().TrackView("CITTA :: "+this.Titolo);

			base.Concretize ();
		}

		public string Eventi{ get {return CYTERIA.Catalog.L ("Eventi").ToUpper ();} }
		public string Offerte{ get {return CYTERIA.Catalog.L ("Offerte").ToUpper ();} }


		public string ProdutctImage{ get { if (!string.IsNullOrEmpty (this.Citta.foto_1))
					return this.Citta.foto_1;
				return null;
			} }

		public string RenderHTMLPage(){
			string template = "schedaCitta";

			try{
				// SmartFormat fills the template's placeholders from this view model's properties,
				// such as CittaTitolo or ProdutctImage.
				return SmartFormat.Smart.Format(DF.GetDisplayTemplate(template), this);

			}catch(Exception ex){
				CYTERIA.Logging.Log.Exception (this, ex);
			}
			return string.Empty;
		}

		/// <summary>
		/// Escapes single quotes so the name can sit inside a single-quoted JavaScript string, for
		/// example l'Aquila becomes l\'Aquila.
		/// </summary>
		public string citta_nome_forjsstring{ get{ return this.Citta.citta_nome.Replace ("'", "\\'");} }
	}
}
