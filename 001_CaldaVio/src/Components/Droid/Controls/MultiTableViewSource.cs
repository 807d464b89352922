/*
 * Turns a flat item list into adapter rows, each a MultiTableViewCell holding ItemPerRow items.
 * Subclasses supply the counts, row height, context and per-item views. GetView reuses a row when
 * its slot count matches and refills it only when its position changed or the data was marked
 * changed. Every row created here goes into a dispose pool that is released with the adapter.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using System.Collections.Generic;
using System.Linq;
using Android.Util;
using Java.Util.Concurrent;
using Java.Lang;
using Components.Collections;

namespace Components.Droid.Controls
{
	public abstract class MultiTableViewSource<T>:BaseAdapter<T>
	{
		public abstract int ItemCount();
		public abstract int ItemPerRow();
		public abstract Android.App.Activity ItemContext();

		public abstract View GetItemAt(int index,View convertView);
		public abstract int GetRowHeight();

		private int _count = -1;

		DisposePool dpool = new DisposePool();

		long _lastUpdate = 0;

		public MultiTableViewSource ()
		{
			_lastUpdate = DateTime.Now.ToFileTimeUtc ();
		}

		protected IEnumerable<T> items{
			get;
			set;
		}

		public override void NotifyDataSetChanged ()
		{
			// A timestamp newer than a row's LastUpdate makes GetView refill that row even at the
			// same position.
			_lastUpdate = DateTime.Now.ToFileTimeUtc ();
			_count = -1;
			base.NotifyDataSetChanged ();
		}

		public override T this [int position] {
			get {
				return items.ElementAt (position);
			}
		}

		public override long GetItemId (int position)
		{
			return position;
		}

		protected int precalculatedCount{
			get {
				if (_count < 0) {
					_count = ItemCount ();
				}
				return _count;
			}
		}

		/// <summary>
		/// Rows round up: 7 items at 3 per row give 2 full rows plus 1, so 3.
		/// </summary>
		public override int Count {
			get {
				if ((ItemCount () % ItemPerRow ()) != 0) {
					return ItemCount () / ItemPerRow () + 1;
				}
				return ItemCount () / ItemPerRow ();
			}
		}
		public override View GetView (int position, View convertView, ViewGroup parent)
		{
			var mtv = convertView as MultiTableViewCell;
			if (mtv == null || mtv.ItemCount != ItemPerRow ()) {
				mtv = new MultiTableViewCell (ItemPerRow (), ItemContext ());
				mtv.RowHeight = GetRowHeight();
				mtv.TagInt = -1;
				dpool.Register (mtv);
			}
			if (mtv.TagInt != position || _lastUpdate > mtv.LastUpdate) {
				// If this is new View
				mtv.TagInt = position;
				mtv.LastUpdate = _lastUpdate;
				// Example: row 2 at 3 per row with 7 items starts at item 6, fills slot 0 and
				// clears slots 1 and 2.
				int startItem = position * ItemPerRow ();
				for (int i = 0; i < ItemPerRow(); i++) {
					if (startItem + i < precalculatedCount) {
						// The slot's current view goes to GetItemAt so it can be reused.
						View reuse = mtv.Items [i];
						mtv.SetItem (GetItemAt (startItem + i, reuse), i);
					} else {
						if (mtv.Items [i] != null) {
							mtv.RemoveView (mtv.Items [i]);
							ReleaseItemView (mtv.Items [i]);
							mtv.Items [i] = null;
						}
					}
				}
			}

			return mtv;
		}

		protected virtual void ReleaseItemView(View cell){

		}

		protected override void Dispose (bool disposing)
		{
			if (disposing) {
				dpool.Dispose();
				dpool = null;
			}
			base.Dispose (disposing);
		}
	}
}
