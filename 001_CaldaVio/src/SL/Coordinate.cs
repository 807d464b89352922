/*
 * Map coordinate that exposes the base Lat/Lon as Latitude/Longitude. Both default to positive
 * infinity, which the shared Empty instance also holds.
 */
using System;
using CYTERIA.Maps;

namespace CaldaVio.SL
{
	public class Coordinate : MapCoord
	{
		static public readonly Coordinate Empty = new Coordinate{
			Latitude		=	Double.PositiveInfinity,
			Longitude		=	Double.PositiveInfinity
		};

		public Coordinate() : base (Double.PositiveInfinity, Double.PositiveInfinity)
		{}

		public double Latitude
		{
			get
			{
				return Lat;
			}
			set
			{
				Lat = value;
			}
		}
		public double Longitude
		{
			get
			{
				return Lon;
			}
			set
			{
				Lon = value;
			}
		}
	}
}
