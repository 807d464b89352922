using System;
using System.IO;
using System.Threading.Tasks;
using Android.Graphics;
using Android.Graphics.Drawables;
using CYTERIA;

namespace CYTERIA
{
	/// <summary>
	/// Helper di comodo per caricare le immagini con cache dopo averle caricate via web. Usa il modulo NavigationSystem e il suo container di Dependency Injection
	/// per risolvere <see cref="T:CYTERIA.IFileSystemService"/> e <see cref="T:CYTERIA.IWebDataContainer"/>
	/// </summary>
	public class ImageLoader
	{

		public ImageLoader ()
		{
		}

		/// <summary>
		/// Cached on first use and kept for the process lifetime, so later changes to the
		/// container's registrations are not picked up.
		/// </summary>
		static IFileSystemService _fs;
		static IWebDataContainer _web;

		/// <summary>
		/// Restituisce l'isnstanza di IFileSystemService usata
		/// </summary>
		/// <value>The fs.</value>
		static IFileSystemService fs
		{
			get
			{ 
				// Resolved lazily so the container only has to be configured before the first
				// image load, not when the class is loaded.
				return _fs ?? (_fs = NavigationSystem.Container.Default.Resolve<IFileSystemService>());
			}
		}

		/// <summary>
		/// Restituisce l'istanza di IWebDataContainer
		/// </summary>
		/// <value>The web.</value>
		static IWebDataContainer web {
			get { return _web ?? (_web = NavigationSystem.Container.Default.Resolve<IWebDataContainer>()); }
		}

		/// <summary>
		/// Carica l'immagine dalla cache, se non è stata ancora caricata usa prima <see cref="M:CYTERIA.ImageLoader.LoadImageFromUrlOrBundleAsync(System.String,System.Int32,System.Int32,System.Boolean)"/>
		/// </summary>
		/// <returns>The image from cache or URL or bundle async.</returns>
		/// <param name="url">URL.</param>
		/// <param name="resID">Res identifier.</param>
		/// <param name="maxSize">Max size.</param>
		public static async Task<Drawable> LoadImageFromCacheOrUrlOrBundleAsync(string url, int resID, int maxSize = 2048)
		{
			Drawable res;
			// A cached file is decoded straight from disk; otherwise the download path runs with
			// usecached set to false.
			if (web.IsFileCached(url))
			{
				using (var fileStream = File.OpenRead(web.GetFilePath(url)))
				{

					// We first get the size of the image
					BitmapFactory.Options o2 = new BitmapFactory.Options ();
					// A bounds-only decode fills OutWidth and OutHeight without allocating pixels,
					// so the real size is known before choosing a sample factor.
					o2.InJustDecodeBounds = true;
					BitmapFactory.Options o = o2;

					// This read moves the stream forward, which is why the position is reset
					// before the second decode.
					BitmapFactory.DecodeStream (fileStream, null, o);

					//Now that we know the size of the image we calculate what the sample size
					//should be
					int sample = 1;

					//We want the image to fit into a square whos size is maxSize by maxSize
					while(o.OutWidth / 
						sample > maxSize || o.OutHeight / sample > maxSize)
						sample *= 2;

					//We reset the stream so we can re-read it
					fileStream.Position = 0;

					//We now re-decode out stream with our new BitmapFactory.Options that 
					//contains the sample size.
					using (var bitmap = BitmapFactory.DecodeStream(fileStream, null, new BitmapFactory.Options { InSampleSize = sample }))
					{
						// The bitmap is scaled by the smallest power of two, the only factors
						// Android applies, that makes both sides fit within maxSize. For example,
						// 5000x3000 with maxSize 2048 gives sample 4 (1250x750).
						var drawable = new BitmapDrawable(bitmap);
						res = drawable;
					}
				}
			}
			else
				res = await LoadImageFromUrlOrBundleAsync(url, resID, maxSize, false);
			return res;
		}



