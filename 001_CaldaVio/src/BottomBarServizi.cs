/*
 * Inflates the ServiziControl layout into this frame and hides its telephone and mail images when
 * it is built, leaving the public fields for other code to show them.
 */
using Android.Content;
using Android.Util;
using Android.Widget;


using CYTERIA;

namespace CaldaVio
{
	public class BottomBarServizi :	FrameLayout
	{
		public ImageView _tel;
		public ImageView _mail;

		public BottomBarServizi(Context ctx) : base(ctx)
		{
			((Android.App.Activity)ctx).LayoutInflater.Inflate (App.Android.Resource.Layout.ServiziControl,this);
			_tel = FindViewById<ImageView> (App.Android.Resource.Id.ImageTel);
			_tel.Visibility = Android.Views.ViewStates.Gone;
			_mail = FindViewById<ImageView> (App.Android.Resource.Id.ImageMail);
			_mail.Visibility = Android.Views.ViewStates.Gone;


		}

	}
}
