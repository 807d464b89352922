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
			Assert.True (File.Exists (Path.Combine (app.DataDir, "cache", "Assets", "dict_it.json")) || Directory.Exists (Path.Combine (app.DataDir, "cache", "Assets", "templates")));
		}
	}
}
