/*
 * Screen base that wraps content in the navigation layout and builds the slide-out menu, the
 * bottom button bar, the language list, the banner and a random background. OnCreateAndInjected
 * runs the base inflation first, then Initialize looks up the views, InitializeMenu fills the menu
 * and bottom bar, and InitializeBanners mounts the banner into the sponsor frame; each step
 * depends on the views found before it. Views obtained through the FindViewById override are
 * collected and disposed in OnDestroy.
 */
using System;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using CaldaVio.UI;
using Android.Content.PM;
using CaldaVio.ViewModels;
using CYTERIA;
using Android.Views.Animations;
using CYTERIA.NavigationSystem;
using CYTERIA.Logging;
using System.Collections.Generic;

namespace CaldaVio.Screens
{
	[Activity]
	public abstract class BaseScreenActivityWithNavBar : BaseScreenActivity
	{
		/// <summary>
		/// Collects each view returned by the FindViewById override; a HashSet keeps repeated
		/// lookups from being disposed twice.
		/// </summary>
		HashSet<View> disposables = new HashSet<View>();
		public static int barOffset = 0;

		protected ImageButton _menuButton;
		protected LinearLayout _layoutContainer;
		protected ImageView _sfondo;
		protected HorizontalScrollView _scroll;
		protected ListView _langMenu;
		protected FrameLayout eg;
		protected FrameLayout _sponsor;
		protected BannerView _banner;
		protected ProgressBar _loader;
		protected LinearLayout _menuContainer;
		protected LinearLayout _buttonContainer; 

		public bool IsMenuOpen;

		protected BaseScreenActivityWithNavBar () : base ()
		{ 
		}

		public override View FindViewById (int id)
		{
			var v = base.FindViewById (id);
			disposables.Add (v);
			return v;
		}

		protected override void OnDestroy ()
		{
			this.disposables.ForEach (v => {
				v.Dispose();
			});
			disposables.Clear();

			// Drops the injected view models so the destroyed activity no longer references them.
			this.Model = default (TestViewModel);
			this.MenuModel = default (MenuViewModel);

			base.OnDestroy ();
		}

		protected virtual ViewStates homeVisibility
		{
			get{ return ViewStates.Visible;}
		}

		public ILanguageManager Lang{ get; set; }

		public TestViewModel Model {get;set;}

		public MenuViewModel MenuModel {get; set;}

		protected virtual int GetNavBarHeight ()
		{
			// 44 dp converted to pixels for the current screen density.
			int mDp = this.Dip (44);
			return mDp;
		}

		public virtual bool ShowRandomImage{get{return true;}}

		protected virtual View loadNavBar ()
		{
			var bar = new NavigationBar (this);
			bar.LayoutParameters = new LinearLayout.LayoutParams (LinearLayout.LayoutParams.MatchParent, GetNavBarHeight ());
			return bar;
		}

		protected override int GetResIDForBaseView ()
		{
			return Resource.Layout.layoutNavigationWrapper;
		}

		protected override int GetResIDForContentHost ()
		{
			return Resource.Id.layoutNavBarContentHost;
		}

		public virtual bool ShowBottomBar{get{return true;}}

		public virtual bool ShowLogo{get{return true;}}

		/// <summary>
		/// A positive Left means the menu is open: the content slides from 70% of its width back to
		/// 0. Otherwise it moves to 70%; with a width of 1000 px, Left becomes 700. The banner
		/// timer stops while the menu is open and restarts on close, and exceptions from it, such
		/// as when _banner has not been created yet, are caught and dropped.
		/// </summary>
		public virtual Action MenuAction{
			get{
				return () => {
					if(_layoutContainer.Left > 0){
						TranslateAnimation slideAnimation= new TranslateAnimation((int)(_layoutContainer.Width*0.7), 0, 0, 0);
						_layoutContainer.Animation=slideAnimation;
						_layoutContainer.Left=0;
						IsMenuOpen=false;
						try {
							_banner.timerBanner.Start ();
						} catch (Exception) {						
						}
					}
					else{
						TranslateAnimation slideAnimation= new TranslateAnimation(0, (int)(_layoutContainer.Width*0.7), 0, 0);
						_layoutContainer.Animation=slideAnimation;
						_layoutContainer.Left=(int)(_layoutContainer.Width*0.7);
						IsMenuOpen=true;
						try {
							_banner.timerBanner.Stop ();
						} catch (Exception) {						
						}
					}
				};
			}
		}


		protected override void OnStart ()
		{
			base.OnStart ();
		}

		protected override void OnCreateAndInjected (Bundle bundle)
		{
			base.OnCreateAndInjected (bundle);

			Initialize ();

			InitializeMenu ();

			InitializeBanners ();

			if(ShowRandomImage == true){
				this.randomizeBackground();
			}
		}

		protected virtual bool MenuBtnVisible
		{
			get{return true;}
		}

