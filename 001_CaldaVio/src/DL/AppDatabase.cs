/*
 * Manages a synced object store kept in a cache folder, alongside a backup copy of its database
 * file, which is what both connection getters open. The constructor refreshes the backup from the
 * live file, registers record types and starts opening the store in the background. Update waits
 * for that open, copies the backup over the live file and pulls the bucket. When the pull
 * succeeds, it copies the live file back over the backup under the shared lock.
 */
using System;
using CYTERIA;
using SQLite;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.IO;
using SyreTor.Protocol.Protocol02;
using SyreTor;
using CYTERIA.Rx;
using Android.Content;
using CaldaVio.Models;
using System.ComponentModel;

namespace CaldaVio.DL
{
	[Plugin]
	public class AppDatabase:ISyncableDatabase
	{
		public AppDatabase (IFileSystemService svc, IDeviceNetworkStatus dev, IAppSettings settings)
		{
			devStatus=dev;
			this._objectsPath=Path.Combine (svc.GetCachePath (), "objects", "objects.store");
			this._objectsPathBack=Path.Combine (svc.GetCachePath (), "objects", "objects.store.back");
			var _objectsPathBackMD5=Path.Combine (svc.GetCachePath (), "objects", "objects.store.back.md5");
			var _objectMD5=Path.Combine(svc.GetCachePath (), "objects", "objects.store.md5");
			// The backup is rebuilt when it or its MD5 file is missing, or when the text of the
			// two MD5 files differs.
			if (!File.Exists (_objectsPathBack) || !File.Exists (_objectsPathBackMD5) ||
			    File.ReadAllText(_objectsPathBackMD5)!=File.ReadAllText(_objectMD5)){
				if (File.Exists (_objectsPathBack))
					File.Delete (_objectsPathBack);
				if (File.Exists (_objectsPathBackMD5))
					File.Delete (_objectsPathBackMD5);
				if (File.Exists (_objectsPath))
					File.Copy (_objectsPath, _objectsPathBack);
				if (File.Exists (_objectMD5))
					File.Copy (_objectMD5, _objectsPathBackMD5);
			}
			// The sync server's address comes from the settings, the built-in one by default.
			var url = settings.ReadSetting ("SyretorUrl");
			db = new SyretorObjectsStore<Protocol02> (Path.Combine (svc.GetCachePath (), "objects"), new Newtonsoft.Json.Linq.JObject { { "protocolUrl", string.IsNullOrEmpty (url) ? "https://objects.example/BFSGW/buckets.ashx" : url } });

			// Each type is tied to a key pattern and to the bucket name that Update uses. For
			// example, V_OFFERTE:12 matches, but ids in the last four patterns may also contain
			// letters.
			db.RegisterObjectType<Offerte_Canali> (@"^V_OFFERTE_CANALI:\d+$", "adriacost");
			db.RegisterObjectType<Offerte> (@"^V_OFFERTE:\d+$", "adriacost");
			db.RegisterObjectType<Citta> (@"^V_CITTA:\d+$", "adriacost");
			db.RegisterObjectType<EventiAdria>(@"^V_EVENTI:\d+$", "adriacost");
			db.RegisterObjectType<EventiLocation>(@"^V_EVENTI_LOCATION:[\w_]+$","adriacost");
			db.RegisterObjectType<OfferteLocation>(@"^V_OFFERTE_LOCATION:[\w_]+$","adriacost");
			db.RegisterObjectType<Servizi>(@"^V_SERVIZI:[\w_]+$","adriacost");
			db.RegisterObjectType<Banner>(@"^V_BANNER:[\w_]+$","adriacost");
			// The favourites table is created in the backup file. Update's two copies carry it
			// over to the live file and back.
			using (var conn=GetObjectsWriteableConnection()){
				conn.CreateTable<CaldaVio.BL.Favourite> ();
			}
			// The open is not awaited. Its success or exception is stored in _completedOpen for
			// later awaits.
			openAsync();
		}
		protected IDeviceNetworkStatus devStatus{ get; set; }

		readonly string _objectsPath;
		readonly string _objectsPathBack;
		protected SyretorObjectsStore<Protocol02> db { get; set; }

		protected void openAsync(){
			Task.Run (() => {
				try {
					db.Open ();
					_completedOpen.SetResult (true);
				} catch (Exception e) {
					_completedOpen.SetException (e);
				}
			});
		}
		/// <summary>
		/// Set after the first successful wait. If the open failed, ready stays false, and each
		/// later call awaits the faulted task and rethrows its exception.
		/// </summary>
		bool ready = false;
		bool inUpdateSection=false;

		TaskCompletionSource<bool> _completedOpen=new TaskCompletionSource<bool>();

		async Task waitTillOpened(){
			await _completedOpen.Task;
		}
		
		public bool InUpdateSection {
			get{return inUpdateSection;}
		}
		public async Task<bool> UpdatesAvailable(){
			// Returns false during an update or when the device is offline, so false does not mean
			// the bucket is current.
			if (inUpdateSection)return false;
			if (!ready)await waitTillOpened();
			ready = true;
			if (devStatus.GetNetworkStatus () != Reachability.NotReachable) {
				return await db.CheckBucketUpdateAvailableAsync ("adriacost");
			} else {
				return false;
			}
		}

		readonly object syncroot=new object ();
		public object Syncroot{
			get{
				return syncroot;
			}
		}
		public async Task<bool> Update ()

		{
			if (inUpdateSection)return false;
			// The flag is cleared however the update ends. It is a plain field with no lock, so two
			// callers can both pass the check before either sets it.
			this.inUpdateSection=true;
			try {
				if (!ready)await waitTillOpened();
				ready = true;
				if (devStatus.GetNetworkStatus () != Reachability.NotReachable) {				  

					lock(syncroot){
						// Restores the live store from the backup before updating, so the update
						// starts from the backup's contents; the store's read connection is reopened
						// on the new file, so the poll reads the revision that file holds.
						if (File.Exists (_objectsPathBack)) {
							db.Close ();
							if (File.Exists (_objectsPath))
								File.Delete (_objectsPath);
							File.Copy (_objectsPathBack, _objectsPath);
							db.Open ();
						}
					}
					// The pull runs outside the lock because C# does not allow await inside a lock
					// statement.
					var updated=await db.UpdateBucket("adriacost");
					if (updated){
						updated = false;
						// Retries every 500 ms, swallowing any copy that throws. This path
						// therefore never returns false.
						while (updated == false) {
							try {
								lock (syncroot) {
									if (File.Exists (_objectsPathBack))
										File.Delete (_objectsPathBack);
									File.Copy (_objectsPath, _objectsPathBack);
								}
								updated = true;
							} catch {
							}
							if (!updated)await System.Threading.Tasks.Task.Delay (500);
						}

						return updated;
					}else{
						return false;
					}
				} else {
					return false;
				}
			} finally {
				inUpdateSection=false;
			}
		}
		

		public SQLiteConnection GetObjectsConnection(){
			lock (syncroot) {
				// The caller owns the returned connection and must dispose it. The lock only keeps
				// its creation from overlapping a file copy.
				var conn = new SQLiteConnection (_objectsPathBack, SQLite.SQLiteOpenFlags.ReadOnly, false);
				return conn;
			}
		}

		public SQLiteConnection GetObjectsWriteableConnection(){
			lock (syncroot) {
				var conn = new SQLiteConnection (_objectsPathBack, SQLite.SQLiteOpenFlags.ReadWrite | SQLite.SQLiteOpenFlags.Create, false);
				return conn;
			}
		}

		public void Close(){
			db.Close ();
		}
	}
}
