// Stand-in for Android.Graphics: colours, typefaces, and bitmaps that keep the size read from a PNG or JPEG header.
using System;
using System.IO;

namespace Android.Graphics
{
	public struct Color
	{
		public byte A, R, G, B;
		public Color (int r, int g, int b) : this (r, g, b, 255) { }
		public Color (int r, int g, int b, int a) { R = (byte)r; G = (byte)g; B = (byte)b; A = (byte)a; }
		public static Color ParseColor (string s)
		{
			// Any hex length is accepted, and names such as red are not. Android takes only
			// #RRGGBB or #AARRGGBB, plus colour names. For example, "#fff" gives v = 0xFFF, which
			// is R 0, G 15, B 255 here.
			var v = Convert.ToUInt32 (s.TrimStart ('#'), 16);
			return s.Length <= 7 ? new Color ((int)(v >> 16) & 255, (int)(v >> 8) & 255, (int)v & 255) : new Color ((int)(v >> 16) & 255, (int)(v >> 8) & 255, (int)v & 255, (int)(v >> 24) & 255);
		}
		public static Color White => new Color (255, 255, 255);
		public static Color Black => new Color (0, 0, 0);
		public static Color Gray => new Color (136, 136, 136);
		public static Color Rgb (int red, int green, int blue) => new Color (red, green, blue);
		public static Color Transparent => new Color (0, 0, 0, 0);
		public override string ToString () => string.Format ("#{0:x2}{1:x2}{2:x2}{3:x2}", A, R, G, B);
	}

	public enum TypefaceStyle { Normal = 0, Bold = 1, Italic = 2, BoldItalic = 3 }

	public class Typeface : Java.Lang.Object
	{
		public string Name { get; private set; }
		public static Typeface Create (string familyName, TypefaceStyle style) => new Typeface { Name = familyName + (style == TypefaceStyle.Normal ? "" : "-" + style.ToString ().ToLowerInvariant ()) };
		public static Typeface DefaultBold { get; } = new Typeface { Name = "default-bold" };
		public static Typeface CreateFromAsset (Content.Res.AssetManager mgr, string path)
		{
			mgr.Open (path).Dispose ();
			return new Typeface { Name = path };
		}
	}

	public class RectF : Java.Lang.Object
	{
		public float Left, Top, Right, Bottom;
		public RectF () { }
		public RectF (float left, float top, float right, float bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
		public float CenterX () => (Left + Right) / 2;
		public float CenterY () => (Top + Bottom) / 2;
		public float Width () => Right - Left;
		public float Height () => Bottom - Top;
	}

	public class Bitmap : Java.Lang.Object
	{
		public int Width { get; internal set; }
		public int Height { get; internal set; }
		public void Recycle () { }
	}

	public static class BitmapFactory
	{
		public class Options : Java.Lang.Object
		{
			public bool InJustDecodeBounds { get; set; }
			public int InSampleSize { get; set; } = 1;
			public int OutWidth { get; set; } = -1;
			public int OutHeight { get; set; } = -1;
		}

		/// <summary>Width and height from a PNG or JPEG header; null for data that is no image.</summary>
		static Bitmap decode (byte[] d, Options o)
		{
			int w = -1, h = -1;
			if (d.Length > 24 && d [0] == 0x89 && d [1] == 'P' && d [2] == 'N' && d [3] == 'G') {
				w = (d [16] << 24) | (d [17] << 16) | (d [18] << 8) | d [19];
				h = (d [20] << 24) | (d [21] << 16) | (d [22] << 8) | d [23];
			} else if (d.Length > 4 && d [0] == 0xFF && d [1] == 0xD8) {
				for (int i = 2; i + 9 < d.Length;) {
					if (d [i] != 0xFF) { i++; continue; }
					int marker = d [i + 1], len = (d [i + 2] << 8) | d [i + 3];
					if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC) {
						h = (d [i + 5] << 8) | d [i + 6];
						w = (d [i + 7] << 8) | d [i + 8];
						break;
					}
					i += 2 + len;
				}
			}
			// Any format other than PNG or JPEG gives null here, though Android also decodes GIF,
			// WebP and BMP. Only the size is read, never pixels.
			if (w <= 0 || h <= 0)
				return null;
			// Divides by the sample size as given, whereas Android rounds it down to a power of
			// two. A size of 3 acts as 2 there but as 3 here.
			var sample = Math.Max (1, o?.InSampleSize ?? 1);
			if (o != null) { o.OutWidth = w / sample; o.OutHeight = h / sample; }
			return o != null && o.InJustDecodeBounds ? null : new Bitmap { Width = w / sample, Height = h / sample };
		}

		public static Bitmap DecodeStream (Stream s) => DecodeStream (s, null, null);
		public static Bitmap DecodeStream (Stream s, RectF padding, Options o)
		{
			if (s == null)
				return null;
			var ms = new MemoryStream ();
			s.CopyTo (ms);
			return decode (ms.ToArray (), o);
		}
		public static Bitmap DecodeFile (string path) => DecodeFile (path, null);
		public static Bitmap DecodeFile (string path, Options o) => File.Exists (path) ? decode (File.ReadAllBytes (path), o) : null;
	}
}

namespace Android.Graphics.Drawables
{
	public class Drawable : Java.Lang.Object
	{
		public string Name { get; set; }
		public virtual int IntrinsicWidth => -1;
		public static Drawable CreateFromPath (string pathName)
		{
			var bitmap = BitmapFactory.DecodeFile (pathName);
			return bitmap == null ? null : new BitmapDrawable (bitmap) { Name = System.IO.Path.GetFileName (pathName) };
		}
		public virtual int IntrinsicHeight => -1;
	}

	public class BitmapDrawable : Drawable
	{
		public BitmapDrawable (Bitmap bitmap) { Bitmap = bitmap; }
		public BitmapDrawable (Content.Res.Resources res, Bitmap bitmap) : this (bitmap) { }
		public Bitmap Bitmap { get; }
		public override int IntrinsicWidth => Bitmap?.Width ?? -1;
		public override int IntrinsicHeight => Bitmap?.Height ?? -1;
	}
}

namespace Android.Net
{
	public class Uri : Java.Lang.Object
	{
		readonly string _s;
		Uri (string s) { _s = s; }
		public static Uri Parse (string s) => new Uri (s);
		public string Scheme => _s.Contains (':') ? _s.Substring (0, _s.IndexOf (':')) : null;
		public override string ToString () => _s;
	}

	public enum ConnectivityType { Mobile = 0, Wifi = 1 }

	public class NetworkInfo : Java.Lang.Object
	{
		public enum State { Connected, Disconnected }
		readonly State _state;
		internal NetworkInfo (State state) { _state = state; }
		public bool IsConnected => _state == State.Connected;
		public State GetState () => _state;
	}

	/// <summary>The phone is on Wi-Fi.</summary>
	public class ConnectivityManager : Java.Lang.Object
	{
		public NetworkInfo ActiveNetworkInfo => new NetworkInfo (NetworkInfo.State.Connected);
		public NetworkInfo GetNetworkInfo (ConnectivityType type) => new NetworkInfo (type == ConnectivityType.Wifi ? NetworkInfo.State.Connected : NetworkInfo.State.Disconnected);
	}
}
