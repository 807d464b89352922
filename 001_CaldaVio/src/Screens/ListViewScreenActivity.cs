/*
 * Shows the services list for the route's TipoID. The base screen's card stays visible while
 * section, filter and search are hidden. Loading of the items starts when the view is built, and
 * the title comes from the home model's labels.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Util;
using Android.Widget;
using CYTERIA.NavigationSystem;
using CYTERIA.Logging;
using Log = CYTERIA.Logging.Log;
using Newtonsoft.Json;
using CYTERIA;
using CaldaVio.ViewModels;
using CaldaVio.UI;
using System.Linq;

namespace CaldaVio.Screens
{
	[Android.App.Activity]
	[Android.Runtime.Preserve(AllMembers = true)]
	[NSRoute("/servizi/{TipoID}", false)]
	public class ListViewScreenActivity : ListViewBaseActivity
	{
		public ListViewScreenActivity()
		{
			sectionHidden = true;
			filterHidden = true;
			searchHidden = true;
			schedaHidden = false;
		}

		public ServiziViewModel Model {get;set;}

		public ServiziHomeViewModel HomeModel {get;set;}

		/// <summary>
		/// TipoID is 1-based here: TipoID 1 picks the first label (index 0) from GetLabelList.
		/// </summary>
		protected override void OnResume() {
			base.OnResume ();

			// imposta la label del titolo
			titolo.Text = string.Format("{0} > {1}",Catalog.L("SERVIZI").ToUpper(), HomeModel.GetLabelList().ElementAt(Model.TipoID-1).ToUpper());	
		}

		protected override Android.Views.View LoadView (Android.OS.Bundle bundle)
		{
			var v = base.LoadView (bundle);
			LoadData (cellContainer, Model);

			return v;
		}

		/// <summary>
		/// As async void it is not awaited, so the list fills after LoadView has returned; a
		/// failure in GetItems or in the fill is logged, not thrown.
		/// </summary>
		public async void LoadData (ListView target, ServiziViewModel Model)
		{
			// Fetching the items and filling the list are both inside the try.
			try {
				IEnumerable<ListItemModel> FoundItems = await Model.GetItems();
				Container.Default.Resolve<ListItemsCellFactory> ().FillWithSource (target, FoundItems);
			} catch (Exception ex) {
				Log.Exception (this, ex, ex.Message.ToString ());
			}
		}

		protected override void OnDestroy ()
		{
			Model = null;
			base.OnDestroy ();
		}
	}
}
