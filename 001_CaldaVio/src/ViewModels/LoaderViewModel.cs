/*
 * Drives the start-up screen. On the first Appear it runs Initialize, which checks app integrity
 * on a worker thread, initializes the catalog, starts a database update in the background and
 * navigates to /test. Every Appear with a non-empty Language also applies that language code and
 * registers push notifications again.
 */
using System;

using CYTERIA.NavigationSystem;
using CaldaVio.DL;
using System.Threading.Tasks;
using CYTERIA.Rx;
using Newtonsoft.Json.Linq;

namespace CaldaVio.ViewModels
{
    public class LoaderViewModel : CYTERIA.NavigationSystem.ViewModel
    {
        string language = null;

        bool firstAppear = true;

        public LoaderViewModel()
        {
        }

        public INavigationService Nav{get;set;}

        public IAppIntegrity AI { get; set; }

        public Container Container { get; set; }
        public CYTERIA.Catalog catalog { get; set; }
        public CYTERIA.ILanguageManager Lang { get; set; }

        public async void Initialize()
        {
            await Task.Run(()=>this.AI.CheckIntegrity());
            await this.catalog.Initialize();

            var nextPage = "/test";

            // The update task is not awaited, so navigation can happen while the database is still
            // updating.
            Task.Run(() =>
            {
                AppDatabase db = this.Container.Resolve<AppDatabase>();
                db.Update();
            });


            this.Nav.NavigateTo(nextPage);
        }

        public string Language
        {
            get
            {
                return this.language;
            }
            set
            {
                this.language = value;
            }
        }

        public void Appear()
        {
            if (this.firstAppear)
            {
                // Initialize is async void, so it returns at its first await and Appear continues
                // at once. firstAppear is therefore cleared before the integrity check finishes.
                this.Initialize();
                this.firstAppear = false;
            }

            if (!String.IsNullOrEmpty(this.language))
            {
                this.Lang.SetLanguageCode(this.language);
                // The push registration carries the language, so it is made again in the new one.
                this.Container.Resolve<AL.PushNotificationService>().Initialize(this.Container.Resolve<ICurrentTopActivityService>().Activity);
            }
        }

    }

}
