/*
 * Supplies the localized labels for the services grid. When concretized, it reports the view to
 * analytics as "SERVIZI".
 */
using CYTERIA;
using CYTERIA.NavigationSystem;
using System.Collections.Generic;


namespace CaldaVio.ViewModels
{
	public class ServiziHomeViewModel :ViewModel
	{		
		public ServiziHomeViewModel ()
		{
		
		}

		/// <summary>
		/// Returns fifteen labels in a fixed order. The services screen numbers them 1 to 15 in
		/// this order, so inserting or reordering an entry shifts the position of every later cell.
		/// </summary>
		public List<string> GetLabelList ()
		{
			var returnList = new List<string> ();
			returnList.Add (Catalog.L ("Ristoranti"));
			returnList.Add (Catalog.L ("StabilimentiBalneari"));
			returnList.Add (Catalog.L ("Stabilimenti"));
			returnList.Add (Catalog.L ("Spiagge"));
			returnList.Add (Catalog.L ("Guardia"));
			returnList.Add (Catalog.L ("Gite"));
			returnList.Add (Catalog.L ("Arte"));
			returnList.Add (Catalog.L ("Uffici"));
			returnList.Add (Catalog.L ("Parchi"));
			returnList.Add (Catalog.L ("Riserve"));
			returnList.Add (Catalog.L ("Terme"));
			returnList.Add (Catalog.L ("Golf"));
			returnList.Add (Catalog.L ("Trasporti"));
			returnList.Add (Catalog.L ("Porti"));
			returnList.Add (Catalog.L ("Parcheggi"));
			return returnList;
		}

		// remove this if you don't want to track this page
		protected override void concretization ()
		{
			// The base concretization runs first, then the page view is tracked.
			base.concretization ();
			// track the ViewModel
			Container.Default.Resolve<IAnalyticsService> ().TrackView ("SERVIZI");
		}
	}
}
