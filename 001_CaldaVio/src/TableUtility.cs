/*
 * Sizes a ListView to the summed heights of all its rows plus dividers, so it needs no scrolling
 * of its own.
 */
using Android.Widget;
using Android.Views;

namespace CaldaVio
{
	public class TableUtility
	{
		public TableUtility ()
		{
		}

		public static void SetListViewHeightBasedOnChildren(ListView listView) {
			IListAdapter listAdapter = listView.Adapter;
			if (listAdapter == null) {
				// pre-condition
				return;
			}

			int totalHeight = 0;
			int desiredWidth = View.MeasureSpec.MakeMeasureSpec(listView.Width, MeasureSpecMode.AtMost);
			for (int i = 0; i < listAdapter.Count; i++) {
				View listItem = listAdapter.GetView(i, null, listView);
				// Each row is built without a convertView and measured no wider than the list.
				listItem.Measure(desiredWidth, listItem.MeasuredHeight);
				totalHeight += listItem.MeasuredHeight;
			}

			var p = listView.LayoutParameters;

			// Dividers sit between rows, so there are Count-1 of them, and none for an empty adapter.
			p.Height = totalHeight + (listView.DividerHeight * System.Math.Max (0, listAdapter.Count - 1));
			listView.LayoutParameters = p;
			listView.RequestLayout();
		}
	}
}
