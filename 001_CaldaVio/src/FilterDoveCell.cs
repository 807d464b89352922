/*
 * Binds one checkable location row of a filter ListView. A row is either a group header (isCitta)
 * or an entry under it, and rows that belong together share a nomeP key. UpdateWithItem copies the
 * model's fields into the cell and sets the row's size, indent and checkbox image. Clicking an
 * entry toggles it and writes the state back to its model. Clicking a header toggles the visible
 * rows with that key and then sets Checked on every matching model in source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using System.Collections;
using CYTERIA;
using Android.Graphics.Drawables;
using Android.Graphics;
using CaldaVio.ViewModels;

namespace CaldaVio
{
	public class FilterDoveCell : AbstractCellFactory<ListItemModel>.CustomCell
	{
		/// <summary>
		/// Comes from the model's citta_gruppo; true marks a header row, whose clicks spread to all
		/// rows with the same nomeP.
		/// </summary>
		private bool isCitta { get; set; }

		private bool isChecked { get; set; }

		private string nomeP { get; set; }
        
		private string nome { get; set; }

		private ImageView img;
		private Button citta;
		private FrameLayout cellFrame;
		private IEnumerable<ListItemModel> source;
		private CheckedItemModel item;

		public FilterDoveCell (Context context) : base (context)
		{
			Initialize ();
		}

		/// <summary>
		/// Scales dp by screen density and truncates the result: at density 1.5, 25 dp gives 37.5,
		/// so 37 pixels.
		/// </summary>
		private int ConvertDpToPixels(float pixelValue)
		{
			var dp = (int)(pixelValue * Resources.DisplayMetrics.Density);
			return dp;
		}

		private void Initialize ()
		{
			(this.Context as Android.App.Activity).LayoutInflater.Inflate (Resource.Layout.FilterDoveCell, this);
			this.citta = this.FindViewById<Button> (Resource.Id.FilterDoveCell_Titolo);
			this.img = this.FindViewById<ImageView> (Resource.Id.FilterDoveCell_Immagine);
			this.cellFrame = this.FindViewById<FrameLayout> (Resource.Id.FilterDoveCell_Frame);
			this.cellFrame.Click += this.cellClick;
			this.citta.Click += this.cellClick;
		}

		/// <summary>
		/// Expects item to be a CheckedItemModel and tableView a ListView; either cast throws
		/// otherwise, and the catch rethrows.
		/// </summary>
		public override async void UpdateWithItem (IEnumerable<ListItemModel> source, ListItemModel item, Android.Views.ViewGroup tableView)
		{
			try {

				this.source = source;
				this.item = (CheckedItemModel)item;
				this.img.SetImageDrawable(null);

				CheckedItemModel model = (CheckedItemModel) item;
				nomeP = model.citta_provincia;
				nome = model.titolo;

				isCitta = model.citta_gruppo;
				isChecked = model.Checked;

                ListView lv = (ListView) tableView;
                lv.Divider = null;

				// param is the button's own layout params object, so both branches edit it in
				// place. Headers are 30 dp tall with no side margins; entries are 20 dp tall,
				// indented 30 dp left and 25 dp right.
				FrameLayout.LayoutParams param = (FrameLayout.LayoutParams) this.citta.LayoutParameters as FrameLayout.LayoutParams;
                if (isCitta)
				{
					this.citta.LayoutParameters.Height = this.ConvertDpToPixels(30);
                    param.RightMargin = 0;
                    param.LeftMargin = 0;
                    citta.SetBackgroundResource(Resource.Drawable.dropdown_activ_cell);

                }
				else
				{
				    param.RightMargin = this.ConvertDpToPixels(25);
                    param.LeftMargin = this.ConvertDpToPixels(30);
                    param.Height = this.ConvertDpToPixels(20);
                    citta.SetBackgroundResource(Resource.Drawable.FilterDovePressedState);
                }

				loadCheckCell();

				this.citta.Text = nome.ToUpper();
			} catch (System.Exception ex) {
				throw (ex);
			}
		}

		protected void cellClick (object sender, EventArgs e)
		{
			if (!this.isCitta) {

                checkCell();
                item.Checked = isChecked;
              
			} else {
                 
				// recupera la lista delle celle visibili
				ListView fl;
                // The ListView is found by climbing the layout: two parents up from the frame
                // tagged "cella", four from the button. This depends on the nesting in the
                // FilterDoveCell layout.
                if (((View) sender).Tag.Equals("cella")) {
					 fl = (ListView)((FrameLayout)sender).Parent.Parent;
				} else {
					fl = (ListView)((Button)sender).Parent.Parent.Parent.Parent;
				}
				
				// Last minus first visible position, so the inclusive loop visits every visible
				// child: positions 3 to 7 give size 4 and children 0 to 4.
				var size = fl.LastVisiblePosition - fl.FirstVisiblePosition; 
				
                for(int j=0;j<=size;j++) {
					// Every visible child must be a FilterDoveCell, or this cast throws.
					var x = (FilterDoveCell)fl.GetChildAt(j);
					if (x.nomeP.Equals(this.nomeP)) {
						if (x.isCitta) {
							x.checkCell();
						} else {
							this.forcedCheckCell(x);
						}

					}
				}

				// itera tutte le righe
				for (int i = 0; i < source.Count(); i++) {
					
					// Covers the whole source, not just visible rows, so every model with this
					// nomeP, the header's own included, gets this cell's isChecked as it stands
					// after the walk.
					var z = (CheckedItemModel) source.ElementAt(i);
					if (z.citta_provincia.Equals(nomeP)) {
						z.Checked = isChecked;
					}
				}
          }
		}
        
		/// <summary>
		/// Picks the image for the current isChecked, matching the image checkCell sets after a
		/// toggle: giallo images for headers, rosso for entries.
		/// </summary>
		private void loadCheckCell()
		{
			if (this.isCitta) {
				if (this.isChecked) {
					this.img.SetImageResource(Resource.Drawable.checkbox_giallo_small_unchecked);
				} else {
					this.img.SetImageResource(Resource.Drawable.checkbox_giallo_small);
				}
			} else {
                if (this.isChecked) {
					this.img.SetImageResource(Resource.Drawable.checkbox_rosso_small_unchecked);
				} else {
					this.img.SetImageResource(Resource.Drawable.checkbox_rosso_small);
				}
			}
		}

		private void checkCell()
		{
			if (this.isCitta) {
				if (isChecked) {
					this.isChecked = false;
					this.img.SetImageResource(Resource.Drawable.checkbox_giallo_small);
				} else {
					this.isChecked = true;
					this.img.SetImageResource(Resource.Drawable.checkbox_giallo_small_unchecked);
				}
			} else {
				if (isChecked) {
					this.isChecked = false;
					this.img.SetImageResource(Resource.Drawable.checkbox_rosso_small);
				} else {
					this.isChecked = true;
					this.img.SetImageResource(Resource.Drawable.checkbox_rosso_small_unchecked);
				}
			}
		}
		
		/// <summary>
		/// Sets the other cell's state and image from this cell's state; the model loop in
		/// cellClick sets the data the same way.
		/// </summary>
		private void forcedCheckCell(FilterDoveCell cell) 
		{
			cell.isChecked = isChecked;
			if (isChecked) {
				cell.img.SetImageResource(Resource.Drawable.checkbox_rosso_small_unchecked);
			} else {
				cell.img.SetImageResource(Resource.Drawable.checkbox_rosso_small);
			}
		}
	}
}
