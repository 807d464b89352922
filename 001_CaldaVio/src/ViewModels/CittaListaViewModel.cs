/*
 * Backs the city list. GetItems loads cities from DF on a worker thread, narrowed by the place
 * strings stored through FiltraDove. Place filter options come from DF once and are cached in
 * resultDove. FiltraQuando stores a date range and also copies it to Globals.FiltraQuando, while
 * GetFilterQuando falls back to a one-year span from today. OrderByLocation and
 * StopOrderByLocation set and clear _myLocation through the geolocation service, and Concretize
 * logs a CITTA view to analytics.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CYTERIA.NavigationSystem;
using System.Threading.Tasks;
using CYTERIA.Rx;
using Newtonsoft.Json.Linq;
using CaldaVio.DL;
using CaldaVio.SL;

namespace CaldaVio.ViewModels
{
    public class CittaListaViewModel : BaseListViewModel, IFilterableViewModel
    {
        public CittaListaViewModel()
        {
        }

        private IEnumerable<ListItemModel> resultDove = null;
        private IEnumerable<DateTime> resultQuando = null;

        IEnumerable<string> _dove = null;
		IEnumerable<DateTime> _quando = null;

        protected override void concretization()
        {
            base.concretization();
        }

        Coordinate _myLocation = Coordinate.Empty;

        public bool FilterDoveActive
        {
            get
            {
                return false;
            }
        }
        public bool FilterQuandoActive
        {
            get
            {
                return false;
            }
        }

        public async Task<bool> OrderByLocation()
        {
            var locationService = CYTERIA.NavigationSystem.Container.Default.Resolve<IGeolocationService>();
            _myLocation = await locationService.GetCoordinate();

            // A Coordinate.Empty reply from the service means no position was obtained, so false
            // is returned and _myLocation stays empty.
            return _myLocation != Coordinate.Empty;
        }

        public IEnumerable<ListItemModel> GetFilterDove()
        {
            // Only a non-null result is cached, so a null reply from DF.GetFilterDove leaves
            // resultDove null and the next call asks DF again.
            if (resultDove == null)
            {
                resultDove = DF.GetFilterDove();
            }

            return resultDove;
        }

        public void FiltraDove(IEnumerable<string> dove)
        {
            _dove = dove;
        }

        public IEnumerable<DateTime> GetFilterQuando()
        {
            if (_quando != null)
            {
                return _quando;
            }
            else
            {
                // With no stored range, the default has two entries: today, and the same calendar
                // day one year later.
                return new DateTime[] { DateTime.Today, DateTime.Today.AddYears(1) };
            }
        }

        public void FiltraQuando(IEnumerable<DateTime> quando)
        {
            _quando = quando;
            // The range is copied into an array for Globals. A null argument throws here after
            // _quando has already been set.
            Globals.FiltraQuando = quando.ToArray();
        }

        override public async Task<IEnumerable<ListItemModel>> GetItems()
        {
            IEnumerable<ListItemModel> result = null;
            List<DateTime> quando = GetFilterQuando().OfType<DateTime>().ToList();

            string filtroData = "1=1";

            // A null or empty place list loads every city, passing an empty filter string.
            if (_dove == null || _dove.Count() == 0)
            {
                // The DF call runs on a thread-pool thread. result is assigned inside the lambda
                // and read only after the await completes.
                await Task.Run(() => result = DF.GetListaCitta(string.Empty, filtroData));
            }
            else
            {
                // Starting from the always-false (1=2) lets each place add one OR clause. For
                // example, ["Riva", "d'Ora"] gives (1=2) OR (citta_provincia like '%Riva%') OR
                // (citta_provincia like '%d''Ora%'). Single quotes are doubled, and a null place
                // becomes '%%', which matches any city.
                string filtro = "(1=2)";
                foreach (string d in _dove)
                {
                    filtro += $" OR (citta_provincia like '%{(d ?? string.Empty).Replace("'", "''")}%')";
                }
                await Task.Run(() => result = DF.GetListaCitta(filtro, filtroData));
            }
            return result;
        }

        public void Concretize()
        {
            CYTERIA.NavigationSystem.Container.Default.Resolve<IAnalyticsService>().TrackView("CITTA");
        }

        public bool StopOrderByLocation()
        {
            // Returns true only when a location was set and has now been cleared. Otherwise it
            // returns false and changes nothing.
            if (_myLocation != Coordinate.Empty)
            {
                _myLocation = Coordinate.Empty;
                return true;
            }
            return false;
        }
    }
}
