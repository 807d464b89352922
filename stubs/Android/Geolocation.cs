// Stand-in for Xamarin.Geolocation (its Geolocator) and Android.Locations' Geocoder: positions come from
// the device's gps command; the phone has no geocoding service, so no address is found.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Geolocation
{
	public class Position
	{
		public double Latitude { get; set; }
		public double Longitude { get; set; }
	}

	public class PositionEventArgs : EventArgs
	{
		public PositionEventArgs (Position position) { Position = position; }
		public Position Position { get; }
	}

	public enum GeolocationError { PositionUnavailable, Unauthorized }

	public class PositionErrorEventArgs : EventArgs
	{
		public PositionErrorEventArgs (GeolocationError error) { Error = error; }
		public GeolocationError Error { get; }
	}

	public class Geolocator
	{
		static readonly List<Geolocator> s_listening = new List<Geolocator> ();

		public Geolocator (Android.Content.Context context) { }

		public double DesiredAccuracy { get; set; }
		public bool IsListening { get; private set; }
		public event EventHandler<PositionEventArgs> PositionChanged;
		public event EventHandler<PositionErrorEventArgs> PositionError;

		/// <summary>
		/// The arguments are ignored. Positions arrive only through Fix, and PositionError is never
		/// raised in this stub.
		/// </summary>
		public void StartListening (int minTime, double minDistance, bool includeHeading = false)
		{
			IsListening = true;
			lock (s_listening)
				s_listening.Add (this);
		}

		public void StopListening ()
		{
			IsListening = false;
			lock (s_listening)
				s_listening.Remove (this);
		}

		/// <summary>A fix from the phone's GPS, handed to every listening geolocator.</summary>
		public static void Fix (double latitude, double longitude)
		{
			List<Geolocator> listening;
			lock (s_listening)
				listening = s_listening.ToList ();
			foreach (var g in listening)
				g.PositionChanged?.Invoke (g, new PositionEventArgs (new Position { Latitude = latitude, Longitude = longitude }));
		}
	}
}

namespace Android.Locations
{
	public class Address : Java.Lang.Object
	{
		public string Locality { get; set; }
		public string SubLocality { get; set; }
		public string AdminArea { get; set; }
		public string SubAdminArea { get; set; }
		public string CountryName { get; set; }
		public string CountryCode { get; set; }
		public string PostalCode { get; set; }
		public string Thoroughfare { get; set; }
		public string SubThoroughfare { get; set; }
	}

	public class Geocoder : Java.Lang.Object
	{
		public Geocoder (Content.Context context) { }
		public static bool IsPresent => false;
		public Task<IList<Address>> GetFromLocationAsync (double latitude, double longitude, int maxResults) => Task.FromResult<IList<Address>> (new List<Address> ());
	}
}