		public void Initialize ()
		{

			_menuButton = FindViewById<ImageButton> (Resource.Id.btMenu);

			var langButton = FindViewById<ImageButton> (Resource.Id.btLanguage);

			_layoutContainer = FindViewById<LinearLayout> (Resource.Id.layoutMenuContainer);

			_sfondo = FindViewById<ImageView> (Resource.Id.background); 

			_buttonContainer = FindViewById<LinearLayout> (Resource.Id.BottomBarLayout);

			eg = FindViewById<FrameLayout> (Resource.Id.layoutNavBarContentHost);

			_menuContainer = FindViewById<LinearLayout> (Resource.Id.layoutMenu);

			_scroll = FindViewById<HorizontalScrollView> (Resource.Id.bottomBarHs);

			_langMenu = FindViewById<ListView> (Resource.Id.footerList);

			_sponsor = FindViewById<FrameLayout> (Resource.Id.sponsor);

			_loader=FindViewById<ProgressBar>(Resource.Id.progressBarNav1);
			// Model must already be set, because LoadLangData calls Model.Items() outside its try
			// block.
			LoadLangData (_langMenu, Model);
			//Logo

			var logoButton = FindViewById<ImageView> (Resource.Id.logo);
			logoButton.Visibility = ShowLogo == false ? ViewStates.Invisible : ViewStates.Visible;

			//BottomBar

			var bottomLayoutHolder = FindViewById<LinearLayout> (Resource.Id.bottomBarHolder);

			bottomLayoutHolder.Visibility = ShowBottomBar == false ? ViewStates.Gone : ViewStates.Visible;

			//MenuButton

			langButton.Visibility = MenuBtnVisible == false ? ViewStates.Gone : ViewStates.Visible;

			_menuButton.Click += (sender, e) => {
				MenuAction ();	
			};

			// With home visible the corner button navigates home; otherwise it shows the drawable
			// "lang_" plus the language code and toggles the language list. Removing the other
			// handler first keeps one handler attached.
			if (homeVisibility == ViewStates.Visible) {
				langButton.Click -= btLangClicked;
				langButton.SetImageResource (Resource.Drawable.topbar_icon_home);
				langButton.Click += btHomeClicked;
			} else {
				langButton.Click -= btHomeClicked;
				var resID = Resources.GetIdentifier ("lang_" + Lang.GetLangCode (), "drawable", PackageName);
				langButton.SetImageResource (resID);
				langButton.Click += btLangClicked;
			}
		}

		public void InitializeBanners()
		{
			_banner = new BannerView (this);
			var Params = new FrameLayout.LayoutParams (FrameLayout.LayoutParams.MatchParent, FrameLayout.LayoutParams.MatchParent);
			_sponsor.RemoveAllViews ();
			_sponsor.AddView(_banner, Params);					
		}

		public override void OnWindowFocusChanged (bool hasFocus)
		{
			base.OnWindowFocusChanged (hasFocus);
           	// Restores the bottom bar scroll position kept in Globals.iLastBarPosition each time
           	// focus changes.
           	_scroll.ScrollTo (Globals.iLastBarPosition, 0);      
		}

		protected virtual View getContentView (Bundle bundle)
		{	
			var sw = LoadView (bundle);

			return sw;
		} 

		protected void btHomeClicked (object sender, EventArgs args)
		{
			Nav.NavigateTo ("/home");
		}

		protected void btLangClicked (object sender, EventArgs args)
		{
			if (_langMenu.Visibility == ViewStates.Visible) {
				_langMenu.Visibility = ViewStates.Invisible;
			} else {
				_langMenu.Visibility = ViewStates.Visible;
			}
		} 

		protected void InitializeMenu ()
		{
			// Containers are cleared first, so a repeated call does not duplicate buttons.
			_buttonContainer.RemoveAllViews ();

			foreach (var item in HomeViewModel.GetButtonList()) {
				var button = new BottomBarButton (this, item.Item1, item.Item2, item.Item3);
				_buttonContainer.AddView (button);
			}

			_menuContainer.RemoveAllViews ();


			foreach (var item in MenuViewModel.GetButtonList()) {
					var button = new MenuButton (this, item.Titolo, item.Immagine, item.NavTo, item.Color, item.TextColor);
					button.Click += (sender, e) => {

						// Taps are ignored while the menu is closed.
						if (IsMenuOpen) {
							Nav.NavigateTo ((sender as MenuButton).Route);
						}
					};
					_menuContainer.AddView (button);
			}
		}

		protected void randomizeBackground(){
			var foto= Globals.GetBackgroundImage();
			var arrNomeFoto=foto.Split('/');

			// Index 3 of the split path is the file name, such as "foto7.jpg", which becomes the
			// drawable name "foto7"; the drawable is disposed once it is set on the view.
			using(var background = Resources.GetDrawable(Resources.GetIdentifier(arrNomeFoto[3].Replace (".jpg", string.Empty).ToLower (), "drawable", BaseContext.PackageName)))
			{
				_sfondo.SetImageDrawable(background);
			}
		}

		public void LoadLangData (ListView target, TestViewModel Model)
		{
			var cells = Model.Items ();
						
			try {
				// Failures to resolve the factory or fill the list are logged and leave the list
				// as it was.
				Container.Default.Resolve <ListItemsCellFactory> ().FillWithSource (target,cells);

			} catch (Exception e) {
				Log.Exception (this, e, e.Message.ToString ());
			}
				
		}
	}

}
