using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CaldaVio.DL;
using CYTERIA.NavigationSystem;

namespace App
{
	/// <summary>
	/// The sponsor banners of the current language, in their order.
	/// </summary>
	public static class BannerManager
	{
		public class BannerItem
		{
			public string TypeBanner { get; set; }
			public string Url { get; set; }
			public string Link { get; set; }
		}

		public static Task<List<BannerItem>> LoadBannersAsync()
		{
			return Task.Run(() => Container.Default.Resolve<DataFactory>().GetBanner()
				.Select(b => new BannerItem { Url = b.IMG_URL, Link = b.LINK_URL }).ToList());
		}
	}
}

namespace App.Android
{
	/// <summary>
	/// The app's resource table under the name its cells use.
	/// </summary>
	public class Resource : CaldaVio.Resource
	{
	}
}
