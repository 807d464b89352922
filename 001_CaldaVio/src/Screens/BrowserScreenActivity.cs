/*
 * Base screen that shows a web page in a vertical layout, with optional breadcrumb and tab bars, a
 * hidden bottom bar and a hidden no-results overlay. Subclasses choose the content: on every
 * resume, Reload loads GetUrl. When that is null or empty, it writes RenderHtmlPage to a cache
 * file named by GetTemporaryName and loads that file. Links the page follows pass through
 * ShouldStartLoadUrl, which turns them into navigation routes or model actions. LoadView must run
 * before OnStart, which uses the web view and tab bar it creates.
 */
using System;
using System.IO;
using System.Text;
using Android.App;
using Android.Content;
using Android.Webkit;
using Android.Widget;
using Android.Graphics;
using Android.Util;

using Android.OS;
using Android.Views;
using CYTERIA.NavigationSystem;
using CaldaVio.ViewModels;


namespace CaldaVio.Screens
{
	public abstract class BrowserScreenActivity :  BaseScreenActivityWithNavBar
	{
		public FrameLayout BottomBarContainer;
        protected LinearLayout ContainerWeb { get; set; }
        public CaldaVio.UI.BarBriciole NavigateBar;
        public CaldaVio.UI.SchedaBar SchedaBar;

        protected WebViewEx webView { get; set; }

        private ImageView _noResultImage;
        private TextView _noResultText;

        public abstract string GetUrl();
        protected abstract string GetTemporaryName();

	    public override bool ShowRandomImage {
			get { return false; }
		}

		public override bool ShowBottomBar {
			get { return false; }

        }

        protected override void OnStop()
        {
            base.OnStop();
            this.SchedaBar.ClearEvents();
        }

        protected override void OnStart()
        {
            base.OnStart();
            // The loader is handed to the web client, which shows it while a page loads and hides
            // it when the page is done.
            webView.client.spinner = _loader;
            // OnStop clears the bar's handlers, so back is attached again on every start.
            if (SchedaBar.Parent != null)
            {
                SchedaBar.BackTouch += (object sender, System.EventArgs e) =>
                {
                    Finish();
                };
            }
        }

		protected override View LoadView (Bundle bundle)
		{
            NavigateBar = new UI.BarBriciole(this);
            SchedaBar = new UI.SchedaBar(this);
            webView = new WebViewEx (this);
			ContainerWeb = new LinearLayout (this);
			ContainerWeb.Orientation = Orientation.Vertical;
			// With WeightSum 1 and tmpView's weight 1, the page area takes all the height the
			// bottom bar does not.
			ContainerWeb.WeightSum = 1f;
			ContainerWeb.LayoutParameters = new LinearLayout.LayoutParams (LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent);
			var tmpView = new LinearLayout (this);
			tmpView.Orientation = Orientation.Vertical;
			tmpView.LayoutParameters = new LinearLayout.LayoutParams (LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent, 1);
            // The breadcrumb and tab bars are added only when both are visible at creation, and
            // only then does back on the tab bar close the screen (attached in OnStart).
            if (SchedaBar.Visibility == ViewStates.Visible && NavigateBar.Visibility == ViewStates.Visible)
            {
                tmpView.AddView(NavigateBar);
                tmpView.AddView(SchedaBar);
            }
            tmpView.AddView (webView);


			BottomBarContainer = new FrameLayout (this);
			BottomBarContainer.LayoutParameters = new FrameLayout.LayoutParams (FrameLayout.LayoutParams.MatchParent, FrameLayout.LayoutParams.WrapContent);
			// Starts Gone, so it takes no height.
			BottomBarContainer.Visibility = ViewStates.Gone;

			ContainerWeb.SetBackgroundColor (Android.Graphics.Color.White);
			webView.SetBackgroundColor (Android.Graphics.Color.White);


			ContainerWeb.AddView (tmpView);
			ContainerWeb.AddView (BottomBarContainer);

			Window.AddFlags (WindowManagerFlags.Fullscreen);
		Window.ClearFlags (WindowManagerFlags.Fullscreen);

			// The web view asks this method before following each link; WebViewEx inverts its
			// result for the platform.
			webView.ShouldStartLoadUrl = ShouldStartLoadUrl;

            // Needs ContainerWeb, so it runs after the container exists.
            InitNoResultsImage();

			return ContainerWeb;
		}

