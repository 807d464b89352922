using Android.App;
using Android.Content;
using Android.Widget;

namespace CaldaVio.UI
{
	/// <summary>
	/// The breadcrumb bar of the detail pages: the section and the page title.
	/// </summary>
	public class BarBriciole : LinearLayout
	{
		readonly TextView _title;

		public BarBriciole(Context ctx) : base(ctx)
		{
			(ctx as Activity).LayoutInflater.Inflate(Resource.Layout.BarBricioleLayout, this);
			_title = FindViewById<TextView>(Resource.Id.barBricioleTitle);
			_title.SetTypeface(Measures.GetTFRegular(ctx), Android.Graphics.TypefaceStyle.Normal);
			SetBackgroundColor(Measures.GetColorGrigioBriciole(ctx));
		}

		public void SetTitle(string title)
		{
			_title.Text = title;
		}
	}
}