		/// <summary>
		/// Carica un'immagine da un url oppure dalle risorse del bundle. Se la <paramref name="url"/> è valorizzata carica l'immagine via web
		/// e in caso di errore carica dal bundle, altrimenti cerca direttamente dal bundle
		/// </summary>
		/// <param name="url">URL.</param>
		/// <param name="maxSize">Dimensione massima della larghezza e dell' alterzza</param>
		/// <param name="usecached">Parametro passato a <see cref="IWebDataContainer.GetAsync"/></param>
		public static async Task<Drawable> LoadImageFromUrlOrBundleAsync(string url, int resID, int maxSize = 2048, bool usecached = false)
		{
			Drawable res;
			System.IO.Stream i;
			// A null, empty or whitespace url goes straight to the bundled resource resID.
			if (string.IsNullOrWhiteSpace (url)) //imposto l'immagine dal bundle
				i = await fs.OpenBundleFileAsync (resID);
			else //imposto l'immagine dall'url oppure dal bundle su fallimento
			{
				// Any exception from the download, whatever its kind, falls back to the bundled
				// image. Errors from the fallback itself still propagate.
				try
				{
					i = await web.GetAsync(url, usecached);
				}
				catch
				{
					url = ""; //nel caso di errore imposto l'immagine di fallback del bundle
					i = await fs.OpenBundleFileAsync (resID);
				}
			}

			// We first get the size of the image
			BitmapFactory.Options o2 = new BitmapFactory.Options ();
			o2.InJustDecodeBounds = true;
			BitmapFactory.Options o = o2;

			// Both decodes read the same stream, so the stream returned by GetAsync or
			// OpenBundleFileAsync must be seekable for the reset to Position 0 to work.
			BitmapFactory.DecodeStream (i, null, o);

			//Now that we know the size of the image we calculate what the sample size
			//should be
			int sample = 1;

			//We want the image to fit into a square whos size is maxSize by maxSize
			while(o.OutWidth / 
				sample > maxSize || o.OutHeight / sample > maxSize)
				sample *= 2;

			//We reset the stream so we can re-read it
			i.Position = 0;

			//We now re-decode out stream with our new BitmapFactory.Options that 
			//contains the sample size.
			using (var bitmap = BitmapFactory.DecodeStream(i, null, new BitmapFactory.Options { InSampleSize = sample }))
			{
				var drawable = new BitmapDrawable(bitmap);
				res = drawable;
			}
			i.Dispose ();
			return res;
		}


		/// <summary>
		/// Idem come <see cref="M:CYTERIA.ImageLoader.LoadImageFromUrlOrBundleAsync(System.String,System.Int32,System.Int32,System.Boolean)"/> ignorando la cache
		/// </summary>
		/// <returns>The image from URL or bundle async.</returns>
		/// <param name="url">URL.</param>
		/// <param name="bundlePath">Bundle path.</param>
		/// <param name="maxSize">Max size.</param>
		public static async Task<Drawable> LoadImageFromUrlOrBundleAsync(string url, string bundlePath, int maxSize = 2048)
		{
			Drawable res;
			System.IO.Stream i;
			// Same flow as the resID overload, but the bundle file is opened synchronously by path
			// and the cache is never used.
			if (string.IsNullOrWhiteSpace (url)) //imposto l'immagine dal bundle
				i = fs.OpenBundleFile (bundlePath);
			else //imposto l'immagine dall'url oppure dal bundle su fallimento
			{
				try
				{
					// usecached is always false here.
					i = await web.GetAsync(url, false);
				}
				catch
				{
					url = ""; //nel caso di errore imposto l'immagine di fallback del bundle
					i = fs.OpenBundleFile (bundlePath);
				}
			}

			// We first get the size of the image
			BitmapFactory.Options o2 = new BitmapFactory.Options ();
			o2.InJustDecodeBounds = true;
			BitmapFactory.Options o = o2;

			BitmapFactory.DecodeStream (i, null, o);

			//Now that we know the size of the image we calculate what the sample size
			//should be
			int sample = 1;

			//We want the image to fit into a square whos size is maxSize by maxSize
			while(o.OutWidth / 
				sample > maxSize || o.OutHeight / sample > maxSize)
				sample *= 2;

			//We reset the stream so we can re-read it
			i.Position = 0;

			//We now re-decode out stream with our new BitmapFactory.Options that 
			//contains the sample size.
			using (var bitmap = BitmapFactory.DecodeStream(i, null, new BitmapFactory.Options { InSampleSize = sample }))
			{
				var drawable = new BitmapDrawable(bitmap);
				res = drawable;
			}
			i.Dispose ();
			return res;
		}
	}
}
