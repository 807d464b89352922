/*
 * Backs a filterable list of events. concretization settles the starting place, date and channel
 * filters from the view's own properties or from the shared Globals. GetItems turns those filters
 * into text clauses and passes them to DF.GetEventiList on a background task. Place choices live
 * in _dove, and FiltraDove also writes them to Globals.FiltraDove. The date range falls back to
 * today through one year ahead. While OrderByLocation has stored a position, GetItems sorts
 * results by distance from it; StopOrderByLocation clears that position.
 */
using CYTERIA;
using CYTERIA.NavigationSystem;
using CaldaVio.SL;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CYTERIA.Maps;

namespace CaldaVio.ViewModels
{
    public class EventiListaViewModel : BaseListViewModel, IFilterableViewModel, IViewModel
    {
        /// <summary>
        /// Channel names sent with every list query; after concretization it is never null.
        /// </summary>
        private List<string> Canali;
        /// <summary>
        /// Place filter list, built once by GetFilterDove and then reused, so later changes to
        /// _dove do not re-tick it.
        /// </summary>
        private IEnumerable<ListItemModel> resultDove;
        private IEnumerable<DateTime> resultQuando;
        /// <summary>
        /// Selected place names; null or empty means GetItems adds no place clause.
        /// </summary>
        private IEnumerable<string> _dove;
        /// <summary>
        /// GetItems reads its first two values as the start and end of the range.
        /// </summary>
        private IEnumerable<DateTime> _quando;

        /// <summary>
        /// Coordinate.Empty means results are not ordered by distance.
        /// </summary>
        private Coordinate _myLocation = Coordinate.Empty;

        public EventiListaViewModel()
        {
        }

        public bool UseGlobals { get; set; }

        public string Citta { get; set; }

        /// <summary>
        /// With Citta set to "Roma", the heading is the localized EVENTI text in upper case
        /// followed by " &gt; ROMA".
        /// </summary>
        public string Titolo
        {
            get
            {
                if (!string.IsNullOrEmpty(Citta))
                {
                    return Catalog.L("EVENTI").ToUpper() + " > " + Citta.ToUpper();
                }
                return Catalog.L("EVENTI").ToUpper();
            }
        }

        /// <summary>
        /// Citta seeds _dove first, then UseGlobals replaces _dove and _quando, so the shared
        /// values win when both are set. Globals.FiltraCanale is rewritten with a copy of Canali.
        /// </summary>
        protected override void concretization()
        {
            base.concretization();
            Container.Default.Resolve<IAnalyticsService>().TrackView("EVENTI");
            Globals.LastSearchNavRoute = "/eventi-true";

            Canali = new List<string>();
            if (!string.IsNullOrEmpty(Citta))
            {
                _dove = new List<string>() { Citta };
            }
            if (UseGlobals)
            {
                _dove = Globals.FiltraDove;
                _quando = Globals.FiltraQuando;
                if (Globals.FiltraCanale != null)
                {
                    Canali = Globals.FiltraCanale;
                }
            }

            Globals.FiltraCanale = null;
            if (Canali != null)
            {
                Globals.FiltraCanale = Canali.ToList();
            }

            Canali = Canali ?? new List<string>();
        }

        public IEnumerable<ListItemModel> GetFilterDove()
        {
            if (resultDove == null)
            {
                resultDove = DF.GetFilterDove();

                if (_dove != null)
                {
                    // Only entries that are not city groups are ticked, by matching their titolo
                    // against the selected names.
                    resultDove.Cast<CheckedItemModel>().Where(item => !item.citta_gruppo).ToList().ForEach(item =>
                    {
                        item.Checked = _dove.Contains(item.titolo);
                    });
                }
            }
            return resultDove;
        }

        public void FiltraDove(IEnumerable<string> dove)
        {
            _dove = dove;
            // A null selection is stored in Globals as an empty list rather than null.
            Globals.FiltraDove = (dove ?? new string[] { }).ToList();
        }

        public IEnumerable<DateTime> GetFilterQuando()
        {
            if (_quando != null)
            {
                return _quando;
            }
            else
            {
                // For example, today 5 March gives 5 March to 5 March of the next year.
                return new DateTime[] { DateTime.Today, DateTime.Today.AddYears(1) }.AsEnumerable();
            }
        }

