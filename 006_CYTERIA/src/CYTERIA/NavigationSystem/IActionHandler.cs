using Android.App;
using System;

namespace CYTERIA.NavigationSystem
{
    /// <summary>
    /// Ricevitore custom
    /// </summary>
    [Obsolete("Questa interfaccia è obsoleta, usa IModelLoadedListener")]
    public interface IActionHandler:IView
    {
        /// <summary>
        /// metodo richiamato al risolvimento dell'action
        /// </summary>
        void Action();
    }
}
