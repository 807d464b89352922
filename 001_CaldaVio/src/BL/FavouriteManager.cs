/*
 * Keeps the user's favourites in a SQLite table and notifies subscribers of each addition or
 * removal. Every query goes through exec, which opens a fresh writeable connection from
 * AppDatabase, runs the query and disposes the connection, so no connection is held between calls.
 * Add and remove write first and notify second, so a write that throws reaches the caller before
 * any observer hears of it.
 */
using System;
using CYTERIA;
using System.Collections.Generic;
using System.Linq;
using CYTERIA.Rx;
using SQLite;
using CaldaVio.DL;
using CaldaVio.ViewModels;

namespace CaldaVio.BL
{
	/// Manages the app user favourites
	[Plugin]
	public class FavouriteManager: IObservable<FavouriteAction>
	{		
		/// Main constructor
		public FavouriteManager(IFileSystemService fs, AppDatabase db, DataFactory df)
		{
            FS= fs;
            DB=db;
			DF=df;
        }

		protected IFileSystemService FS{ get; set; }
		protected DataFactory DF{ get; set; }
		protected AppDatabase DB{ get; set; }

		private SQLiteConnection openConnection(){
			var conn = DB.GetObjectsWriteableConnection ();
			return conn;
		}

		protected T exec<T>(Func<SQLiteConnection,T> func){
			// The connection is disposed even if func throws. Results must be built before
			// disposal, which is why the queries below call ToList.
			using (var conn = openConnection ()) { return func (conn); }
		}

		protected void exec(Action<SQLiteConnection> act){
			exec<bool> (conn => { act (conn); return true; });
		}

		/// Adds a favourite or replaces it
		public void AddFavourite(Favourite fav){
			// The timestamp is overwritten on every call, so replacing an existing favourite also
			// resets its added time.
			fav.DateAdded=DateTime.Now;
			exec(conn => conn.InsertOrReplace(fav));
			_observers.OnNext (new FavouriteAction(){
				NavigationKey=fav.NavigationKey,
				Added=true
			});
		}

		/// Removes a favourite from the db
		public void RemoveFavourite(string navKey){
			// Delete and Find treat navKey as the table's primary key value.
			exec (conn => conn.Delete<Favourite> (navKey));
			_observers.OnNext (new FavouriteAction(){
				NavigationKey=navKey,
				Removed=true
			});
		}

		/// Checks if a navKey is a favourite or not
		public bool IsFavourite(string navKey){
			return exec (conn => conn.Find<Favourite> (navKey) != null);
		}

		private ObserverCollector<FavouriteAction> _observers=new ObserverCollector<FavouriteAction>();

		public IDisposable Subscribe(IObserver<FavouriteAction> observer)
		{
			return _observers.Subscribe (observer);
		}

		/// All of the Favourites of a favType
		public IEnumerable<Favourite> All(string favType){
			return exec (c => (from f in c.Table<Favourite> () where f.FavType==favType select f).ToList ());
		}

		public IEnumerable<string> FavTypes(){
			// Only the FavType column is selected, so SQLite maps each row into a Favourite that
			// has just that property set.
			return exec (c => c.Query<Favourite> ("select distinct FavType from Favourite").Select(f=>f.FavType).ToList ());
		}

		/// Gets the ListItemModel collection for a favType
		public IEnumerable<ListItemModel> GetFavForType(string favType){
			// Only these two type strings have item builders. Any other type gives an empty list,
			// even if All finds rows for it.
			switch (favType) {
			case "offerte":
				return DF.GetOfferteFav ();
			case "eventi":
				return DF.GetEventiFav ();
			default:
				return Enumerable.Empty<ListItemModel> ();
			}
		}
	}
}
