/*
 * Holds an Android device registration request: language code, current token, old token and an
 * extra string, beside the inherited SecureKey and AppID.
 */
namespace GaldeTix.Web.Classes
{
    class AndroidDeviceRegistration : BaseRequest
    {
        private string _LanguageCode;

        /// <summary>
        /// Each public property name, inherited ones included, becomes a JSON key when
        /// JsonRequest's helpers serialize this with JObject.FromObject.
        /// </summary>
        public string LanguageCode
        {
            get { return _LanguageCode; }
            set { _LanguageCode = value; }
        }

        private string _DeviceToken;

        public string DeviceToken
        {
            get { return _DeviceToken; }
            set { _DeviceToken = value; }
        }

        private string _OldDeviceToken;

        public string OldDeviceToken
        {
            get { return _OldDeviceToken; }
            set { _OldDeviceToken = value; }
        }

        private string _Extra;

        public string Extra
        {
            get { return _Extra; }
            set { _Extra = value; }
        }
    }
}
