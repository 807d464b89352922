using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.App
{
	public static class ActivityExtensions
	{
		/// <summary>
		/// Calculates the real size of a views pixel value in regards to the platform density
		/// </summary>
		/// <returns>The with density.</returns>
		/// <param name='context'>Returns density output pixel</param>
		/// <param name='pixelValue'>Pixel value in dip</param>
		public static int MeasureWithDensity(this Context context, int pixelValue){
			// Truncates rather than rounds: 15 dip at density 1.5 gives 22.5, returned as 22.
			var output = (int)((float)pixelValue * GetDensity(context));
			return output;
		}
		public static int Dip (this Context context, int pixelValue)
		{
			var height = MeasureWithDensity(context, pixelValue);
			return height;
		}
		/// <summary>
		/// Gets the platform density for the current device
		/// </summary>
		/// <returns>The density.</returns>
		/// <param name='context'>Context.</param>
		public static float GetDensity (this Context context)
		{
			float density = context.Resources.DisplayMetrics.Density;
			return density;
		}
	}
}
