// Stand-in for Android.Webkit: a WebView that loads a file or a URL; its text (with each link's
// address) is what the screen shows, and it asks its WebViewClient before following a link.
using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using Android.Content;

namespace Android.Webkit
{
	public enum ClientError { Unknown = -1, FileNotFound = -14 }

	public class WebSettings : Java.Lang.Object
	{
		public bool JavaScriptEnabled { get; set; }
		public bool DatabaseEnabled { get; set; }
		public bool DomStorageEnabled { get; set; }
		public bool GeolocationEnabled { get; private set; }
		public void SetGeolocationEnabled (bool flag) => GeolocationEnabled = flag;
	}

	public class WebChromeClient : Java.Lang.Object { }

	public class WebViewClient : Java.Lang.Object
	{
		public virtual bool ShouldOverrideUrlLoading (WebView view, string url) => false;
		public virtual void OnPageStarted (WebView view, string url, Graphics.Bitmap favicon) { }
		public virtual void OnPageFinished (WebView view, string url) { }
		public virtual void OnReceivedError (WebView view, ClientError errorCode, string description, string failingUrl) { }
	}

	public class WebView : Views.ViewGroup
	{
		WebViewClient _client = new WebViewClient ();

		public WebView (Context context) : base (context) { }

		public WebSettings Settings { get; } = new WebSettings ();
		public string Url { get; private set; }
		/// <summary>The page as text, links as "text [address]".</summary>
		public string Text { get; private set; } = "";

		public void SetWebViewClient (WebViewClient client) => _client = client;
		/// <summary>
		/// The client is dropped here; Android's WebView keeps it and calls it back, for example
		/// for progress and JavaScript dialogs.
		/// </summary>
		public void SetWebChromeClient (WebChromeClient client) { }

		/// <summary>
		/// Loads synchronously: the page is read and both page callbacks run before LoadUrl
		/// returns, while Android's WebView loads in the background and calls the client later.
		/// </summary>
		public void LoadUrl (string url)
		{
			Url = url;
			_client.OnPageStarted (this, url, null);
			try {
				var html = url.StartsWith ("file:") ? File.ReadAllText ("/" + url.Substring (5).TrimStart ('/')) : new WebClient ().DownloadString (url);
				Text = toText (html);
			} catch (Exception e) {
				Text = "";
				Util.Log.Error ("WebView", url + ": " + e.Message);
				_client.OnReceivedError (this, url.StartsWith ("file:") ? ClientError.FileNotFound : ClientError.Unknown, e.Message, url);
				return;
			}
			_client.OnPageFinished (this, url);
		}

		/// <summary>A tap on a link: the client may take it, else the page follows it.</summary>
		public void FollowLink (string url)
		{
			if (!_client.ShouldOverrideUrlLoading (this, url))
				LoadUrl (url);
		}

		static string toText (string html)
		{
			// Scripts are stripped and never run, whatever JavaScriptEnabled says, unlike Android,
			// where enabled JavaScript runs.
			html = Regex.Replace (html, @"<(script|style)[^>]*>.*?</\1>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
			html = Regex.Replace (html, @"<a\s[^>]*href\s*=\s*[""']([^""']*)[""'][^>]*>(.*?)</a>", "$2 [$1]", RegexOptions.Singleline | RegexOptions.IgnoreCase);
			html = Regex.Replace (html, @"<[^>]+>", " ");
			return Regex.Replace (WebUtility.HtmlDecode (html), @"\s+", " ").Trim ();
		}
	}
}

namespace Android.Views
{
	[Flags]
	public enum WindowManagerFlags { Fullscreen = 1024 }

	public class Window : Java.Lang.Object
	{
		readonly App.Activity _activity;
		internal Window (App.Activity activity) { _activity = activity; }
		/// <summary>The window's root view: the activity's content.</summary>
		public View DecorView => _activity.ContentView;
		public WindowManagerFlags Flags { get; private set; }
		public void AddFlags (WindowManagerFlags flags) => Flags |= flags;
		public void ClearFlags (WindowManagerFlags flags) => Flags &= ~flags;
	}
}

namespace Android
{
	/// <summary>The platform's own resources.</summary>
	public static class Resource
	{
		public static class Drawable
		{
			public const int IcDialogAlert = 17301543;
		}
	}
}