        protected void InitNoResultsImage()
        {
            FrameLayout view = new FrameLayout(this);
            var param = new FrameLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
            param.LeftMargin = 10;
            param.RightMargin = 10;
            param.Gravity = GravityFlags.Center;
            view.LayoutParameters = param;

            _noResultImage = new ImageView(this);
            _noResultImage.SetImageResource(Resource.Drawable.no_result);
            _noResultImage.SetScaleType(ImageView.ScaleType.FitCenter);
            
            _noResultText = new TextView(this);
            _noResultText.SetTypeface(Measures.GetTFBold(this), Android.Graphics.TypefaceStyle.Normal);
            _noResultText.SetTextSize(Android.Util.ComplexUnitType.Px, Resources.GetDimension(Resource.Dimension.txt_big_size));
            _noResultText.SetTextColor(Color.White);
            _noResultText.Text = CYTERIA.Catalog.L("NoResult").ToUpper();
            _noResultText.Gravity = GravityFlags.Center;

            this._noResultImage.Visibility = ViewStates.Gone;
            this._noResultText.Visibility = ViewStates.Gone;

            view.AddView(_noResultImage, new FrameLayout.LayoutParams(FrameLayout.LayoutParams.WrapContent, FrameLayout.LayoutParams.WrapContent));
            param = new FrameLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
            param.Gravity = GravityFlags.Center;
            // The negative top margin pulls the text up over the centred image.
            param.TopMargin = -40;
            view.AddView(_noResultText, param);

            ContainerWeb.AddView(view);
        }

        public void NoResultsVisible()
        {
            this._noResultImage.Visibility = ViewStates.Visible;
            this._noResultText.Visibility = ViewStates.Visible;
        }

		/// <summary>
		/// Returns true to let the web view load the link itself, and false when the link was
		/// handled here. Web, mail and phone links go to the navigation service with the whole URL,
		/// scheme included, after a fixed prefix; "navigate" links use their path and query as the
		/// route. new Uri throws on a string it cannot parse.
		/// </summary>
		protected virtual bool ShouldStartLoadUrl (Android.Webkit.WebView webview, string url)
		{
			var uri = new System.Uri (url);

			switch (uri.Scheme) {
			case "http":
			case "https":
				CYTERIA.NavigationSystem.Container.Default.Resolve<INavigationService> ().NavigateTo ("/home/link/" + url + "");
				return false;
			case "mailto":
				CYTERIA.NavigationSystem.Container.Default.Resolve<INavigationService> ().NavigateTo ("/home/mailto/" + url + "");
				return false;
			case "tel":
				CYTERIA.NavigationSystem.Container.Default.Resolve<INavigationService> ().NavigateTo ("/home/tel/" + url + "");
				return false;
			case "action":
				// An action the model handles is not loaded; one it does not handle falls through
				// to a normal load.
				return !handleAction (uri.PathAndQuery);
			case "navigate":
				CYTERIA.NavigationSystem.Container.Default.Resolve<INavigationService> ().NavigateTo (uri.PathAndQuery);
				return false;
			default:
				return true;			
			}
		}

		public virtual void handleModelAction (string action)
		{
		}

		protected virtual bool handleAction (string action)
		{
			// The boolean from DispatchToModel is taken as "handled" by ShouldStartLoadUrl.
			return this.DispatchToModel<string> ("handleViewAction", action);
		}

		protected override void OnResume ()
		{
			base.OnResume ();
			// Runs on every resume, so the page is loaded again each time the screen returns to
			// the front.
			Reload ();
		}

		protected virtual string RenderHtmlPage ()
		{
			return string.Empty;
		}

		public void Reload ()
		{
			var url = GetUrl ();

			if (string.IsNullOrEmpty (url) == true) {
				var path = System.IO.Path.Combine (CacheDir.AbsolutePath, GetTemporaryName ());
				// The cache file is overwritten on each reload and then loaded as a file URL.
				File.WriteAllText (path, RenderHtmlPage (), Encoding.UTF8);
				webView.LoadUrl (new Java.IO.File (path).ToURL ().ToString ());
			} else {
				webView.LoadUrl (url);
			}
		}
	}
}
