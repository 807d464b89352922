/*
 * Serves as the base for detail pages that carry a menu. Concretize and Invalidate cache the
 * sequence from the overridable Items, and Count and ItemAt read that cache, so one of them must
 * run before the list is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CYTERIA.NavigationSystem;
using CaldaVio.ViewModels;

namespace CaldaVio
{
	public abstract class ViewModelWithMenu : ListViewModel, IViewModel
	{
		IEnumerable<ListItemModel> _navigationItems;
		protected ViewModelWithMenu ()
		{

		}

		public void Invalidate() {
			_navigationItems = Items ();
		}

		public override ListItemModel ItemAt (int index)
		{
			return _navigationItems.ElementAt (index);
		}

		public override int Count {
			get { return _navigationItems.Count (); }
		}

		public virtual void Concretize ()
		{
			_navigationItems = Items ();
		}

		public virtual IEnumerable<ListItemModel> Items ()
		{
			return Enumerable.Empty<ListItemModel> ();
		}
	}
}
