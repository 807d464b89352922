/*
 * Offers each non-empty contact of the model (phone, mail or web address) as a dialog button, and
 * navigates to the matching route. The two lists grow together, so a button's index is its route's
 * index: with only mail and address set, answer 1 opens "/home/link/" followed by the address.
 */
using System.Collections.Generic;
using Android.App;
using CaldaVio.ViewModels;
using CYTERIA;
using CYTERIA.NavigationSystem;

namespace CaldaVio.Screens
{
	/// <summary>
	/// Offers a service's phone, mail and web site, and opens the one picked.
	/// </summary>
	[Activity]
	[Android.Runtime.Preserve(AllMembers = true)]
	[NSRoute("/home/servizilink/{ID}", false)]
	public class ServiziLinkScreenActivity : IModelLoadedListener, IView
	{
		public INavigationService Nav { get; set; }

		public IAlertService Alert { get; set; }

		public ServiziLinkViewModel Model { get; set; }

		public async void ModelsLoaded()
		{
			Model.Init();
			var routes = new List<string>();
			var buttons = new List<string>();
			if (!string.IsNullOrEmpty(Model.telefono)) {
				buttons.Add(Catalog.L("Telefono"));
				routes.Add("/home/tel/tel:" + Model.telefono);
			}
			if (!string.IsNullOrEmpty(Model.mail)) {
				buttons.Add(Catalog.L("Email"));
				routes.Add("/home/mailto/mailto:" + Model.mail);
			}
			if (!string.IsNullOrEmpty(Model.url)) {
				buttons.Add(Catalog.L("MaggioriInfo"));
				routes.Add("/home/link/" + Model.url);
			}
			var n = await Alert.Ask(Catalog.L("SERVIZI"), string.Empty, Catalog.L("Cancel"), buttons.ToArray());
			// Any negative answer navigates nowhere.
			if (n >= 0)
				Nav.NavigateTo(routes[n]);
		}
	}
}
