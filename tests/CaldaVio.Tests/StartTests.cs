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
			var screen = app.Phone.WaitFor ("LoaderScreenActivity");
			Assert.Contains ("activity CaldaVio.Screens.LoaderScreenActivity", screen);
			Assert.Contains ("LoaderContentHost FrameLayout", screen);
			Assert.Contains ("integrity checked", app.Log);
			Assert.Contains ("catalog loaded: it", app.Log);
			Assert.Equal ("Dal:", CYTERIA.Catalog.L ("Dal"));
			Assert.True (File.Exists (Path.Combine (app.DataDir, "cache", "Assets", "dict_it.json")) || Directory.Exists (Path.Combine (app.DataDir, "cache", "Assets", "templates")));
		}
	}
}
