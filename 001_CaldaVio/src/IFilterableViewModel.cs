/*
 * View model contract that exposes available filter values, applies filters by string keys or
 * dates, reports which filters are active, and starts or stops location ordering.
 */
using System;
using CYTERIA.NavigationSystem;
using CaldaVio.ViewModels;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CaldaVio
{
	public interface IFilterableViewModel : IViewModel
	{
		IEnumerable<ListItemModel> GetFilterDove();
		void FiltraDove(IEnumerable<string> dove);
		IEnumerable<DateTime> GetFilterQuando();
		void FiltraQuando(IEnumerable<DateTime> quando);

		Task<bool> OrderByLocation();
		bool StopOrderByLocation();

		bool FilterDoveActive { get; }
		bool FilterQuandoActive { get; }
	}
}
