/*
 * Cell factory for lists of ListItemModel. registerCells pairs each model type with the cell class
 * that displays it, and the display type key comes from the model's own GetDisplayType.
 * itemSelected handles taps: checkable items are selected, and a group header also copies its
 * checked state to the items under it; action items are selected and their cell reloaded. Any
 * other item goes to the base factory.
 */
using System.Collections.Generic;
using System.Linq;
using CYTERIA;
using CaldaVio;
using CaldaVio.Screens;
using CaldaVio.ViewModels;
using Android.Content;
using Android.Views;
using Android.Widget;
using CYTERIA.Logging;
using CYTERIA.NavigationSystem;

namespace CaldaVio.UI
{
	public class ListItemsCellFactory : CYTERIA.SimpleCellFactory<ListItemModel>
	{
		public ListItemsCellFactory() : base()
		{
		}

		protected override void registerCells()
		{
			base.registerCells();
			RegisterCustomCell<CanaliItemModel, VacanzeCell>();
			RegisterCustomCell<OfferteItemModel, OfferteCell>();
			RegisterCustomCell<EventoItemModel, EventiCell>();
			RegisterCustomCell<CittaItemModel, CittaCell>();
			RegisterCustomCell<MenuItemModel, LangMenuCell>();
			RegisterCustomCell<CheckedItemModel, FilterDoveCell>();
			RegisterCustomCell<ServiziItemModel, ServiziCellList>();
		}

		protected override string getDisplayTypeForModel (ListItemModel model)
		{
			return model.GetDisplayType ();
		}

		public override bool itemSelected(IEnumerable<ListItemModel> source, ListItemModel listItem, View cell, ViewGroup parent, int index, ref bool shouldReloadCell) {
			if (listItem is CheckedItemModel) {
				(listItem as CheckedItemModel).Select();
				// A group header also carries its state down to its member rows.
				if ((listItem as CheckedItemModel).citta_gruppo) {
					var isChecked = (listItem as CheckedItemModel).Checked;
					// Checked is read after Select(), so members get the state Select left on the
					// header. Example: source [G1 header, A, B, G2 header, C], tap G1. SkipWhile
					// reaches G1, Skip(1) drops it, TakeWhile keeps A and B and stops at G2, so
					// only A and B are set. The run also stops at the first item that is not a
					// CheckedItemModel, and nothing changes if listItem is not in source.
					source
						.SkipWhile(item => item != listItem)
						.Skip(1)
						.TakeWhile(item => item is CheckedItemModel && (item as CheckedItemModel).citta_gruppo == false)
						.Cast<CheckedItemModel>()
						.ToList()
						.ForEach(item => item.Checked = isChecked);
					// Only a group header sets false here; a plain checked item leaves
					// shouldReloadCell as passed in.
					shouldReloadCell = false;
				}
				return true;
			} else if (listItem is ActionListItemModel) {
				(listItem as ActionListItemModel).Select ();
				shouldReloadCell = true;
				return true;
			}
			return base.itemSelected (source, listItem, cell, parent, index, ref shouldReloadCell);
		}
	}
}
