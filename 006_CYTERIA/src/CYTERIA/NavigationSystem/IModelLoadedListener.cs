using Android.App;

namespace CYTERIA.NavigationSystem
{
    /// <summary>
    /// Ricevitore dei modelli caricati - modello Observer
    /// </summary>
    public interface IModelLoadedListener:IView
    {
        /// <summary>
        /// Richiamato alla fine del caricamento dei modelli
        /// </summary>
        void ModelsLoaded();
    }
}
