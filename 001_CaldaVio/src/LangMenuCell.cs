/*
 * Binds one language menu row: the layout is inflated once, and each update alternates the colours
 * by item ID and loads the row's icon by name.
 */
using Android.Content;
using Android.Widget;
using CYTERIA;
using CaldaVio.ViewModels;
using System.Collections.Generic;
namespace CaldaVio
{
	public class LangMenuCell : AbstractCellFactory<ListItemModel>.CustomCell
	{
		private ImageView img;
		private TextView lang;
		private LinearLayout sfondo;

		public LangMenuCell (Context context) : base (context)
		{
			Initialize ();
		}

		private void Initialize ()
		{
			(base.Context as Android.App.Activity).LayoutInflater.Inflate (Resource.Layout.LangMenuCell, this);
			sfondo = base.FindViewById<LinearLayout> (Resource.Id.langCellLayout);
			img = base.FindViewById<ImageView> (Resource.Id.langCellImg);
			lang = base.FindViewById<TextView> (Resource.Id.langCellText);
			// This colour is replaced on every UpdateWithItem.
			lang.SetTextColor (Measures.GetColorAzzurro (Context));
			lang.SetTypeface (Measures.GetTFBold (Context), Android.Graphics.TypefaceStyle.Normal);
			lang.SetTextSize (Android.Util.ComplexUnitType.Px, Resources.GetDimension (Resource.Dimension.txtMenuSize));
		}

		public async override void UpdateWithItem (IEnumerable<ListItemModel> source, ListItemModel item, Android.Views.ViewGroup tableView)
		{
			try {
				MenuItemModel model = (MenuItemModel)item;
				// Even IDs get a #87cfef background with white text and odd ones the reverse, so
				// ID 4 gives the coloured row and ID 5 the white one.
				if ((model.ID % 2) == 0) {
					sfondo.SetBackgroundColor (Color.FromHex ("#87cfef"));
					lang.SetTextColor (Android.Graphics.Color.White);
				} else {
					sfondo.SetBackgroundColor (Android.Graphics.Color.White);
					lang.SetTextColor (Color.FromHex ("#87cfef"));
				}
				lang.Text = model.Titolo;
				// Looks the icon up by its lowercased name among the app's drawables;
				// GetIdentifier returns 0 when no such name exists.
				int resID = this.Resources.GetIdentifier (model.Image.ToLower (), "drawable", Context.PackageName);
				img.SetImageResource (resID);
			} catch (System.Exception) {
				throw;
			}
		}
	}
}
