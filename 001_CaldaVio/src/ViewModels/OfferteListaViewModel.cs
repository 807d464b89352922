/*
 * Backs a filterable list of offers. concretization gathers channel, place and date filters from
 * CanaleID, Citta and, when UseGlobals is set, the shared Globals. GetItems turns those filters
 * into text clauses and passes them to DF.GetOfferteForCanali on a background task. FiltraDove and
 * FiltraQuando change the filters and also write them to Globals, where a later instance built
 * with UseGlobals picks them up. While OrderByLocation has stored a position, GetItems sorts
 * results by distance; StopOrderByLocation clears that position.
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
    public class OfferteListaViewModel : BaseListViewModel, IFilterableViewModel, IViewModel
    {
        /// <summary>
        /// Place filter list, built once by GetFilterDove and reused, so later changes to _dove do
        /// not re-tick it.
        /// </summary>
        private IEnumerable<ListItemModel> resultDove;
        private IEnumerable<DateTime> resultQuando;
        /// <summary>
        /// Selected place names; null or empty means GetItems adds no place clause.
        /// </summary>
        private IEnumerable<string> _dove;
        private IEnumerable<DateTime> _quando;

        /// <summary>
        /// Coordinate.Empty means no distance ordering.
        /// </summary>
        private Coordinate _myLocation = Coordinate.Empty;

        public OfferteListaViewModel()
        {
        }

        /// <summary>
        /// Channels take precedence over the city. With Canali of "a" and "b", the heading is the
        /// upper-cased VACANZE_A_TEMA text followed by " &gt; a, b", and the channel names keep
        /// their case.
        /// </summary>
        public string Titolo
        {
            get
            {
                if (this.Canali != null && this.Canali.Count > 0)
                {
                    return Catalog.L("VACANZE_A_TEMA").ToUpper() + " > " + string.Join(", ", this.Canali);
                }
                else if (!string.IsNullOrEmpty(Citta))
                {
                    return Catalog.L("OFFERTE").ToUpper() + " > " + Citta.ToUpper();
                }
                else
                {
                    return Catalog.L("OFFERTE").ToUpper();
                }
            }
        }

        public string Route { get; set; }

        public string Citta { get; set; }

        public bool UseGlobals { get; set; }

        /// <summary>
        /// Passare un id di canale prima di caricare la page
        /// </summary>
        public string CanaleID { get; set; }

        /// <summary>
        /// CanaleID seeds Canali and Citta seeds _dove. UseGlobals then overrides _dove and
        /// _quando, and also Canali when Globals holds channels. Globals.FiltraCanale gets a copy,
        /// or null when Canali is still null, and Canali then defaults to an empty list.
        /// </summary>
        protected override void concretization()
        {
            base.concretization();
            Container.Default.Resolve<IAnalyticsService>().TrackView("OFFERTA");
            Globals.LastSearchNavRoute = "/offerte-true";

            if (!string.IsNullOrEmpty(CanaleID))
            {
                Canali = new List<string>() { CanaleID };
            }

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

        public bool FilterDoveActive
        {
            get { return _dove != null && _dove.Count() > 0; }
        }

        public bool FilterQuandoActive
        {
            get
            {
                return !Globals.NoDataList;
            }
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
                // Default range: today through the same day one year later.
                return new DateTime[] { DateTime.Today, DateTime.Today.AddYears(1) }.AsEnumerable();
            }
        }

        public void FiltraQuando(IEnumerable<DateTime> quando)
        {
            _quando = quando;
            // Keeps a copy as an array in Globals for later instances that use globals.
            Globals.FiltraQuando = quando.ToArray();
        }

        /// <summary>
        /// May be set before loading; concretization leaves it non-null.
        /// </summary>
        public List<string> Canali { get; set; }

        public override async Task<IEnumerable<ListItemModel>> GetItems()
        {
            IEnumerable<ListItemModel> result = null;

            var dateFilter = GetFilterQuando().OfType<DateTime>().ToList();
            // Keeps offers whose end falls within the range, comparing on the date only, and
            // applies regardless of Globals.NoDataList. A range from 1 to 31 May gives
            // offerta_fine >= 'yyyy-05-01' AND offerta_fine <= 'yyyy-05-31'.
            string filtroData = "offerta_fine >= '" + String.Format("{0:yyyy-MM-dd}", dateFilter[0]) + "' "
                                + "AND offerta_fine <= '" + String.Format("{0:yyyy-MM-dd}", dateFilter[1]) + "'";

            if (_dove == null || _dove.Count() == 0)
            {
                await Task.Run(() => result = this.DF.GetOfferteForCanali(Canali, String.Empty, filtroData, _myLocation != Coordinate.Empty));
            }
            else
            {
                // (1=2) is always false, so each appended OR decides the match alone. Single
                // quotes in names are doubled inside the literal.
                string filtro = "(1=2)";
                foreach (string dove in _dove)
                {
                    filtro += " OR (offerta_localita like '%" + dove.Replace("'", "''") + "%')";
                }
                await Task.Run(() => result = this.DF.GetOfferteForCanali(Canali, filtro, filtroData, _myLocation != Coordinate.Empty));
            }

            if(_myLocation != Coordinate.Empty)
            {
                // Sorts by the distance in km from the stored coordinate to each item's Latitudine
                // and Longitudine, as computed by MapUtils.
                result = result.Cast<OfferteItemModel>().OrderBy(item => MapUtils.DistanceBetweenCoordsInKm((MapCoord)this._myLocation, new MapCoord((double)item.Latitudine, (double)item.Longitudine))).ToList();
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
