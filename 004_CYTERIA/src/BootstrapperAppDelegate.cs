using System;
using CYTERIA.NavigationSystem;
using Android.OS;
using Android.Runtime;

namespace CYTERIA {

	/// <summary>
	/// Astrazione del bootstrapper. Una classe che la eredita e ha l'attributo [Application] ed è all'interno del progetto dell'applicazione,
	/// viene creata automaticamente da framework e utilizzata per la configurazione iocc, per il bootstrapper, etc
	/// </summary>
	public abstract class BootstrapperAppDelegate : AppDelegate {
		/// <summary>
		/// Metodo da implementare che viene chiamato all'avvio dell'applicazione e al suo interno DEVE essere effetuata TUTTA la configurazione di bootstrap dell'applicazione.
		/// </summary>
		/// <param name="container">Container dell'IOC interno</param>
		public abstract void Bootstrap(Container container, Bundle bundle);

		/// <summary>
		/// Metodo da implementare che viene chiamato all'avvio dell'applicazione e al suo interno NON DEVE essere effetuata TUTTA la configurazione generale ma SOLO quella relativa al navigatore
		/// </summary>
		/// <param name="container">Container.</param>
		public abstract void Configure(Container container);

		/// <summary>
		/// Codici delle lingue supportate dall'applicazione
		/// </summary>
		public string[] SupportedLanguagesCodes = null;

		/// <summary>
		/// Pattern dell'url della risorsa contenente il dizionario della lingua residente nel bundle. Se valorizzato è necessario che contenga lo "$" che verrà sostituito dal codice della lingua. Se ad esempio viene impostato a: "Languages/strings_$.json" verrà recuperato come file del bundle "Languages/strings_it.json" se la lingua dovesse essere impostata a "it"
		/// </summary>
		public string BundleLanguageDictPattern = "";

		/// <summary>
		/// Pattern dell'url da caricare per il dizionario della lopingua. '$' viene sostituito dal codice. Es: "live.it/strings_$.json"
		/// </summary>
		public string RemoteLanguageUrlPattern = null;

		/// <summary>
		/// Codice della lopingua di default.
		/// </summary>
		public string DefaultLanguageCode = "en";

		protected BootstrapperAppDelegate () {
		}

		/// <summary>
		/// Runs the bootstrap on the default IOC container and notifies the launch to the application events manager
		/// </summary>
		public override sealed void FinishedConfiguringAndLaunching (Bundle bundle) {
			// Bootstrap runs before the launch notification, so listeners registered during
			// Bootstrap already receive OnLaunch.
			Bootstrap(Container.Default, bundle);

			// Throws at this point if no IApplicationEventsManager was registered, which is
			// normally done in BootstrapperApplicationManager.OnCreate.
			var eventManager = CYTERIA.NavigationSystem.Container.Default.Resolve<IApplicationEventsManager>();
			eventManager.NotifyLaunch(new System.Collections.Generic.Dictionary<string, object>{
				{ "bundle", bundle }
			});
		}

		/// <summary>
		/// In questo metodo viene fatta la configurazione necessaria e le registrazioni 'automatiche' delle  ViewTypes all'interno del progetto.
		/// </summary>
		/// <param name="container">Container.</param>
		/// <param name="autoRegisterViewTypesInThisAssembly">Se true, all'uscita del metodo, tutte le ViewTypes del progetto verranno registrate nel container di Inversion of Control Configuration</param>
		public override sealed void Configure (Container container, ref bool autoRegisterViewTypesInThisAssembly) {
			// Forced to true, so derived classes cannot turn off automatic view-type registration.
			autoRegisterViewTypesInThisAssembly = true;
			// Checked before the derived Configure, so a missing manager fails fast with an
			// explanatory message.
			ensureApplicationEventsManager(container);
			Configure(container);
			// Plugins are registered after the app's own Configure, so the language fields must
			// already be set when this runs.
			registerAllPlugins(container);
		}

		/// <summary>
		/// Asssicura che nel container sia registrato Tipo su IApplicationEventsManager e che quindi ci sia una shell 
		/// </summary>
		/// <param name="container">Container dove verificare la cardinalità della registrazione</param>
		protected virtual void ensureApplicationEventsManager(Container container) {
			if (!container.IsRegistered<IApplicationEventsManager>()) {
				throw new Exception ("E' necessario inserire una classe che eredita da CYTERIA.BootstrapperApplicationManager marcata con attributo [Application] all'interno del progetto");
			}
		}

		/// <summary>
		/// Esegue la configurazione/registrazione di tutte le librerie ereditanti da <see cref="IPackage"/>
		/// </summary>
		/// <param name="container">Container.</param>
		protected virtual void registerAllPlugins(Container container) {
			// The language settings are read here, once. Changing them later has no effect on the
			// packages.
			BasicServices.RegisterAllPackagesAndConfigure (container, SupportedLanguagesCodes, BundleLanguageDictPattern, RemoteLanguageUrlPattern, DefaultLanguageCode); 
			ReflectionUtils.RegisterAssemblyPlugins(this.GetType().Assembly, container); //registro le plugin dell'assembly
		}
	}
}
