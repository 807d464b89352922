/*
 * Tests run against the shared booted app. They check the startup log, catalog lookup, a cache
 * round-trip and download file naming. The "app" collection keeps these tests from running in
 * parallel with other tests in that collection.
 */
using System.IO;
using Xunit;

namespace CaldaVio.Tests
{
	[Collection ("app")]
	public class StartTests
	{
		[Fact]
		public void StartsToTheLoaderWithAssetsAndItalianCatalog ()
		{
			var app = BootedApp.Get ();
			Assert.True (app.WaitForLog (0, "starting intent for route: /test"));
			Assert.Contains ("integrity checked", app.Log);
			Assert.Contains ("catalog loaded: it", app.Log);
			Assert.Equal ("Dal:", CYTERIA.Catalog.L ("Dal"));
			// Both spellings of the key give the same entry, so this asserts the lookup ignores
			// key case.
			Assert.Equal ("Dal:", CYTERIA.Catalog.L ("dal"));
			// Startup must have unpacked either the Italian dictionary file or the templates
			// folder under cache/Assets.
			Assert.True (File.Exists (Path.Combine (app.DataDir, "cache", "Assets", "dict_it.json")) || Directory.Exists (Path.Combine (app.DataDir, "cache", "Assets", "templates")));
		}

		[Fact]
		public void AFileStoredInTheCacheIsReadBack ()
		{
			BootedApp.Get ();
			var fs = CYTERIA.NavigationSystem.Container.Default.Resolve<CYTERIA.IFileSystemService> ();
			fs.StoreFileToCache ("note", new MemoryStream (new byte[] { 1, 2, 3 }));
			Assert.True (fs.IsFileCached ("note"));
			using (var s = fs.OpenFileFromCache ("note"))
				Assert.Equal (3, s.Length);
		}

		[Fact]
		public void ADownloadFromAHostWithoutDotsGetsAFileWithoutExtension ()
		{
			BootedApp.Get ();
			var dm = (Components.Net.DownloadManager)CYTERIA.NavigationSystem.Container.Default.Resolve<CYTERIA.IWebDataContainer> ();
			// The host "localhost" has no dot, and the dot in the query "v=1.2" must not become an
			// extension either.
			Assert.DoesNotContain (".", Path.GetFileName (dm.GetFilePath ("http://localhost/banner?v=1.2")));
		}
	}
}
