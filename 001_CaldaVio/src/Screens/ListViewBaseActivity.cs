/*
 * Abstract base for list screens. LoadView builds a FrameLayout from ListViewLayout, hides the
 * section bar when BackBarHidden is true, binds the list, title and back button, and layers a
 * hidden "no result" image and text over the list. LoadData awaits a view model's items, shows or
 * hides that overlay depending on whether any came back, and hands the items to a
 * ListItemsCellFactory resolved from the navigation container. Subclasses must call base.LoadView
 * before using cellContainer, titolo or the overlay, since all of them are created there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CYTERIA;
using CaldaVio;
using CaldaVio.Screens;
using CaldaVio.ViewModels;
using Android.OS;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using CYTERIA.NavigationSystem;
using CaldaVio.UI;
using Android.App;
using CYTERIA.Logging;
using Log = CYTERIA.Logging.Log;
using Color = Android.Graphics.Color;

namespace CaldaVio.Screens
{
	public abstract class ListViewBaseActivity : BaseScreenActivityWithNavBar
	{
		/// <summary>
		/// The frame that holds the list and the no-result overlay: the frame's content host field.
		/// </summary>
		protected FrameLayout container { get { return eg; } set { eg = value; } }
		/// <summary>
		/// Assigned in LoadView and null until then.
		/// </summary>
		protected ListView cellContainer;
		protected TextView titolo;
		protected Button back;

		/// <summary>
		/// Created by InitNoResultsImage; NoResultsVisible and NoResultsInvisible throw
		/// NullReferenceException if called before it.
		/// </summary>
		public ImageView _noResultImage;
		public TextView _noResultText;

		protected ListViewBaseActivity ()
		{
		}

		override public bool ShowRandomImage {
			get { return false; }
		}

		public bool sectionHidden {get;set;}
		public bool searchHidden {get;set;}
		public bool navigationHidden {get;set;}
		public bool filterHidden {get;set;}
		public bool schedaHidden {get;set;}

		/// <summary>
		/// Subclasses override this with true to make LoadView hide the sectionBar.
		/// </summary>
		virtual public bool BackBarHidden { get { return false; }}

		protected override void OnStart ()
		{
			base.OnStart ();
		}

		protected override View LoadView (Android.OS.Bundle bundle)
		{
			// container has to exist before InitNoResultsImage runs, because that method adds the
			// overlay views to it.
			container = new FrameLayout(this); 
			this.LayoutInflater.Inflate(Resource.Layout.ListViewLayout, container);
			if(BackBarHidden) {
				container.FindViewById<LinearLayout>(Resource.Id.sectionBar).Visibility = ViewStates.Gone;
			}
			cellContainer = container.FindViewById<ListView> (Resource.Id.cell_list);
			titolo = container.FindViewById<TextView> (Resource.Id.ListHeadTitle);
			titolo.SetBackgroundColor(Color.Gray);
			titolo.SetTypeface (Measures.GetTFRegular (this.BaseContext), TypefaceStyle.Normal);
			back = container.FindViewById<Button>(Resource.Id.btnBackToSection);
			back.Text = Catalog.L ("INDIETRO").ToUpper();
			back.SetTypeface (Measures.GetTFRegular (this), TypefaceStyle.Normal);
			// The back button always navigates to "/servizi", whichever list screen is showing.
			back.Click += (object sender, EventArgs e) => {
				Nav.NavigateTo("/servizi");
			};
			InitNoResultsImage ();
			return container;
		}

		/// <summary>
		/// Both views are added after the inflated layout, so they draw above the list; they start
		/// Invisible until LoadData decides.
		/// </summary>
		protected void InitNoResultsImage() {
			_noResultImage = new ImageView (this);
			var imageLayout=new FrameLayout.LayoutParams(FrameLayout.LayoutParams.MatchParent,FrameLayout.LayoutParams.MatchParent);
			imageLayout.LeftMargin = 10;
			imageLayout.RightMargin = 10;
			_noResultImage.SetImageResource(Resource.Drawable.noResult);
			container.AddView(_noResultImage,imageLayout);
						
			var textLayout=new FrameLayout.LayoutParams(FrameLayout.LayoutParams.MatchParent,FrameLayout.LayoutParams.MatchParent);
			textLayout.Gravity=GravityFlags.Center;
			// Margins are raw pixels; the negative top margin lifts the centered text's box by 40
			// px relative to the image behind it.
			textLayout.TopMargin = -40;
			textLayout.LeftMargin = 20;
			textLayout.RightMargin = 20;
			_noResultText = new TextView(this);
			_noResultText.SetTypeface (Measures.GetTFBold(this), TypefaceStyle.Normal);
			_noResultText.SetTextSize(ComplexUnitType.Px,Resources.GetDimension(Resource.Dimension.Dim15));
			_noResultText.SetTextColor(Color.White);
			_noResultText.Text=Catalog.L("NoResult").ToUpper();
			_noResultText.Gravity=GravityFlags.Center;
			container.AddView(_noResultText,textLayout);

			_noResultImage.Visibility=ViewStates.Invisible;
			_noResultText.Visibility=ViewStates.Invisible;

		}

		public void NoResultsVisible() {
			_noResultImage.Visibility=ViewStates.Visible;
			_noResultText.Visibility=ViewStates.Visible;
		}

		public void NoResultsInvisible() {
			_noResultImage.Visibility=ViewStates.Invisible;
			_noResultText.Visibility=ViewStates.Invisible;
		}

		public virtual async void LoadData(ListView target, BaseListViewModel Model) {
			IEnumerable<ListItemModel> items = await Model.GetItems ();

			// ToList copies the sequence only to count it. An empty result shows the overlay, but
			// the empty items are still handed to the factory below.
			if(items.ToList().Count==0) { 
				NoResultsVisible();
			} else {
				NoResultsInvisible();
			}

			try
			{
				// The factory is resolved again on each call. Any exception while filling is
				// logged and not rethrown, so the overlay state set above stays as it is.
				CYTERIA.NavigationSystem.Container.Default.Resolve<ListItemsCellFactory>().FillWithSource(target, items);
			}
			catch(Exception e) { Log.Exception(this,e,e.Message.ToString()); }
		}
	}
}
