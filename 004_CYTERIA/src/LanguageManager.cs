/*
 * Keeps the app language code in app settings under the key "language". The constructor picks the
 * stored code, or else the device locale language, and replaces it with Catalog.DefaultLangCode
 * when Catalog.LangCodes lacks it.
 */
using CYTERIA.Logging;
using System;
using System.Linq;

namespace CYTERIA
{
    public class LanguageManager : ILanguageManager
    {
       
        /// <summary>
        /// Load setting on demand
        /// </summary>
        string _backStoredLangCode = "";

        IAppSettings appSet { get; set; }

        public LanguageManager(IAppSettings appSettings)
        {
            appSet = appSettings;
            // An empty or missing setting falls back to the device locale language, and the setter
            // saves it.
            if (string.IsNullOrEmpty(currentLang))
            {
            
                currentLang = Android.App.Application.Context.Resources.Configuration.Locale.Language;
            }
            // Contains compares exactly, including case. With LangCodes {"en","it"}, a stored "it"
            // is kept; with empty LangCodes, the default is always chosen.
            if (!((Catalog.LangCodes ?? new string[] { }).Contains(currentLang)))
            {
                Log.Error(this, "Catalog non supporta la lingua {0} -> uso il default {1}", currentLang, Catalog.DefaultLangCode);
                currentLang = Catalog.DefaultLangCode;

            }
        }

        string currentLang
        {
            get
            {
                // Each read goes to settings and refreshes the cached field.
                _backStoredLangCode = appSet.ReadSetting("language");
                return _backStoredLangCode;
            }
            set
            {
                _backStoredLangCode = value;
                appSet.PutSetting("language", value);
            }
        }

        #region ILanguageManager members

        string ILanguageManager.GetLangCode()
        {
                // Returns the cached field without reading settings again.
                return _backStoredLangCode;
        }

        void ILanguageManager.SetLanguageCode(string lang)
        {
            currentLang = lang;
        }

        #endregion
    }
}
