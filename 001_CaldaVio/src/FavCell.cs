/*
 * Inflates the FavCell layout into the cell itself when the cell is constructed, so the cell is
 * the root of that layout. Updating with an item leaves it unchanged, and the image helper returns
 * null without a request.
 */
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using CYTERIA;
using CaldaVio.ViewModels;
using System.Threading.Tasks;
using CYTERIA.Logging;
using System.Collections.Generic;
using Android.Graphics.Drawables;
using CYTERIA.Rx;
using Android.Graphics;
using CYTERIA.NavigationSystem;

namespace CaldaVio
{
	[Activity(Label = "FavCell")]			
	public class FavCell : AbstractCellFactory<ListItemModel>.CustomCell
	{
		public FavCell (Context context) : base (context)
		{
			Initialize ();
		}

		void Initialize ()
		{
			// The cell's Context must be an Activity; with any other context the cast yields null
			// and reading LayoutInflater throws.
			LayoutInflater linf=(Context as Activity).LayoutInflater;
			var content = linf.Inflate (Resource.Layout.FavCell,this);

		}
			

		public override async void UpdateWithItem (IEnumerable<ListItemModel> source ,ListItemModel item, ViewGroup tableView)
		{
		}


		async Task<Bitmap> GetImageBitmapFromUrl (string url)
		{
			Bitmap imageBitmap = null;

			return imageBitmap;
		}
	}
}