        public void FiltraQuando(IEnumerable<DateTime> quando)
        {
            // Stored on this instance only; the next GetItems call reads it.
            _quando = quando;
        }

        public bool FilterDoveActive
        {
            get { return _dove != null && _dove.Count() > 0; }
        }

        /// <summary>
        /// Follows the shared Globals.NoDataList flag, not whether a range was chosen.
        /// </summary>
        public bool FilterQuandoActive
        {
            get
            {
                return !Globals.NoDataList;
            }
        }

        public override async Task<IEnumerable<ListItemModel>> GetItems()
        {
            IEnumerable<ListItemModel> result = null;

            var dateFilter = GetFilterQuando().OfType<DateTime>().ToList();
            // This default keeps only events ending today or later; the range clause below
            // replaces it unless Globals.NoDataList is set.
            string filtroData = "evento_fine >= '" + DateTime.Today.ToString("yyyy'-'MM'-'dd HH':'mm':'ss") + "'";
            if (!Globals.NoDataList)
            {
                // An event matches when it starts inside the range, ends inside it, or spans the
                // whole range. For example, an event from 1 to 31 July matches a range of 10 to 20
                // July through the third clause. The end bound takes in the whole of its last day.
                filtroData = " evento_inizio BETWEEN date('" + dateFilter[0].ToString("yyyy'-'MM'-'dd HH':'mm':'ss") + "') "
                                      + "AND date('" + dateFilter[1].ToString("yyyy'-'MM'-'dd HH':'mm':'ss") + "', '+1 day')"
                                   + "OR evento_fine BETWEEN date('" + dateFilter[0].ToString("yyyy'-'MM'-'dd HH':'mm':'ss") + "') "
                                      + "AND date('" + dateFilter[1].ToString("yyyy'-'MM'-'dd HH':'mm':'ss") + "', '+1 day')"
                                   + "OR (evento_inizio <= '" + dateFilter[0].ToString("yyyy'-'MM'-'dd HH':'mm':'ss") + "' "
                                      + "AND evento_fine >= '" + dateFilter[1].ToString("yyyy'-'MM'-'dd HH':'mm':'ss") + "')";
            }

            if (_dove == null || _dove.Count() == 0)
            {
                // The last argument is true only while a position is stored.
                await Task.Run(() => result = this.DF.GetEventiList(this.Canali, String.Empty, filtroData, _myLocation != Coordinate.Empty));
            }
            else
            {
                // (1=2) is always false, so each appended OR decides the match alone. For example,
                // names A and B give (1=2) OR (... like '%A%') OR (... like '%B%'). Single quotes
                // in names are doubled inside the literal.
                string filtro = "(1=2)";
                foreach (string dove in _dove)
                {
                    filtro += " OR ('|'||evento_localita like '%" + dove.Replace("'", "''") + "%')";
                }
                await Task.Run(() => result = this.DF.GetEventiList(this.Canali, filtro, filtroData, _myLocation != Coordinate.Empty));
            }

            if (_myLocation != Coordinate.Empty)
            {
                // Sorts by the distance in km from the stored coordinate to each item's Latitudine
                // and Longitudine, as computed by MapUtils.
                result = result.Cast<EventoItemModel>().OrderBy(item => MapUtils.DistanceBetweenCoordsInKm((MapCoord)this._myLocation, new MapCoord((double)item.Latitudine, (double)item.Longitudine))).ToList();
            }

            return result;
        }

        /// <summary>
        /// Stores whatever the service returns, even Empty, and returns true only when a real
        /// position came back.
        /// </summary>
        public async Task<bool> OrderByLocation()
        {
            var service = Container.Default.Resolve<IGeolocationService>();
            var coordinate = await service.GetCoordinate();
            _myLocation = coordinate;
            return coordinate != Coordinate.Empty;
        }

        /// <summary>
        /// Returns true only when a stored position was cleared.
        /// </summary>
        public bool StopOrderByLocation()
        {
            if (_myLocation != Coordinate.Empty)
            {
                _myLocation = Coordinate.Empty;
                return true;
            }
            return false;
        }
    }
}
