/*
 * Copies bundled Android assets into local storage so they can be read as ordinary files.
 * CheckIntegrity first runs PrepareCache, which copies the templates, Images and Fonts asset
 * folders recursively into an Assets folder under the app cache and overwrites them on every run.
 * It then runs checkPrecached, which mirrors the precached asset folder into the injected
 * service's cache path but copies a file only when its .md5 companion has changed. Asset entries
 * with a dot in the name count as files, and all others as folders to descend into.
 */
using System;
using System.Collections.Generic;
using CYTERIA.NavigationSystem;
using CYTERIA;
using CYTERIA.Logging;
using System.Linq;
using Android.Content.PM;
using Android.Net;
using System.IO;
using Android.App;
using Android.Content.Res;

namespace CaldaVio.AL
{
    [Plugin]
    public class PackageManager : IAppIntegrity
    {
        protected IFileSystemService fssvc { get; set; }

        public PackageManager(IFileSystemService fs)
        {
            fssvc = fs;
        }

        /// <summary>
        /// Leading slashes are dropped because asset paths are relative. File.Create overwrites an
        /// existing destination and needs its folder to exist already.
        /// </summary>
        public void CopyFromAssets(string assetsPath, string destinationPath)
        {
            assetsPath = assetsPath.TrimStart('/');
            using (var streamAsset = global::Android.App.Application.Context.Assets.Open(assetsPath))
                using (Stream outputStream = File.Create(destinationPath))
            {
                streamAsset.CopyTo(outputStream);
            }
        }

        void CopyAssetsFolderToCache(string folder)
        {
            folder = folder.TrimStart('/');
            var assetFolder = global::Android.App.Application.Context.Assets.List(folder);
            var outFolder = Path.Combine(global::Android.App.Application.Context.CacheDir.AbsolutePath, "Assets");

            if (!Directory.Exists(Path.Combine(outFolder, folder)))                
                Directory.CreateDirectory(Path.Combine(outFolder, folder));

            foreach (string file in assetFolder)
            {
                // Example: listing templates yields base.html and mail, so base.html is copied and
                // mail is recursed into as templates/mail.
                if (file.Contains("."))
                    CopyFromAssets(Path.Combine(folder, file), Path.Combine(outFolder, folder, file));
                else
                    CopyAssetsFolderToCache(Path.Combine(folder, file));
            }
        }

        public void PrepareCache()
        {
            CopyAssetsFolderToCache("templates");
            CopyAssetsFolderToCache("Images");
            CopyAssetsFolderToCache("Fonts");
        }

        private void checkPrecached()
        {
            var src = "precached";
            var destination = new DirectoryInfo(fssvc.GetCachePath());
            checkPrecachedDir(src, destination);
        }           

        public AssetManager AM { get { return global::Android.App.Application.Context.Assets; } }

        private void checkPrecachedDir(string precachedDir, DirectoryInfo destinationDir, string root = null)
        {
            string newRoot = precachedDir;
            // newRoot is the asset path of this level. Called with dir img under root precached,
            // it becomes precached/img.
            if (!string.IsNullOrEmpty(root)) newRoot = Path.Combine(Path.Combine(root, precachedDir));
            if (!destinationDir.Exists) destinationDir.Create();

            //il aggiunto il ToList per bloccare l'indicizzatore sul AssetManager
            AM.List(newRoot).Where((item) => item.Contains(".")).ToList().ForEach((file) =>
            {
                checkPrecachedFile(Path.Combine(newRoot, file), destinationDir);
            });
            // Subfolders are walked after this level's files, each with a matching subfolder of
            // destinationDir and this level's asset path as root.
            AM.List(newRoot).Where((item) => !item.Contains(".")).ToList().ForEach((dir) =>
            {
                checkPrecachedDir(dir, new DirectoryInfo(Path.Combine(destinationDir.FullName, dir)), newRoot);
            });
        }

        private string assetReadAllText(string file)
        {
            file = file.TrimStart('/');
            using (Stream md5 = AM.Open(file))
            using (StreamReader reader = new StreamReader(md5))
                return reader.ReadToEnd();
        }

        private void checkPrecachedFile(string file, DirectoryInfo destinationDir)
        {
            file = file.TrimStart('/');
            var source = new FileInfo(file);
            // The .md5 entries are skipped here because each one is copied together with the file
            // it belongs to.
            if (source.Extension != ".md5") 
            {
                var md5source = new FileInfo(source.FullName + ".md5");
                var md5dest = new FileInfo(Path.Combine(destinationDir.FullName, source.Name + ".md5"));
                var fdest = new FileInfo(Path.Combine(destinationDir.FullName, source.Name));
                // A copy happens when the file or its hash copy is missing on disk, or when the
                // trimmed hash text in the assets differs from the one on disk. For example,
                // a.json.md5 holding the same hash in both places leaves a.json untouched.
                if (!fdest.Exists || !md5dest.Exists || !md5dest.Exists || assetReadAllText(md5source.FullName).Trim() != File.ReadAllText(md5dest.FullName).Trim())
                {
                    // Old copies are removed first, and the hash is written after the data file.
                    // If the data copy fails, no hash lands on disk, so the next run copies again.
                    if (md5dest.Exists) md5dest.Delete();
                    if (fdest.Exists) fdest.Delete();    
                    CopyFromAssets(source.FullName, fdest.FullName);
                    CopyFromAssets(md5source.FullName, md5dest.FullName);
                    Log.Debug(this, "Copiato file {0} da precached", file);
                }
            }
            
        }

        public void CheckIntegrity()
        {
            PrepareCache();
            checkPrecached();
            Log.Info(this, "integrity checked: assets in {0}", fssvc.GetCachePath());
        }
    }
}
