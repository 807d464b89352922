namespace CYTERIA
{
	/// <summary>
	/// Colours by name or hex code, as Android colours.
	/// </summary>
	public static class Color
	{
		public static Android.Graphics.Color FromHex(string hex)
		{
			return Android.Graphics.Color.ParseColor(hex);
		}

		public static Android.Graphics.Color Clear { get { return Android.Graphics.Color.Transparent; } }

		public static Android.Graphics.Color Black { get { return Android.Graphics.Color.Black; } }

		public static Android.Graphics.Color DarkBlue { get { return FromHex("#00008b"); } }
	}
}
