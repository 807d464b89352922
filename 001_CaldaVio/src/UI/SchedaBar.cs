using System;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace CaldaVio.UI
{
	/// <summary>
	/// The bar of the detail pages: back, and the favourite toggle.
	/// </summary>
	public class SchedaBar : LinearLayout
	{
		public ImageButton _favBtn;

		public event EventHandler BackTouch;
		public event EventHandler FavouritesTouch;

		public SchedaBar(Context ctx) : base(ctx)
		{
			(ctx as Activity).LayoutInflater.Inflate(Resource.Layout.SchedaBarLayout, this);
			var back = FindViewById<TextView>(Resource.Id.SchedaBarTitle);
			back.Text = "< " + CYTERIA.Catalog.L("INDIETRO").ToUpper();
			back.Click += (sender, e) => BackTouch?.Invoke(this, e);
			_favBtn = FindViewById<ImageButton>(Resource.Id.SchedaBarFavourite);
			_favBtn.SetImageResource(Resource.Drawable.btn_preferiti);
			_favBtn.Click += (sender, e) => FavouritesTouch?.Invoke(this, e);
		}

		/// <summary>
		/// Drops the handlers, as a stopped page no longer takes the bar's touches.
		/// </summary>
		public void ClearEvents()
		{
			BackTouch = null;
			FavouritesTouch = null;
		}
	}
}
