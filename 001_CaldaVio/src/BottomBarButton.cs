/*
 * Builds one icon-and-title button for a horizontal bottom bar. Tapping the icon stores the bar's
 * scroll offset and navigates to the route that the supplied delegate returns at that moment.
 */
using System;

using Android.Views;
using Android.App;
using Android.Widget;
using Android.OS;
using Android.Content;
using CYTERIA;
using CYTERIA.NavigationSystem;
using Newtonsoft.Json;
using Android.Util;
using Android.Graphics;
using Android.Content.Res;

namespace CaldaVio
{
    public class BottomBarButton : FrameLayout 
	{
		
		public BottomBarButton(Context context, string title, Func<string> act, string img): base(context)
		{
			(context as Activity).LayoutInflater.Inflate(Resource.Layout.BottomBarButton, this);
            TextView txt = FindViewById<TextView>(Resource.Id.BottomBarButton_txtBottomBarButton);

			txt.Text = title;
            txt.SetTypeface(Measures.GetTFBold(this.Context), TypefaceStyle.Normal);
            txt.SetTextSize(ComplexUnitType.Px, this.Resources.GetDimension(Resource.Dimension.font_minimum_14));

			// The image name maps to a drawable id by dropping .png and lowercasing, so Home.png
			// becomes home.
			int res = this.Resources.GetIdentifier(img.Replace(".png", string.Empty).ToLower(), "drawable", context.PackageName);
			ImageButton imgb = FindViewById<ImageButton>(Resource.Id.bottomBarButtonImage);
			imgb.SetImageResource(res);

			imgb.Click += (object sender, EventArgs e) =>
			{
				var parent = ((ImageButton)sender).Parent;
				var parent2 = parent.Parent;
				var parent3 = parent2.Parent;
				var parent4 = parent3.Parent;

				// Assumes the button sits exactly four levels below the HorizontalScrollView; any
				// other nesting makes this cast throw.
				var hsv = (HorizontalScrollView)(object)parent4;
					
				Globals.iLastBarPosition = hsv.ScrollX;

				Container.Default.Resolve<INavigationService>().NavigateTo(act());

			};

		}

	}
}
