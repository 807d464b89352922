namespace CYTERIA.NavigationSystem
{
    /// <summary>
    /// Interfaccia di base del view model, in caso di bindazione, 
    /// utilizzare la classe BindableViewModel
    /// </summary>
    public interface IViewModel
    {
        /// <summary>
        /// Elemento richiamato all'assegnazione del modello a un'activity
        /// </summary>
        void Concretize();
    }
}
