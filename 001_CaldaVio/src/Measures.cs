/*
 * Gives the app's fonts and colours as new Android objects on each call. The typefaces come from
 * the system's sans-serif families and the colours are parsed from fixed hex strings. None of the
 * methods reads its Context argument, so any context, even null, gives the same result.
 */
using Android.Content;
using Android.Graphics;

namespace CaldaVio
{
	/// <summary>
	/// The app's typefaces and colours.
	/// </summary>
	public static class Measures
	{
		public static Typeface GetTFBold(Context ctx)
		{
			return Typeface.Create("sans-serif", TypefaceStyle.Bold);
		}

		public static Typeface GetTFRegular(Context ctx)
		{
			return Typeface.Create("sans-serif", TypefaceStyle.Normal);
		}

		public static Typeface GetTFSemiBold(Context ctx)
		{
			return Typeface.Create("sans-serif-medium", TypefaceStyle.Normal);
		}

		public static Color GetColorAzzurro(Context ctx)
		{
			return Color.ParseColor("#0094d4");
		}

		public static Color GetColorGrigio(Context ctx)
		{
			return Color.ParseColor("#6d6e71");
		}

		public static Color GetColorGrigioBriciole(Context ctx)
		{
			return Color.ParseColor("#e6e7e8");
		}

		public static Color GetColorRosso(Context ctx)
		{
			return Color.ParseColor("#d71f26");
		}

		public static Color GetColorViola(Context ctx)
		{
			return Color.ParseColor("#7b2d83");
		}
	}
}
