/*
 * Tests SyretorObjectsStore with Protocol02 against a local server that serves bucket content from
 * a directory. Each test gets its own content directory and store directory. Editing
 * adriacost.json on disk changes what the server returns next, which drives the delta pulls. The
 * tests cover a full pull that clears stray rows, delta updates and deletes, a failed pull that
 * applies nothing, refusal of a stale concurrent pull, restarting from zero against an unknown
 * revision, and GET-only access to a static server.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CaldaVio.Models;
using Newtonsoft.Json.Linq;
using SyreTor;
using SyreTor.Protocol.Protocol02;
using Xunit;

namespace CaldaVio.Tests
{
	/// <summary>The sync client's rules: its own store against the replacement server.</summary>
	public class SyncClientTests
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so every test gets a fresh content directory.
		/// </summary>
		readonly string _content = BootedApp.NewDir ();

		SyretorObjectsStore<Protocol02> store (string serverUrl)
		{
			var s = new SyretorObjectsStore<Protocol02> (BootedApp.NewDir (), new JObject { { "protocolUrl", serverUrl + "/BFSGW/buckets.ashx" } });
			// Keys in bucket adriacost that match V_OFFERTE followed by digits map to Offerte;
			// registration happens before Open.
			s.RegisterObjectType<Offerte> (@"^V_OFFERTE:\d+$", "adriacost");
			s.Open ();
			return s;
		}

		void edit (string from, string to)
		{
			var file = Path.Combine (_content, "adriacost.json");
			// A plain text replace that changes every occurrence in the served file.
			File.WriteAllText (file, File.ReadAllText (file).Replace (from, to));
		}

		/// <summary>
		/// Sorted so the assertions do not depend on the store's row order.
		/// </summary>
		static string[] titles (SyretorObjectsStore<Protocol02> s) => s.Objects<Offerte> ().ToList ().Select (o => o.offerta_titolo).OrderBy (t => t).ToArray ();

		[Fact]
		public async Task FullPullClearsThenDeltaSetsAndDeletes ()
		{
			var s = store (BootedApp.StartServer (_content));
			// Reflection reads the private _databaseLocation; objects.store sits in that
			// directory, and a row is inserted directly before any pull.
			using (var c = new SQLite.SQLiteConnection (Path.Combine (Path.GetDirectoryName (s.GetType ().GetField ("_databaseLocation", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue (s).ToString ()), "objects.store"), false))
				c.Insert (new Offerte { ID = 999, offerta_titolo = "stray", language = "it" });
			Assert.True (await s.UpdateBucket ("adriacost"));
			Assert.Equal (6, titles (s).Length);
			Assert.DoesNotContain ("stray", titles (s));
			// The first pull is a full pull: it drops the stray row, stores the 6 served offers
			// and records revision "1".
			Assert.Equal ("1", s.GetConfigKey ("adriacost:revid"));

			edit ("Spa e relax", "Spa d'inverno");
			// Renaming the key to V_GONE:22 stops it matching the registered pattern, so offer 22
			// ("Mosaici e musei") is deleted and the count drops from 6 to 5.
			edit ("\"V_OFFERTE:22\"", "\"V_GONE:22\"");
			Assert.True (await s.UpdateBucket ("adriacost"));
			Assert.Contains ("Spa d'inverno", titles (s));
			Assert.DoesNotContain ("Mosaici e musei", titles (s));
			Assert.Equal (5, titles (s).Length);
			Assert.Equal ("2", s.GetConfigKey ("adriacost:revid"));
			// Nothing changed since revision 2, so the pull reports false.
			Assert.False (await s.UpdateBucket ("adriacost"));
		}

		[Fact]
		public async Task APullThatFailsMidwayAppliesNothing ()
		{
			var s = store (BootedApp.StartServer (_content));
			// A string ID makes decoding fail part way, so no row is stored and the revision stays
			// the empty string.
			edit ("\"ID\": 22,", "\"ID\": \"x22\",");
			await Assert.ThrowsAnyAsync<System.Exception> (() => s.UpdateBucket ("adriacost"));
			Assert.Empty (titles (s));
			Assert.Equal ("", s.GetConfigKey ("adriacost:revid"));
		}

		[Fact]
		public async Task APullForAStaleRevisionIsRefused ()
		{
			var s = store (BootedApp.StartServer (_content));
			Assert.True (await s.UpdateBucket ("adriacost"));
			edit ("Spa e relax", "Spa d'inverno");
			// Both poll at revision 1; the second pull arrives for revision 1 when the store is at 2.
			var results = await Task.WhenAll (s.UpdateBucket ("adriacost"), s.UpdateBucket ("adriacost"));
			// Exactly one of the two concurrent pulls succeeds.
			Assert.Equal (1, results.Count (r => r));
			Assert.Equal ("2", s.GetConfigKey ("adriacost:revid"));
		}

		[Fact]
		public async Task AnUnmaintainedRevisionIsPulledAgainFromZero ()
		{
			var s = store (BootedApp.StartServer (_content));
			Assert.True (await s.UpdateBucket ("adriacost"));
			// A new server knows only its own content: the client's revision 1 is not one of its revisions.
			var other = BootedApp.NewDir ();
			var url = BootedApp.StartServer (other);
			File.WriteAllText (Path.Combine (other, "adriacost.json"), File.ReadAllText (Path.Combine (other, "adriacost.json")).Replace ("Spa e relax", "Spa d'inverno"));
			// s2 uses the same database directory as s but points at the new server; s is closed
			// before s2 opens.
			var s2 = new SyretorObjectsStore<Protocol02> (Path.GetDirectoryName (s.GetType ().GetField ("_databaseLocation", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue (s).ToString ()), new JObject { { "protocolUrl", url + "/BFSGW/buckets.ashx" } });
			s.Close ();
			s2.RegisterObjectType<Offerte> (@"^V_OFFERTE:\d+$", "adriacost");
			s2.Open ();
			Assert.True (await s2.UpdateBucket ("adriacost"));
			Assert.Contains ("Spa d'inverno", titles (s2));
			// After restarting from zero, the new server's first revision gives "1" again.
			Assert.Equal ("1", s2.GetConfigKey ("adriacost:revid"));
		}

		[Fact]
		public async Task AStaticServerIsReadWithGets ()
		{
			var s = store (BootedApp.StartServer (_content, "--static"));
			Assert.True (await s.UpdateBucket ("adriacost"));
			// The "--static" server switches the connection to GET-only requests.
			Assert.True (s.Protocol.Connection.UseGETOnly);
			Assert.Equal (6, titles (s).Length);
		}
	}
}
