/*
 * Tracks the device position through a Geolocator and sends each new coordinate to IObserver
 * subscribers, keeping the latest one in _currCoord. The first Subscribe starts listening and
 * disposing the last token stops it, so the sensor runs only while someone observes. GetCoordinate
 * builds a one-shot subscription on top of this, and GetReverseGeocodeLocation turns the cached
 * coordinate into an address. Every change to the observer table happens under a lock on that
 * dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Locations;
using Android.OS;
using CYTERIA;
using CYTERIA.NavigationSystem;
using CaldaVio.SL;
using Xamarin.Geolocation;

namespace CaldaVio.SL
{
	[CYTERIA.Plugin]
	public class GeoLocationService : IGeolocationService, IObservable<Coordinate>
	{
		#region Fields

		/// <summary>
		/// Handle returned by Subscribe; Dispose removes its observer once, because the service
		/// reference is cleared afterwards and a second call does nothing.
		/// </summary>
		class subscriptionToken : IDisposable
		{
			private GeoLocationService _geoloc;

			public subscriptionToken(GeoLocationService geoloc)
			{
				_geoloc = geoloc;
			}

			#region IDisposable implementation

			public void Dispose()
			{
				if (_geoloc != null)
				{
					_geoloc.unsubscribe(this);
					_geoloc = null;
				}
			}

			#endregion
		}

		/// <summary>
		/// These are read when the Geolocator is built (accuracy) and when listening starts (time
		/// and distance), so changing them affects only later starts.
		/// </summary>
		public static double DesideredAccuracy = 50;//50 meters
		public static int MinTime = 5 * 1000;//5 seconds
		public static double MinDistance = 10;//10 meter

		const int DISCARD_INTERVAL_FOR_QRCODE_TAKEN_POSITION_IN_SECONDS = 60;

		Geolocator _geolocator;
		Coordinate _currCoord = Coordinate.Empty;
		public bool Heading = false;
		Dictionary<subscriptionToken, IObserver<Coordinate>> _observers;
		#endregion

		#region Life Cycle
		public GeoLocationService()
		{
			_geolocator = new Geolocator(Android.App.Application.Context);
			_geolocator.DesiredAccuracy = DesideredAccuracy;
			_geolocator.PositionChanged += OnPositionChanged;
			_geolocator.PositionError += OnPositionError;
			_observers = new Dictionary<subscriptionToken, IObserver<Coordinate>>();
		}
		#endregion

		#region Public

		/// <summary>
		/// Gets the reverse geocode location.
		/// </summary>
		/// <returns>The reverse geocode location.</returns>
		public async Task<ReverseLocation> GetReverseGeocodeLocation()
		{
			ReverseLocation rL = null;
			// Returns null without geocoding when no fix has arrived yet, or when the geocoder
			// finds no address; address parts that are absent become empty strings.
			if (!_currCoord.Equals(Coordinate.Empty))
			{
				var geocoder = new Geocoder((Context)Container.Default.Resolve<ICurrentTopActivityService>().Activity);
				var l = await geocoder.GetFromLocationAsync(_currCoord.Latitude, _currCoord.Longitude, 1);
				if (l != null && l.Count > 0)
				{
					var a = l.First();
					rL = new ReverseLocation
					{
						City = a.Locality ?? string.Empty,
						Sub = a.SubLocality ?? string.Empty,
						Region = a.AdminArea ?? string.Empty,
						Country = a.CountryName ?? string.Empty,
						CountryCode = a.CountryCode ?? string.Empty,
						PostalCode = a.PostalCode ?? string.Empty,
						Province = a.SubAdminArea ?? string.Empty,
						Street = a.Thoroughfare ?? string.Empty,
						Number = a.SubThoroughfare ?? string.Empty
					};
				}
			}
			return rL;
		}
		#endregion

		#region Geolocator
		void OnPositionError(object sender, PositionErrorEventArgs e)
		{
			var err = new Exception(e.Error.ToString());
			// Errors go to every observer but neither remove them nor stop listening; ToList takes
			// a snapshot so an observer that unsubscribes inside OnError does not break the
			// enumeration.
			lock (_observers)
			{
				_observers.Values.ToList().ForEach(o => o.OnError(err));
			}
		}

		void OnPositionChanged(object sender, PositionEventArgs e)
		{
			var coord = new Coordinate { Latitude = e.Position.Latitude, Longitude = e.Position.Longitude };
			notifyNewCoordinate(coord);
		}
		#endregion
		#region Observable
		void unsubscribe(subscriptionToken s)
		{
			lock (_observers)
			{
				_observers.Remove(s);
				if (_observers.Count == 0 && _geolocator.IsListening)
				{
					_geolocator.StopListening();
				}
			}
		}

		public IDisposable Subscribe(IObserver<Coordinate> observer)
		{
			subscriptionToken token = new subscriptionToken(this);
			lock (_observers)
			{
				if (!_geolocator.IsListening)
				{
					_geolocator.StartListening(GeoLocationService.MinTime, GeoLocationService.MinDistance, Heading);
				}
				_observers[token] = observer;
				// A subscriber that arrives after a fix gets the cached coordinate at once, still
				// under the lock, before any new position event.
				notify(observer);
			}
			return token;
		}

		void notify(IObserver<Coordinate> observer)
		{
			if (!_currCoord.Equals(Coordinate.Empty))
			{
				observer.OnNext(_currCoord);
			}
		}
		#endregion

		public void notifyNewCoordinate(Coordinate coord)
		{
			// A position equal to the cached one is dropped, so observers see only changes.
			if (_currCoord.Equals(coord))
				return;            
            lock (_observers)
            {
			    _currCoord = coord;
				_observers.Values.ToList().ForEach(o => o.OnNext(coord));
            }
		}

		public async Task<Coordinate> GetCoordinate()
		{
			var tcs = new TaskCompletionSource<Coordinate>();
			Func<bool> taskCompleted = () =>
			   {
				   return tcs.Task.IsCanceled || tcs.Task.IsCompleted || tcs.Task.IsFaulted;
			   };
			Action<Coordinate> raiseTaskCompletion = res =>
			{
				// Guards SetResult, which throws on a second call; coordinates or errors that
				// arrive after the first result, before the subscription is disposed, are ignored.
				if (!taskCompleted())
					tcs.SetResult(res);
			};
			Action<Coordinate> coordReceived = coord =>
			{
				raiseTaskCompletion(coord);
			};
			Action<Exception> exHappened = ex =>
			{
				raiseTaskCompletion(Coordinate.Empty);
			};
			// The subscription ends once the call has its answer.
			using (var disp_token = Subscribe(Observer.Create(coordReceived, exHappened)))
			{
				// Waits up to 10 seconds, and both a timeout and an error give Coordinate.Empty;
				// disposing the subscription stops listening if it was the only one.
				if (await Task.Run(() => tcs.Task.Wait(10000)))
					return tcs.Task.Result;
				return Coordinate.Empty;
			}
		}
	}
}
