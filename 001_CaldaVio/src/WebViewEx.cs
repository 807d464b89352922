/*
 * Extends WebView with delegate hooks for link loading, page completion and errors, which its own
 * WebViewClient runs. It also enables JavaScript, database and DOM storage, and geolocation. When
 * a hook is null, the client falls back to the default WebViewClient behaviour.
 */
using Android.Net;
using Android.Util;
using Android.Webkit;
using System;

using Android.Content;
using Android.Views;
using Android.Widget;

namespace CaldaVio
{
    public class WebViewEx : Android.Webkit.WebView {

        /// <summary>
        /// Returns true to let a link load; the client inverts this for ShouldOverrideUrlLoading.
        /// </summary>
        public Func<Android.Webkit.WebView, string, bool> ShouldStartLoadUrl;

        public Action<Android.Webkit.WebView, string> LoadFinished;

        public Action<Android.Webkit.WebView, string, string> LoadError;

        public WebViewExClient client;

        public WebViewEx(global::Android.Content.Context cx)
            : base(cx)
        
        {
            client = new WebViewExClient();
			SetWebViewClient (client);
			SetWebChromeClient (new WebChromeClient ());

			Settings.JavaScriptEnabled = true;
			Settings.DatabaseEnabled = true;
			Settings.DomStorageEnabled = true;
			Settings.SetGeolocationEnabled (true);
	    }

        public class WebViewExClient : WebViewClient
        {
            /// <summary>
            /// While null, page start and finish leave any loader alone.
            /// </summary>
            public ProgressBar spinner;

            public WebViewExClient()
            {
            }

            public override bool ShouldOverrideUrlLoading(Android.Webkit.WebView view, string url)
            {
                bool res = false;
                // The client expects to serve a WebViewEx; on any other view wex is null and the
                // hook check throws.
                var wex = view as WebViewEx;

                if (wex.ShouldStartLoadUrl != null) {
                    // ShouldOverrideUrlLoading returns true to stop a load. So a hook result of
                    // false, as for a navigate link in BrowserScreenActivity, gives true here and
                    // the web view stays on its page.
                    res = !wex.ShouldStartLoadUrl(view, url);
                }
                else {
                    res = base.ShouldOverrideUrlLoading(view, url);   
                }

                return res;
            }

            public override void OnPageStarted(Android.Webkit.WebView view, string url, Android.Graphics.Bitmap favicon)
            {
                // start the progress spinner
                if (spinner != null) {
                    spinner.Animate();
                    spinner.Visibility = ViewStates.Visible;
                }
                base.OnPageStarted(view, url, favicon);
            }

            public override void OnPageFinished(Android.Webkit.WebView view, string url)
            {
                var wex = view as WebViewEx;
                // When LoadFinished is set it replaces the default handling, and the spinner is
                // then left as it is.
                if (wex.LoadFinished != null) {
                    wex.LoadFinished(view, url);
                }
                else {
                    base.OnPageFinished(view, url);
                    // soon as the page is done loading make the spinner invisible
                    if (spinner != null) {
                        spinner.Visibility = ViewStates.Invisible;
                        spinner.ClearAnimation();
                    }
                }
            }

            public override void OnReceivedError(Android.Webkit.WebView view, Android.Webkit.ClientError errorCode, string description, string failingUrl)
            {
                var wex = view as WebViewEx;
                // LoadError receives the failing URL before the description, the reverse of the
                // base method's order.
                if (wex.LoadError != null) {
                    wex.LoadError(view, failingUrl, description);
                }
                else {
                    base.OnReceivedError(view, errorCode, description, failingUrl);  
                }
            }

        }
    }
}
