
namespace CYTERIA
{
    /// <summary>
    /// This interface manages the application language using a value stored in settings, so
    /// that user could change the application language
    /// </summary>
    public interface ILanguageManager
    {
        /// <summary>
        /// Returns the current language code (loaded from app settigns)
        /// If it doesn't exists loads from the system
        /// </summary>
        /// <returns>The lang code.</returns>
        string GetLangCode();


        /// <summary>
        /// Sets the lang code.
        /// </summary>
        /// <param name="lang">Language.</param>
        void SetLanguageCode(string lang);
    }
}
