/*
 * Sets Catalog's static language options, registers service implementations in the container, and
 * then subscribes Catalog to application lifecycle events. The static options must be set first,
 * because Catalog reads them when it loads its dictionaries.
 */
using CYTERIA.NavigationSystem;

namespace CYTERIA
{
    public static class BasicServices
    {

        /// <summary>
        /// Register all the classes of CYTERIA library. This method must be called at startup to load library functionalities
        /// </summary>
        public static void RegisterAllPackagesAndConfigure(Container container,string[] supportedLanguages = null, string bundleLanguageDictPattern="",string remoteLanguageDictPattern=null, string defaultLangCode="en")
		{
            // A null remote pattern reads back as an empty string, so Catalog then loads
            // dictionaries from the bundle path instead of downloading them.
            Catalog.BundleJsonDictPathPattern=bundleLanguageDictPattern;
            Catalog.RemoteJsonDictUrlPattern = remoteLanguageDictPattern;
            Catalog.DefaultLangCode = defaultLangCode;
            Catalog.LangCodes = supportedLanguages;


            container.Register<IFileSystemService, AL.FileSystemService>();
            container.Register<IAlertService, AL.AlertService>();


            container.Register<AL.DeviceManager>(true);
			
            

            container.Register<ILanguageManager, LanguageManager>();
            container.Register<Catalog>(true);


            // IApplicationEventsManager must already be registered in the container, or this
            // resolve fails.
            container.Resolve<IApplicationEventsManager>().RegisterListener(typeof(Catalog));
            
		}

	}
}
