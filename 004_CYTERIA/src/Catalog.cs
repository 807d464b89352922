using CYTERIA.Logging;
using CYTERIA.NavigationSystem;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.IO;

namespace CYTERIA
{
    /// <summary>
    /// Classe per il supporto multilingua
    /// </summary>
    public class Catalog : IApplicationEventsListener
    {
        public static string[] LangCodes
        {
            // A null value is replaced with an empty array on first read, so callers can enumerate
            // this without a null check.
            get{ return langCodes ?? (langCodes = new string[] { }); }
            set{ langCodes = value;}
        }

        static string[] langCodes = null;

        /// <summary>
        /// Url pattern where to download json file dictionaries
        /// </summary>
        public static string RemoteJsonDictUrlPattern { get { return remoteJsonDictUrlPattern ?? ""; } set { remoteJsonDictUrlPattern = value; } }

        static string remoteJsonDictUrlPattern = "";

        /// <summary>
        /// Path pattern where to read from bundle json file dictionaries
        /// </summary>
        public static string BundleJsonDictPathPattern { get { return bundleJsonDictPathPattern ?? ""; } set { bundleJsonDictPathPattern = value; } }

        /// <summary>
        /// Each pattern is passed to string.Format with the language code, so "dict_{0}.json" with
        /// "it" gives "dict_it.json".
        /// </summary>
        static string bundleJsonDictPathPattern = "dict_{0}.json";
        /// <summary>
        /// Default language code
        /// </summary>
        public static string DefaultLangCode { get { return defaultLangCode ?? "en"; } set { defaultLangCode = value; } }
        static string defaultLangCode = "en";

       
        string _currentLang;

        Container container { get; set; }

        private ILanguageManager langMan { get; set; }

        private IWebDataContainer _web;
        private IWebDataContainer Web
        {
            get
            {
                return _web ?? (_web = container.Resolve<IWebDataContainer>());
            }
        }

        private readonly object dataLock = new object();
        private readonly SemaphoreSlim initLock = new SemaphoreSlim(1);

        static Catalog _staticInstance = null;

        public Catalog(Container c,ILanguageManager lang)
        {
            langMan = lang;
            container = c;
            // The most recently built instance is the one used by the static L helper.
            _staticInstance = this;
        }

        /// <summary>
        /// This is async void, so an exception thrown by Initialize is not returned to the event
        /// source.
        /// </summary>
        public async void OnLaunch(System.Collections.Generic.Dictionary<string, object> info)
        {
            await Initialize();
        }

        /// <summary>
        /// Dictionary with loaded labels
        /// </summary>
        SortedDictionary<string, string> _catalog = new SortedDictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

        

        /// <summary>
        /// Initializes the dictionaries
        /// </summary>
        /// <returns></returns>
        public async Task Initialize()
        {
            // One Initialize at a time; a semaphore, since the downloads may resume on another
            // thread. An exception from inside the try is swallowed, so Release is still reached.
            await initLock.WaitAsync();
            try
            {
                if (LangCodes != null && !string.IsNullOrEmpty(RemoteJsonDictUrlPattern) && Web != null)
                {
                    // Tries to download the lang files if required
                    foreach (var lang in LangCodes)
                    {
                        var uri = string.Format(RemoteJsonDictUrlPattern, lang);
                        // Each download is only used to fill the web cache. The stream is closed
                        // without being read, and SwitchLang reads the cached copy later.
                        using (var stream = await Web.GetData(uri))
                        {
                            if (stream != null) stream.Close();
                        }
                    }
                }
            }
            catch
            {
            }
            initLock.Release();
            // This runs even if every download failed, so a cached or bundled dictionary can still
            // be loaded.
            SwitchLang(langMan.GetLangCode());
        }
        /// <summary>
        /// Gets the label for a key, if not exists it returns the key itself
        /// </summary>
        /// <returns>The label.</returns>
        /// <param name="key">Key</param>
        /// <param name="args">Arguments to apply if label contains string.format type patterns like {0}, {1}..</param>
        public  string getLabel(string key,params object[] args)
        {
            // The dictionary is reloaded on demand whenever the stored language has changed since
            // the last load.
            if (_currentLang != langMan.GetLangCode()) SwitchLang(langMan.GetLangCode());

            // Read under the lock that SwitchLang holds while it replaces the dictionary.
            lock (dataLock)
            {
                // Missing keys come back unchanged, which makes an untranslated key visible in the
                // UI.
                if (!_catalog.ContainsKey(key)) return key;
                else
                    if (args.Length == 0)
                    {
                        return _catalog[key];
                    }
                    else
                    {
                        // Arguments are applied only when given, so a label that contains literal
                        // braces is safe to use without args.
                        return string.Format(_catalog[key], args);
                    }
            }
        }

        /// <summary>
        /// Switches the lang code.
        /// </summary>
        /// <param name="langCode">Lang code.</param>
        public void SwitchLang(string langCode)
        {
            _currentLang = langCode;
            string file;

            // When the remote pattern is empty the formatted result is empty, and the bundle
            // branch below is used instead.
            file = string.Format(RemoteJsonDictUrlPattern, langCode);
            var cachedDictionaryFile = string.Format(BundleJsonDictPathPattern, langCode);

            // Downloads file
            if (!string.IsNullOrEmpty(file))
            {
                using (var stream = Web.GetCachedData(file,cachedDictionaryFile))
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        lock (dataLock)
                        {
                            try
                            {
                                var content = reader.ReadToEnd();
                                var dict = JsonConvert.DeserializeObject<Dictionary<string, string>>(content);
                                _catalog.Clear();
                                // The new dictionary keeps the case-insensitive lookup.
                                _catalog = new SortedDictionary<string, string>(dict, StringComparer.InvariantCultureIgnoreCase);
                            }
                            catch (Exception error)
                            {
                                Log.Exception(this, error, "");
                            }
                        }
                    }
                }
            }
            else
            {
                lock (dataLock)
                {
                    try
                    {
                        var cachedContent = container.Resolve<IFileSystemService>().ReadTextFromBundle(cachedDictionaryFile);

                        if (!string.IsNullOrEmpty(cachedContent))
                        {
                            var dict = JsonConvert.DeserializeObject<Dictionary<string, string>>(cachedContent);
                            _catalog.Clear();
                            _catalog = new SortedDictionary<string, string>(dict, StringComparer.InvariantCultureIgnoreCase);
                        }
                        else
                        {
                            // If the bundle has no content, the catalog is left empty and every
                            // lookup returns its key.
                            _catalog = new SortedDictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
                        }
                    }
                    catch (Exception error)
                    {
                        Log.Exception(this, error, "");
                    }
                }
            }
            Log.Info(this, "catalog loaded: {0}, {1} labels", langCode, _catalog.Count);
        }

        /// <summary>
        /// Simple function to get a value for  a key using the static instace (useful to get readable code)
        /// </summary>
        /// <returns>The label.</returns>
        /// <param name="key">Key.</param>
        /// <param name="args">Arguments.</param>
        public static string L(string key,params object[] args)
        {
            // Falls back to the container only when no Catalog has been constructed yet.
            _staticInstance = _staticInstance??Container.Default.Resolve<Catalog>();
            return _staticInstance.getLabel(key, args);
        }


        public void OnSuspend(Dictionary<string, object> info)
        {
        }

        public async void OnResume(Dictionary<string, object> info)
        {
            await Initialize();
        }

        public void OnUserEvent(Dictionary<string, object> info)
        {
        }

        public void OnActivityStart(Android.App.Activity activity)
        {

        }

        public void OnActivityStop(Android.App.Activity activity)
        {

        }
    }
}
