/*
 * Builds one row of the services list. The constructor inflates the cell layout and styles its
 * title and subtitle views. UpdateWithItem fills them from a ServiziItemModel each time a row is
 * bound, showing the subtitle only when servizi_sottotitolo_1 has text.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;

using System.Collections.Generic;
using CaldaVio.ViewModels;
using CYTERIA;
using Android.Graphics;
using Android.Views;

namespace CaldaVio.UI
{
	public class ServiziCellList : CYTERIA.AbstractCellFactory<CaldaVio.ViewModels.ListItemModel>.CustomCell
	{
		#region "Initializers"
		public ServiziCellList (Context context ) : base (context)
		{
			Initialize ();
		}
		private void Initialize ()
		{

			((Android.App.Activity)this.Context).LayoutInflater.Inflate (App.Android.Resource.Layout.ServiziListCustomCellLayout, this);

			var tvTitolo = this.FindViewById<TextView> (App.Android.Resource.Id.ServiziCellTextTitle);
			tvTitolo.SetTypeface (Measures.GetTFRegular (Context), TypefaceStyle.Normal);
			// GetDimension returns pixels, so the size is set with the Px unit and is not scaled
			// again.
			tvTitolo.SetTextSize (ComplexUnitType.Px, Resources.GetDimension(App.Android.Resource.Dimension.ListCellTextSize));

			var tvSottotitolo = this.FindViewById<TextView> (App.Android.Resource.Id.ServiziCellTextSottotitolo);
			tvSottotitolo.SetTypeface (Measures.GetTFRegular (Context), TypefaceStyle.Normal);
			tvSottotitolo.SetTextSize (ComplexUnitType.Px, Resources.GetDimension(App.Android.Resource.Dimension.ListCellAccessorySize));
			tvSottotitolo.Visibility = ViewStates.Gone;

		}
		#endregion

		#region "UI update"
		public override void UpdateWithItem(IEnumerable<ListItemModel> source, CaldaVio.ViewModels.ListItemModel item, ViewGroup tableView) {
			var tvTitolo = this.FindViewById<TextView> (App.Android.Resource.Id.ServiziCellTextTitle);
			// The cast requires every item bound here to be a ServiziItemModel; any other
			// ListItemModel throws InvalidCastException.
			tvTitolo.Text = ((ServiziItemModel)item).Titolo;

			var tvSottotitolo = this.FindViewById<TextView> (App.Android.Resource.Id.ServiziCellTextSottotitolo);
			if (!string.IsNullOrEmpty (((ServiziItemModel)item).servizi_sottotitolo_1)) {
				tvSottotitolo.Visibility = ViewStates.Visible;
				tvSottotitolo.Text = ((ServiziItemModel)item).servizi_sottotitolo_1;
			} else {
				tvSottotitolo.Visibility = ViewStates.Gone;
			}

		}
		#endregion


	}
}
