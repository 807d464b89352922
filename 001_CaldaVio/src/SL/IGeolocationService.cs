/*
 * Observable stream of coordinates plus one-off coordinate and reverse-geocode lookups.
 */
using System;
using System.Threading.Tasks;

namespace CaldaVio.SL
{
	public interface IGeolocationService : IObservable<Coordinate>
	{
		Task<ReverseLocation> GetReverseGeocodeLocation ();

		Task<Coordinate> GetCoordinate();
	}
}
