using Android.App;
using CaldaVio.BL;
using CYTERIA.NavigationSystem;

namespace CaldaVio.Screens
{
	/// <summary>
	/// The detail pages' menu action: the event becomes a favourite, or stops being one.
	/// </summary>
	[Activity]
	[Android.Runtime.Preserve(AllMembers = true)]
	[NSRoute("/action/evento/{Value}", false)]
	public class EventoActionActivity : IModelLoadedListener, IView
	{
		public FavouriteManager FM { get; set; }

		public CYTERIA.ILanguageManager Lang { get; set; }

		public ModelValue<int> Status { get; set; }

		public void ModelsLoaded()
		{
			var key = "/eventi/scheda/" + Status.Value;
			if (FM.IsFavourite(key))
				FM.RemoveFavourite(key);
			else
				FM.AddFavourite(new Favourite { NavigationKey = key, FavType = "eventi", RefID = Status.Value, Language = Lang.GetLangCode() });
		}
	}
}
