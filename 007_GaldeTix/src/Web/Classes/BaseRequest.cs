/*
 * Supplies SecureKey and AppID to the device registration and push message requests, which
 * serialize them beside their own fields.
 */
namespace GaldeTix.Web.Classes
{
    class BaseRequest
    {
        private string _SecureKey;

        public string SecureKey
        {
            get { return _SecureKey; }
            set { _SecureKey = value; }
        }

        private string _AppID;

        public string AppID
        {
            get { return _AppID; }
            set { _AppID = value; }
        }
    }
}
