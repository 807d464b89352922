/*
 * Supplies search results for the query held in Search, split into offers and events. GetItems
 * runs the lookup for the current FavType on a worker thread. concretization records the query in
 * Globals and chooses the starting type: "offerte" when the offer search finds anything, otherwise
 * "eventi".
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using CYTERIA.NavigationSystem;
using CYTERIA;
using CYTERIA.Rx;
using CaldaVio.DL;

namespace CaldaVio.ViewModels
{
	public class RicercaValuesViewModel :BaseListViewModel
	{

		public RicercaValuesViewModel ()
		{
			
		}

		public string Search { get; set; }
		public  BindableProperty<string> FavType { get; set;}
		public string[] FavTypes { get; protected set; }

		public DataFactory DF { get; set; }


		// you can trigger auto tracking by Page Design for this viewmodel
		public void Appear ()
		{

		}
		public void Disappear ()
		{

		}

		public async override Task<IEnumerable<ListItemModel>> GetItems()
		{
			// Task.Run moves the DataFactory query off the calling thread.
			return  await Task.Run (()=>GetFavForType (FavType)); ;
		}

		public IEnumerable<ListItemModel> GetFavForType(string favType)
		{			
			switch (favType) {
			    case "offerte":
				    return DF.GetOfferteSearch (Search);
				case "eventi":
				    return DF.GetEventiSearch (Search);
			}
			// Any type other than the two known ones yields an empty sequence rather than null.
			return Enumerable.Empty<ListItemModel>();
	    }
		protected override void concretization ()
		{
			base.concretization ();
            Globals.LastSearchNavRoute = string.Empty;
			Globals.LastSearch = Search;

			// Count() runs the offer search once just to decide the tab. With zero offers the
			// screen starts on events, even if events are empty too.
			if(GetFavForType("offerte").Count()>0)
				FavType = new BindableProperty<string>("offerte");
			else FavType = new BindableProperty<string>("eventi");
		
			FavTypes = new string[]{"offerte","eventi"};
		}
	}
}
