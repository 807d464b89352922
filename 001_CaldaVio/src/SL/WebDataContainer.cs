/*
 * Serves web resources from a download cache kept in a webdata folder under the file-system cache
 * path, and falls back to bundled files when nothing is cached. GetData can limit downloads to
 * once per URL per session, tracked in a set that ResetSession clears.
 */
using System;
using CYTERIA;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.IO;
using Android.Graphics;
using Components.Net;

namespace CaldaVio.SL {
	[Plugin]
	public class WebDataContainer : DownloadManager, IWebDataContainer {
		#region crt & depc
		/// <summary>
		/// URLs downloaded successfully since construction or the last ResetSession; a failed
		/// download is not recorded, so the next call retries it.
		/// </summary>
		private HashSet<string> _downloadedInSession = new HashSet<string>();
		
		public WebDataContainer(IFileSystemService fs, IDeviceNetworkStatus dn) :base(Path.Combine(fs.GetCachePath(), "webdata"), 0){
			devNetStatus = dn;
			fsService = fs;
		}
		protected IDeviceNetworkStatus devNetStatus { get; set; }
		protected IFileSystemService fsService { get; set; }
		#endregion

		public async Task<Stream> GetData(string url, string defaultBundlePath, bool downloadOncePerSession = false) {
			// With no network the download is skipped, and a copy cached earlier is still
			// returned.
			if (!downloadOncePerSession || !_downloadedInSession.Contains(url)) {
				if (devNetStatus.GetNetworkStatus() != Reachability.NotReachable && await DowloadAsync(url, true)) {
					_downloadedInSession.Add(url);
				}
			}
			if (LocalCopyExists(url))
				return File.OpenRead(GetFilePath(url));
			if (!string.IsNullOrEmpty(defaultBundlePath))
				return fsService.OpenFileFromBundlePath(defaultBundlePath);
			return null;
		}

		/// <summary>
		/// A seekable copy of the url's content: the cached one when usecached and present, else
		/// downloaded again; a failed download throws.
		/// </summary>
		public async Task<Stream> GetAsync(string url, bool usecached = false) {
			if (!await DowloadAsync(url, !usecached))
				throw new IOException("download failed: " + url);
			var copy = new MemoryStream();
			using (var file = File.OpenRead(GetFilePath(url)))
				await file.CopyToAsync(copy);
			// Rewound so callers read from the start; the file itself is closed before returning.
			copy.Position = 0;
			return copy;
		}

		public Stream GetCachedData(string url, string defaultFromBundle = null) {
			if (LocalCopyExists(url))
				return File.OpenRead(GetFilePath(url));
			if (!string.IsNullOrEmpty(defaultFromBundle))
				return fsService.OpenFileFromBundlePath(defaultFromBundle);
			return null;
		}

		public string GetCacheRelativeFilePath(string url) {
			// Removes every occurrence of the cache root from the full path, leaving the part
			// below it.
			return GetFilePath(url).Replace(fsService.GetCachePath(), string.Empty);

		}

		public bool IsFileCached(string url) {
			return LocalCopyExists(url);
		}

		public void ResetSession() {
			_downloadedInSession.Clear();
		}
	}
}
