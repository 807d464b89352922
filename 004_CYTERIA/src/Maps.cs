using System;

namespace CYTERIA.Maps
{
	/// <summary>
	/// A point by latitude and longitude in degrees; two points with the same values are equal.
	/// </summary>
	public class MapCoord
	{
		public MapCoord(double lat, double lon)
		{
			Lat = lat;
			Lon = lon;
		}

		public double Lat { get; set; }

		public double Lon { get; set; }

		public override bool Equals(object obj)
		{
			var other = obj as MapCoord;
			return other != null && other.Lat.Equals(Lat) && other.Lon.Equals(Lon);
		}

		public override int GetHashCode()
		{
			return Lat.GetHashCode() ^ Lon.GetHashCode();
		}
	}

	public static class MapUtils
	{
		const double EarthRadiusKm = 6371.0;

		/// <summary>
		/// The great-circle distance between two points, by the haversine formula.
		/// </summary>
		public static double DistanceBetweenCoordsInKm(MapCoord a, MapCoord b)
		{
			Func<double, double> rad = d => d * Math.PI / 180.0;
			var dLat = rad(b.Lat - a.Lat);
			var dLon = rad(b.Lon - a.Lon);
			var h = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(rad(a.Lat)) * Math.Cos(rad(b.Lat)) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
			return 2 * EarthRadiusKm * Math.Asin(Math.Min(1, Math.Sqrt(h)));
		}
	}
}
