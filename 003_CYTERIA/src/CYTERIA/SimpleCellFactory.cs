/*
 * Cell factory usable as is: it registers no cells itself, gives every item the empty display
 * type, and forwards clicks to an optional ItemSelected delegate.
 */
using System.Collections.Generic;
using Android.Views;
using Android.Widget;

namespace CYTERIA
{
	public class SimpleCellFactory<T> : AbstractCellFactory<T>
	{
		public SimpleCellFactory ()
		{
		}

		public delegate bool ItemSelectedDelegate(IEnumerable<T> source, T listItem, View cell, ViewGroup parent, int index, out bool shouldReloadCell);

		public ItemSelectedDelegate ItemSelected{ get; set; }
		#region implemented abstract members of AbstractCellFactory

		protected override void registerCells ()
		{	
			// Nothing to implement
		}

		protected override string getDisplayTypeForModel (T model)
		{
			// With "" as every item's key, entries registered under "" match first, then "*".
			return "";
		}

		protected override void postCellCreateProcessing (T model, ViewGroup tableView, View cell)
		{
			// Nothing to implement
		}

		protected override void postCellUpdateProcessing (T model, ViewGroup tableView, View cell)
		{
			// Nothing to implement
		}

		public override bool itemSelected (IEnumerable<T> source, T listItem, View cell, ViewGroup parent, int index, ref bool shouldReloadCell)
		{

			// Without a delegate the click is reported unhandled, and shouldReloadCell keeps the
			// false the adapter passed in.
			if (ItemSelected != null) {
				return ItemSelected (source, listItem, cell, parent, index, out shouldReloadCell);
			} else {
				return false;
			}
		}

		#endregion
	}
}
