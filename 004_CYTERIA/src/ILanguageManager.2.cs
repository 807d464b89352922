namespace CYTERIA
{
    public interface ILanguageManager
    {
        /// <summary>
        /// Returns the code of the current display language.
        /// </summary>
        string GetLangCode();

        void SetLanguageCode(string lang);
    }
}
