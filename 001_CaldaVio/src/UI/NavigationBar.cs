/*
 * A FrameLayout with a dark blue background, created by loadNavBar as the navigation bar.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using CYTERIA;

namespace CaldaVio.UI
{
	public class NavigationBar : FrameLayout
	{
		public NavigationBar (Context ctx) : base(ctx)
		{
			SetBackgroundColor (Color.DarkBlue);
		}
	}


}
