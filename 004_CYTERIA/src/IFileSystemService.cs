/*
 * Declares the app's file access: reading bundled files; storing, opening, testing and deleting
 * cached files by id or by path; opening SQLite connections to the cache and user databases; and
 * reading the dimensions of cached images.
 */
using System.IO;
using SQLite;
using System.Drawing;

namespace CYTERIA
{
    public interface IFileSystemService
    {
        void Prepare();

        string ReadTextFromBundle(string filePath);

        Stream OpenFileFromCache(string fileID);

        void StoreFileToCache(string fileID, Stream file);

        bool IsFileCached(string fileID);

        void DeleteFileCacheID(string fileID);

        SQLite.SQLiteConnection OpenCacheDBConnection(string connectionID);

        SQLite.SQLiteConnection OpenUserDBConnection(string connectionID);

        string GetCachePath();

        string GetUserDataPath();

        void DeleteFromCache(string filePath);

        Stream OpenFileFromBundlePath(string filePath);

        /// <summary>
        /// Seekable copies of a bundled file: by path, or by its drawable resource id.
        /// </summary>
        Stream OpenBundleFile(string filePath);

        System.Threading.Tasks.Task<Stream> OpenBundleFileAsync(int resID);

        /// <summary>
        /// The mode defaults to FileMode.Open, which in .NET fails when the file is missing; pass
        /// another mode to create one.
        /// </summary>
        Stream OpenFileFromCachePath(string filePath, FileMode fm = FileMode.Open);

        Size GetCachedImageSize(string cachePath);
    }
}
