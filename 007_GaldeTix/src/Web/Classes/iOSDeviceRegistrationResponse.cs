/*
 * Holds an iOS registration reply: a device token, a language code and an Updated flag, beside the
 * inherited Error and Success.
 */
namespace GaldeTix.Web.Classes
{
    class iOSDeviceRegistrationResponse : BaseResponse
    {
        private string _DeviceToken;

        public string DeviceToken
        {
            get { return _DeviceToken; }
            set { _DeviceToken = value; }
        }

        private string _LanguageCode;

        public string LanguageCode
        {
            get { return _LanguageCode; }
            set { _LanguageCode = value; }
        }

        /// <summary>
        /// Stays false when the reply omits this key.
        /// </summary>
        private bool _Updated;

        public bool Updated
        {
            get { return _Updated; }
            set { _Updated = value; }
        }
    }
}
