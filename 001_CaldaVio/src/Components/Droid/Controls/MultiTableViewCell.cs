/*
 * A row view with a fixed number of child slots, each given an equal share of the row width and
 * the full row height. MultiTableViewSource fills the slots through SetItem and uses TagInt and
 * LastUpdate to decide whether a reused row must be refilled.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using System.Linq;
using System.Drawing;

namespace Components.Droid.Controls
{
	public class MultiTableViewCell:ViewGroup
	{
		View[] _items;
		public int RowHeight;

		public MultiTableViewCell (int itemNo, Android.Content.Context ctx):base(ctx){
			_items = new View[itemNo];
			// -1 marks a row not yet bound to any adapter position.
			this.TagInt = -1;
			LastUpdate = DateTime.Now.ToFileTimeUtc ();
		}
		public View[] Items{
			get{
				return _items;
			}
		}
		public long LastUpdate{
			get;set;
		}
		public int ItemCount{
			get{
				return _items.Length;
			}
		}
		/// <summary>
		/// Putting the same view back in its slot does nothing; a different view replaces the old
		/// child in the layout.
		/// </summary>
		public void SetItem(View item,int atPos){
			if (_items[atPos] != item) {
				if (_items [atPos] != null) {
					this.RemoveView (_items [atPos]);
				}
				_items[atPos] = item;
				this.AddView (item);
				this.Invalidate ();
			}
		}
		public int TagInt{
			get;set;
		}

		protected override void OnLayout (bool changed, int left, int top, int right, int bottom)
		{
			// Children are laid out on every pass, so one that asked for a new layout is placed
			// again even when the row keeps its size.
			for (int i = 0; i < _items.Count (); i++) {
				var v = _items [i];
				if (v != null) {
					var r = new Rectangle ();
					// Integer division: three slots in 320 px get 106 px each, at x 0, 106 and
					// 212, leaving 2 px unused.
					r.Width = (right - left) / _items.Count ();
					r.Height = bottom - top;
					r.X = r.Width * i;
					r.Y = 0;
					v.Layout (r.Left, r.Top, r.Right, r.Bottom);
				}
			}
		}

		protected override void OnMeasure (int widthMeasureSpec, int heightMeasureSpec)
		{
			var mode = MeasureSpec.GetMode (widthMeasureSpec);
			var width = MeasureSpec.GetSize (widthMeasureSpec);
			// RowHeight must be set before measuring, because the row always reports that height,
			// and it is 0 until set.
			SetMeasuredDimension (width, RowHeight);
			int mwidth = (int)(((float)width) / _items.Count ());

			var cellMeasureSpec = MeasureSpec.MakeMeasureSpec (mwidth, mode);
			var cellHeightMeasureSpec = MeasureSpec.MakeMeasureSpec (RowHeight, mode);
			for (int i = 0; i < _items.Count (); i++) {
				var v = _items [i];
				if (v != null) {
					v.Measure (cellMeasureSpec, cellHeightMeasureSpec);
				}
			}
		}
	}
}
