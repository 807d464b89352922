using System;
using Newtonsoft.Json;

namespace CYTERIA
{
    public static class ExtensionsIAppSettings
    {
        
		/// <summary>
		/// Writes a configuration value
		/// Converts the object (also complex) using JSON serialization.
		/// </summary>
		/// <param name="settings">Setting manager</param>
		/// <param name="key">Key of the property.</param>
		/// <param name="value">Value of the property.</param>
		public static void PutSetting(this IAppSettings settings, string key, object value)
        {
            // Every value is stored as JSON, so a string is saved with quotes and must be read
            // back with ReadSetting<T>.
            settings.PutSetting(key, JsonConvert.SerializeObject(value));
        }

		/// <summary>
        /// read a settings, returns default value (or null) if non exists
        /// Uses json deserialization.
		/// </summary>
		/// <returns>The setting.</returns>
		/// <param name="settings">Settings.</param>
        /// <param name="key">Key.</param>
        public static T ReadSetting<T>(this IAppSettings settings,string key)
        {
            string obj = settings.ReadSetting(key);

            T value = default(T);

            // A missing, empty or unparsable setting gives default(T), and any deserialization
            // error is discarded.
            if (!string.IsNullOrEmpty(obj))
            {
                try
                { 
                    value = JsonConvert.DeserializeObject<T> (obj);
                }
				catch
				{
				}
            }

            return value;
        }
    }

    public static class ExtensionsILanguangeManager
    {
        /// <summary>
        /// Checks whether the current language code matches the given one, ignoring case
        /// </summary>
        /// <returns><c>true</c> if the codes match.</returns>
        /// <param name="lng">Language manager.</param>
        /// <param name="code">Language code.</param>
        public static bool CheckLangCode(this ILanguageManager lng, string code)
        {
            // Comparison ignores case, so "EN" matches "en".
            return string.Equals(lng.GetLangCode(), code, StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
