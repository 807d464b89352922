/*
 * Builds the services screen for the "/servizi" route as a four-column grid of ServiziCell views,
 * one per label from Model.GetLabelList. LoadView inflates ServiziHome into a frame and keeps it
 * in _frame. OnCreateAndInjected then calls LoadServizi on that frame, which depends on LoadView
 * having set _frame. Each cell navigates on click, and ServiziAdapter serves the prebuilt cells to
 * the grid.
 */
using System;
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using CYTERIA;
using CYTERIA.NavigationSystem;
using CYTERIA.Rx;
using CaldaVio.ViewModels;
using System.Collections.Generic;

namespace CaldaVio.Screens
{
	[Activity]
	[Preserve(AllMembers = true)]
	[NSRoute("/servizi", false)]
	public class ServiziScreenActivity : BaseScreenActivityWithNavBar
	{
		public FrameLayout _frame;

		public ServiziHomeViewModel Model { get; set; }

		protected override void OnStart ()
		{
			base.OnStart();

		}

		protected override void OnCreateAndInjected (Bundle bundle)
		{
			base.OnCreateAndInjected (bundle);
			LoadServizi (_frame);
		}

		protected override View LoadView (Bundle bundle)
		{
			var frame = new FrameLayout(this);
			LayoutInflater.Inflate (Resource.Layout.ServiziHome, frame);
			_frame = frame;
			return frame;
		}

		void LoadServizi (FrameLayout frm)
		{
			var labelNames = Model.GetLabelList ();
			var mGridView = frm.FindViewById<GridView> (Resource.Id.gridView);
			// Positions start at 1, so the first label is passed position 1, the second position
			// 2, and so on.
			var positionNumber = 1;

			List<ServiziCell> items = new List<ServiziCell> ();
			foreach (var s in labelNames) {
				var csk = new ServiziCell (this);
				csk.UpdateWithItem (s, positionNumber);
	
				csk.Click += (s1, e1) =>{
					// The cell's Tag must hold text that parses as an int, or int.Parse throws on
					// click. For example, a Tag of 3 navigates to "/servizi/3", while 1 or below
					// opens the fixed link route instead.
					int serviceId = int.Parse(((ServiziCell)s1).Tag.ToString());
					if(serviceId>1)
						Container.Default.Resolve<INavigationService>().NavigateTo("/servizi/"+serviceId); 
						else Container.Default.Resolve<INavigationService>().NavigateTo("/home/link/https://www.google.it/maps/search/ristoranti/@44.170933,12.2960594,10z/data=!3m1!4b1"); 
				};


				items.Add (csk);

				positionNumber += 1;
			}

			var adapter = new ServiziAdapter (items);

			mGridView.NumColumns = 4;
			// GridView spacing values are in pixels, so the gaps do not scale with screen density.
			mGridView.SetHorizontalSpacing(10);
			mGridView.SetVerticalSpacing(10);

			mGridView.Adapter = adapter;
		}

		protected override int GetResIDForContentHost ()
		{
			return Resource.Id.relativeLayout1;
		}


		protected override void OnDestroy()
		{
			// release VM
			Model = null;
			// call base(must be done AFTER)
			base.OnDestroy();
		}



	}

	/// <summary>
	/// Hands out views built in advance: convertView is ignored, so each position always shows its
	/// own ServiziCell.
	/// </summary>
	public class ServiziAdapter :BaseAdapter{

		public System.Collections.Generic.List<ServiziCell> ServiziCells;

		public ServiziAdapter(System.Collections.Generic.List<ServiziCell> servizicells)
		{
			this.ServiziCells = servizicells;
		}

		public override long GetItemId (int position)
		{
			return (long)ServiziCells [position].Tag;
		}

		public override Android.Views.View GetView (int position, Android.Views.View convertView, Android.Views.ViewGroup parent)
		{
			return ServiziCells[position];
		}

		public override Java.Lang.Object GetItem (int position)
		{
			// No data object is exposed per position; callers only get views and ids.
			return null;
		}

		public override int Count {
			get {
				return ServiziCells.Count;
			}
		}
	}

}
