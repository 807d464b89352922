/*
 * Resolves app storage paths on Android and opens files, streams and SQLite connections under
 * them. The constructor fixes two roots: UserDataPath from the Personal special folder and
 * CachePath from the context's CacheDir. ID-based cache files go under CachePath/data as <id>.dat
 * and cache databases under CachePath/databases, while user databases go under
 * UserDataPath/databases. Bundle reads come from Android assets or raw resources, and the copying
 * variants return rewound in-memory streams. Methods that take a relative path join it directly to
 * CachePath, while the ID-based ones build the path through cachefilepath.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using CYTERIA.AL;
using System.Drawing;
using SQLite;
using Path = System.IO.Path;

namespace CYTERIA.AL
{
    public class FileSystemService : IFileSystemService
    {

        protected AssetManager Assets
        {
            get
            {
                return Android.App.Application.Context.Assets;
            }
        }



        public void DeleteFromCache(string filePath)
        {
            // filePath is joined to the cache root as given, so a rooted path makes Path.Combine
            // drop the root; unlike GetCachedImageSize, no leading slash is trimmed here.
            FileInfo info = new FileInfo(Path.Combine(GetCachePath(), filePath));
            if (info.Exists) info.Delete();
        }

        public void Prepare()
        {
            
        }

        public string ReadTextFromBundle(string filePath)
        {
            using (var stream = OpenFileFromBundlePath(filePath))
            using (var streamReader = new StreamReader(stream))
            {
                return streamReader.ReadToEnd();
            }
        }

        public Stream OpenFileFromCachePath(string filepath, FileMode fm)
        {

            var f = new FileInfo(Path.Combine(GetCachePath(), filepath));
            // A missing directory is created only for modes that may write; for Open, the missing
            // file check below applies instead.
            if (f.Directory.Exists == false && fm != FileMode.Open) f.Directory.Create();

            // For FileMode.Open, a missing file returns null rather than throwing, so callers must
            // check for null.
            if (fm == FileMode.Open && !f.Exists) return null;

            return new FileStream(f.FullName, fm);
        }

        public Stream OpenFileFromCache(string fileID)
        {

            // Opens the .dat file under data that StoreFileToCache wrote.
            var f = new FileInfo(cachefilepath(fileID));

            if (f.Directory.Exists == false) f.Directory.Create();

            // OpenOrCreate means an uncached ID gives an empty new file instead of failing.
            return new FileStream(f.FullName, FileMode.OpenOrCreate);

        }

        public void StoreFileToCache(string fileID, Stream file)
        {
            string cachePath = cachefilepath(fileID);
            // The old file is deleted first because OpenOrCreate would otherwise keep the bytes of
            // a longer previous version beyond the new content.
            if (System.IO.File.Exists(cachePath)) System.IO.File.Delete(cachePath);
            Directory.CreateDirectory(Path.GetDirectoryName(cachePath));
            using (FileStream writeStream = new FileStream(cachePath, FileMode.OpenOrCreate))
            {
                // Copies from the source stream's current position to its end; the source stream
                // is neither rewound nor closed.
                file.CopyTo(writeStream);
                writeStream.Close();
            }
        }

        string cachefilepath(string fileID)
        {
            // For example, the ID "abc" maps to <CachePath>/data/abc.dat.
            return Path.Combine(CachePath, "data", fileID + ".dat");
        }

        string connectionPath(string connectionID)
        {
            return Path.Combine(CachePath, "databases", connectionID + ".sqlite");
        }

        string userConnectionPath(string connectionID)
        {
            return Path.Combine(UserDataPath, "databases", connectionID + ".sqlite");
        }

        public bool IsFileCached(string fileID)
        {
            return  System.IO.File.Exists(cachefilepath(fileID));
        }

        public SQLiteConnection OpenCacheDBConnection(string connectionID)
        {
            FileInfo info = new FileInfo(connectionPath(connectionID));
            if (info.Directory.Exists == false) info.Directory.Create();
            // The parent directory is created first so that SQLite can create the database file if
            // it does not exist.
            return new SQLiteConnection(info.FullName, false);
        }

        public SQLiteConnection OpenUserDBConnection(string connectionID)
        {
            FileInfo info = new FileInfo(userConnectionPath(connectionID));
            if (info.Directory.Exists == false) info.Directory.Create();
            return new SQLiteConnection(info.FullName, false);
        }

        public void DeleteFileCacheID(string fileID)
        {
            if (IsFileCached(fileID))
            {
                System.IO.File.Delete(cachefilepath(fileID));
            }
        }

        public string GetCachePath()
        {
            return CachePath;
        }

        public string GetUserDataPath()
        {
            return UserDataPath;
        }

        public Stream OpenFileFromBundlePath(string filePath)
        {
            // Asset names are relative, so "/img/a.png" is opened as "img/a.png".
            return this.Assets.Open(filePath.TrimStart(new[] { '/' }));
        }

        public Stream OpenBundleFile(string filePath)
        {
            var copy = new MemoryStream();
            using (var stream = OpenFileFromBundlePath(filePath))
                stream.CopyTo(copy);
            // The copy is rewound so the caller reads from the start; the asset stream itself is
            // already closed.
            copy.Position = 0;
            return copy;
        }

        public async System.Threading.Tasks.Task<Stream> OpenBundleFileAsync(int resID)
        {
            var copy = new MemoryStream();
            using (var stream = Android.App.Application.Context.Resources.OpenRawResource(resID))
                await stream.CopyToAsync(copy);
            copy.Position = 0;
            // Same pattern as OpenBundleFile, but it reads a raw resource by ID and copies
            // asynchronously.
            return copy;
        }

        public FileSystemService()
        {
            UserDataPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            CachePath = Android.App.Application.Context.CacheDir.AbsolutePath;
        }

        /// <summary>
        /// Gets or sets the user data path.
        /// This is a path whose contents shouldn't be removed by the OS even if the device is under memory pressure.
        /// This path should be still be wiped out when a user uninstalls the app..
        /// </summary>
        /// <value>The user data path.</value>
        public string UserDataPath { get; protected set; }

        /// <summary>
        /// Gets or sets the cache path.
        /// This is a path that contains application data not critical for the application functioning and
        /// could be removed by the OS in case the device is under memory pressure.
        /// The application is responsible of cleanin up this path.
        /// </summary>
        /// <value>The cache path.</value>
        public string CachePath { get; protected set; }

        public Size GetCachedImageSize(string cachePath)
        {

            var opts = new BitmapFactory.Options();
            opts.InJustDecodeBounds = true;
            // InJustDecodeBounds makes DecodeFile fill only the size fields without loading
            // pixels, and the leading slash is trimmed so the path stays under CachePath.
            BitmapFactory.DecodeFile(Path.Combine(CachePath, cachePath.TrimStart(new[] { '/' })), opts);
            return new Size(opts.OutWidth, opts.OutHeight);
        }

    }
}
