/*
 * Feeds the favourites screen. concretization sets FavType to offerte, offers offerte and eventi
 * as the choices, and logs a FAVORITI view. GetItems then asks FM, on a worker thread, for the
 * favourites of the current FavType. FM must be assigned before GetItems runs.
 */
using CYTERIA.NavigationSystem;
using System.Collections.Generic;
using System.Threading.Tasks;
using CaldaVio.BL;

namespace CaldaVio.ViewModels
{
    public class FavouritesViewModel : CYTERIA.NavigationSystem.ViewModel
    {
        public FavouritesViewModel()
        {
        }

        public CYTERIA.Rx.BindableProperty<string> FavType { get; set; }
        public string[] FavTypes { get; protected set; }

        public FavouriteManager FM { get; set; }

        public void Appear()
        {
            
        }

        public void Disappear()
        {
        }

        public Task<IEnumerable<ListItemModel>> GetItems()
        {
            return Task.Run(()=>
            {
				return FM.GetFavForType((string)this.FavType);
            });
        }

        protected override void concretization()
        {
            base.concretization();
            FavType = new CYTERIA.Rx.BindableProperty<string>("offerte");
            FavTypes = new string[] { "offerte", "eventi" };

            CYTERIA.NavigationSystem.Container.Default.Resolve<IAnalyticsService>().TrackView("FAVORITI");
        }


    }
}
