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

        string GetCacheRelativeFilePath(string url);

        bool IsFileCached(string url);

        string GetFilePath(string url);

        /// <summary>
        /// Clears session state so once-per-session downloads run again.
        /// </summary>
        void ResetSession();
    }
}
