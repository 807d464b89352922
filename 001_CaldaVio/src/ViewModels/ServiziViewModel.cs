/*
 * View models that each load a list of ListItemModel from DataFactory inside a thread-pool task,
 * so the query does not block the caller's thread.
 */
using System;
using CYTERIA.NavigationSystem;
using System.Collections.Generic;
using CaldaVio.DL;
using System.Threading.Tasks;

namespace CaldaVio.ViewModels {
	public abstract class BaseListViewModel : ViewModel {
		/// <summary>
		/// Must be set before GetItems is called; a null value throws inside the task.
		/// </summary>
		public DataFactory DF { get; set; }
		public abstract Task<IEnumerable<ListItemModel>> GetItems();
	}
	public class ServiziViewModel : BaseListViewModel {
		public ServiziViewModel () {
		}

		public Int32 TipoID { get; set; }
		public string Titolo { get; set; }

		protected override void concretization() {
			base.concretization();
		}

		public override async Task<IEnumerable<ListItemModel>> GetItems() {
			// TipoID selects which services DataFactory returns, and it stays 0 unless it is set.
			return await Task.Run(()=>DF.GetListaServizi(TipoID));
		}
	}

	public class OfferteCanaliViewModel : BaseListViewModel {
		public OfferteCanaliViewModel() {
		}
		public override async Task<IEnumerable<ListItemModel>> GetItems() {
			IEnumerable<ListItemModel> result = null;
			await Task.Run(() => result = DF.GetOfferteCanali());
			return result;
		}
	}
	public class EventiCanaliViewModel : BaseListViewModel {
		public EventiCanaliViewModel() {
		}
		public override async Task<IEnumerable<ListItemModel>> GetItems() {
			IEnumerable<ListItemModel> result = null;
			await Task.Run(() => result = DF.GetEventiCanali());
			return result;
		}
	}

}
