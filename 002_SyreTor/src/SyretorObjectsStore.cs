/*
 * Keeps objects in a local SQLite file named objects.store and fills them from keyed JSON
 * documents that arrive in protocol buckets. The constructor builds the TProtocol instance by
 * reflection, passing the store to it, then configures it and creates the config and key-store
 * tables. Object types must be registered before Open: each registration creates a table and
 * records a regex that sends matching document keys into that type. Reads go through one shared
 * read-only connection made by Open, while each write uses a fresh connection inside its own
 * transaction. updateBegins zeroes per-type counters, setDocument and deleteDocument increment
 * them, and updateEnds logs them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using StoreType = System.String;
using System.Text.RegularExpressions;
using System.Reflection;
using SQLite;
using Newtonsoft.Json.Linq;
using Tweet = System.Int64;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SyreTor.Protocol.Protocol02;
using BucketOptionList = System.Collections.Generic.Dictionary<string, string>;
using SyreTor.Protocol;
using System.Diagnostics;
using DatabaseEntry = System.Collections.Generic.KeyValuePair<string, Newtonsoft.Json.Linq.JToken>;
using WriteBatch = System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, Newtonsoft.Json.Linq.JToken>>;
using System.IO;

namespace SyreTor
{

	public class SyretorObjectsStore <TProtocol> where TProtocol : SyreTor.Protocol.Protocol02.Protocol02, IProtocolHandler {

		#region construction and init
		public readonly object SynchronizationObject = new object ();

		/// <summary>
		/// A null value means the store is closed; Opened and assertOpened rely on this, and every
		/// read goes through this connection.
		/// </summary>
		private SQLiteConnection _roConnection;
		private string _databaseLocation;
		private Dictionary<string, BucketDefinition> _buckets = new Dictionary <string, BucketDefinition>();
		/// <summary>
		/// Holds each bucket's object definitions; setDocument tests every one of them, so a key
		/// matching several regexes is stored once in each matching type.
		/// </summary>
		private SortedDictionary <string,  List <ObjectDefinition>> _bucketDefinitions = new SortedDictionary<string, List<ObjectDefinition>> ();
		private Dictionary <Type, ObjectDefinition> _objectDefinitions = new Dictionary<Type, ObjectDefinition> ();
		/// <summary>
		/// Keyed by the short type name, the same string saved in KeyStore.Type, so deleteDocument
		/// can find the delete statement from a key-store row.
		/// </summary>
		private SortedDictionary <StoreType, ObjectDefinition> _objectByNameDefinitions = new SortedDictionary<StoreType, ObjectDefinition> ();
		public SyretorObjectsStore (string databaseLocation, JObject protocolConfiguration) 
		{
			this._databaseLocation = Path.Combine (databaseLocation, "objects.store");
			FileInfo fi = new FileInfo (this._databaseLocation);
			if (!fi.Directory.Exists) {
				fi.Directory.Create ();
			}
			// TProtocol needs a public constructor taking this store type; otherwise
			// GetConstructor returns null and Invoke throws.
			Protocol = (typeof(TProtocol).GetConstructor (new [] { typeof(SyretorObjectsStore<TProtocol>) }).Invoke (new object[] { this }) as TProtocol);
			Protocol.Configure (protocolConfiguration);
			// The configuration must contain "protocolUrl"; when it is missing the indexer yields
			// null and ToString throws.
			Protocol.SetConnection (new Connection (Protocol,  new Uri (protocolConfiguration ["protocolUrl"].ToString() ) ) );
			this.Exec (delegate(SQLiteConnection c) {
				c.CreateTable<SyretorConfigEntry> ();
				c.CreateTable<KeyStore> ();
			});
		}

		public float GetCommitProgress() {
			var proto = this.Protocol;
			return proto.ProtocolOperationProgress;
		}

		public TProtocol Protocol {
			get; protected set;
		}
		/// <summary>
		/// Needs an opened store because it reads through the read-only connection; a missing row
		/// and a null value both return "".
		/// </summary>
		public string GetConfigKey (string key)
		{
			var cfgKey = this._roConnection.Find<SyretorConfigEntry>(key);
			if (cfgKey != null) {
				return (cfgKey.Value ?? "");
			} else {
				return "";
			}
		}

		public void SetConfigKey(SQLiteConnection c, string key, string value) {
			c.InsertOrReplace (new SyretorConfigEntry {
				Key = key, Value = value
			});
		}

		/// <summary>
		/// Each call opens and closes its own connection, and the action runs in a transaction, so
		/// an exception rolls back its writes.
		/// </summary>
		internal void Exec(Action<SQLiteConnection> actionWithConnection) {
			using (var conn = this.GetWriteConnection ()) {
				conn.RunInTransaction (() => actionWithConnection(conn));
				conn.Close ();
			}
		}

		internal SQLiteConnection GetWriteConnection()
		{
			return new SQLiteConnection (this._databaseLocation, false);
		}

		/// <summary>
		/// Throws once the store is open, so every type has to be registered between construction
		/// and Open.
		/// </summary>
		public void RegisterObjectType<TObject> (string keyRegEx, string bucket) where TObject : new()
		{
			if (this.Opened) {
				throw new Exception("cannot register object on an opened store");
			}
			this.Exec (delegate(SQLiteConnection c) {
				var objectType = typeof(TObject);
				// Only the first registration for a bucket registers it with the protocol and
				// creates its definition list; later types are appended to that list.
				if (!this._buckets.ContainsKey(bucket)) {
					this._buckets [bucket] = Protocol.RegisterBucket (bucket, 0, BucketDefinition.UpdateMode.Manual);
					_bucketDefinitions[bucket] = new List<ObjectDefinition> ();
				}
				if (this._objectDefinitions.ContainsKey(objectType)) {
					throw new Exception(String.Format("cannot register object type twice ({0})", objectType));
				}
				c.CreateTable<TObject>();
				// The mapping supplies the primary key; a TObject without a primary key leaves PK
				// null, and building the definition then fails.
				var table = c.TableMappings.Where(t => t.MappedType == typeof(TObject)).FirstOrDefault ();
				var objDef = new ObjectDefinition {
					BucketDef    = this._buckets [bucket],
					PrimaryKey   = table.PK.Name,
					PrimaryKeyPropInfo = objectType.GetProperty(table.PK.PropertyName),
					TableName    = table.TableName,
					Type         = objectType,
					RegEx        = new Regex(keyRegEx),
					DeleteByPK   = String.Format("delete from \"{0}\" where \"{1}\" = ?", table.TableName, table.PK.Name)
				};

				this._bucketDefinitions [bucket].Add (objDef);
				this._objectDefinitions [objectType] = objDef;
				this._objectByNameDefinitions [objectType.Name] = objDef;
			});
		}

		/// <summary>
		/// An unregistered bucket is logged and reported as false rather than throwing.
		/// </summary>
		public async Task<bool> CheckBucketUpdateAvailableAsync(string bucket) {
			if (this._buckets.ContainsKey (bucket)) {
				var proto = this.Protocol;
				return await proto.CheckUpdateAsync (this._buckets [bucket]);
			} else {
				Logger.Debug (this, String.Format("bucket {0}, not registered", bucket));
				return false;
			}
		}
		public async Task<bool> UpdateBucket (string bucket)
		{
			if (this._buckets.ContainsKey (bucket)) {
				var proto = this.Protocol;
				return await proto.CheckAndUpdateRevisionAsync (this._buckets [bucket]);
			} else {
				Logger.Debug (this, String.Format("bucket {0}, not registered", bucket));
				return false;
			}
		}

		#endregion construction and init

		#region fetching objects
		/// <summary>
		/// Returns a lazy query on the read-only connection, so no rows are read until it is
		/// enumerated.
		/// </summary>
		public TableQuery<TObject> Objects<TObject>() where TObject : new()
		{
			this.assertOpened ();
			return this._roConnection.Table<TObject>();
		}

		public IEnumerable<TObject> Objects<TObject> (string query, params object[] args) where TObject : new()
		{
			this.assertOpened ();
			return this._roConnection.DeferredQuery<TObject> (query, args);
		}

		public TObject Find<TObject> (object pk) where TObject : new()
		{
			this.assertOpened ();
			return this._roConnection.Find<TObject> (pk);
		}
		#endregion

		#region store management functions
		void assertOpened()
		{
			if (!this.Opened) {
				throw new System.Exception ("SyretorStore not opened");
			}
		}
		/// <summary>
		/// A second call does nothing while the store is open; Close does not disconnect the
		/// protocol connection.
		/// </summary>
		public void Open ()
		{
			if (this._roConnection == null) {
				this._roConnection = new SQLiteConnection (this._databaseLocation, SQLiteOpenFlags.ReadOnly, false);
				Protocol.Connection.Connect ();
			}
		}

		public void Close()
		{
			if (this._roConnection != null) {
				this._roConnection.Close ();
			}
			this._roConnection = null;
		}

		public bool Opened {
			get {
				return this._roConnection != null;
			}
		}
		#endregion

		#region low level functions
		/// <summary>
		/// Unlike the other readers this skips assertOpened, so calling it on a closed store fails
		/// on the null connection.
		/// </summary>
		public T ExecuteScalar<T> (string query, params object[] args)
		{
			return this._roConnection.ExecuteScalar<T> (query, args);	
		}

		#endregion

		SortedDictionary<string, Stats> _stats = new SortedDictionary<string, Stats> ();
		/// <summary>
		/// Empties every object table in the bucket but leaves KeyStore rows in place.
		/// </summary>
		internal void clear (SQLiteConnection c, string bucketName)
		{
			Action<ObjectDefinition> cdo = odef => {
				var qry = String.Format("delete from \"{0}\"", odef.TableName);
				c.Execute(qry);
			};
			this._bucketDefinitions[bucketName].ForEach (cdo);
		}

		internal void updateBegins(SQLiteConnection c)
		{
			// Creates a zeroed counter for each registered type; setDocument and deleteDocument
			// index _stats by type name, so this must run before them.
			this._stats = new SortedDictionary<string, Stats>(this._objectByNameDefinitions.Keys.ToDictionary(k => k, k => new Stats(0,0)));
			Logger.Debug (this, "update begins");
		}
		
		internal void setDocument(SQLiteConnection c, string key, JToken jToken, string bucketName)
		{
			this._bucketDefinitions [bucketName].Where (odef => odef.RegEx.IsMatch(key)).ToList ().ForEach(
				(odef) => {
					this._stats[odef.Type.Name].Item1 += 1;
					// Deserialises the JSON into the registered type, and InsertOrReplace
					// overwrites any row that has the same primary key.
					var obj = jToken.ToObject (odef.Type);
					c.InsertOrReplace(obj);
					this.setKeyStore(c, key, obj, odef);
				});
		}

		internal void deleteDocument(SQLiteConnection c, string key, string bucketName) {
			// Builds the lambda ks => ks.DocumentKey == key by hand so that TableQuery can
			// translate it into SQL.
			var paramExpr = Expression.Parameter (typeof (KeyStore), "ks");
    		Expression exprKey = Expression.Constant (key);
    		Expression body = Expression.Equal (Expression.Property (paramExpr, typeof (KeyStore).GetMethod ("get_DocumentKey")), exprKey);
			var qry = c.Table<KeyStore> ().Where(Expression.Lambda <Func <KeyStore, bool>> (body, paramExpr));
			qry.ToList().ForEach (ks => {
				Logger.Trace(this, String.Format("Elimino {0}", ks));
				// Removes the object row by its saved primary key, counts the deletion, then
				// removes the key-store row that linked it to the document.
				c.Execute(this._objectByNameDefinitions[ks.Type].DeleteByPK, ks.PrimaryKeyValue);
				this._stats[ks.Type].Item2 += 1;
				c.Delete(ks);
			});
		}

		internal void updateEnds(SQLiteConnection c)
		{
			Logger.Debug (this, "update ends");
			this._stats.ToList().ForEach(kv => {
				Logger.Debug(this, String.Format("{0} : added/updated = {1} | deleted = {2}", kv.Key, kv.Value.Item1, kv.Value.Item2));
			});
		}

		/// <summary>
		/// Returns the primary key as text, or null when the property is null.
		/// </summary>
		string getObjectPK (object obj, ObjectDefinition odef)
		{
			var value = odef.PrimaryKeyPropInfo.GetValue(obj);
			if (value != null) {
				return value.ToString ();
			} else {
				return null;
			}
		}

		void setKeyStore(SQLiteConnection c, string key, object obj, ObjectDefinition odef) {
			var pkValue = getObjectPK (obj, odef);
			var ks = new KeyStore {
				DocumentKey = key, 
				ID = String.Format("{0}:{1}", odef.Type.Name, pkValue), 
				PrimaryKeyValue = pkValue,
				Type = odef.Type.Name
			};
			Logger.Trace (this, String.Format ("Inserisco {0}", ks));
			c.InsertOrReplace (ks);
		}

		/// <summary>
		/// Item1 counts added or updated objects and Item2 counts deleted objects for one type.
		/// </summary>
		private class Stats {
			public Stats(int i1, int i2) {
				Item1 = i1;
				Item2 = i2;
			}

			public int Item1 {
				get; set;
			}

			public int Item2 {
				get; set;
			}
		}
	}
}
