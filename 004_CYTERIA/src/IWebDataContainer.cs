using System.Threading.Tasks;
using System.IO;

namespace CYTERIA
{

    public interface IWebDataContainer
    {
        /// <summary>
        /// Parameters are optional: a bundled fallback path and whether to download only once per
        /// session.
        /// </summary>
        Task<Stream> GetData(string url, string defaultFromBundle = null, bool downloadOncePerSession = false);

        Stream GetCachedData(string url, string defaultFromBundle = null);

        /// <summary>
        /// The content of the url as a seekable stream: the cached copy when usecached and one
        /// exists, else downloaded; throws when it cannot be had.
        /// </summary>
        Task<Stream> GetAsync(string url, bool usecached = false);

        string GetCacheRelativeFilePath(string url);

        bool IsFileCached(string url);

        string GetFilePath(string url);

        /// <summary>
        /// Clears session state so once-per-session downloads run again.
        /// </summary>
        void ResetSession();
    }
}
