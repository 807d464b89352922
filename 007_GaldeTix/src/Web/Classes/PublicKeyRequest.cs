/*
 * Request carrying only an AppID; unlike the other requests, it has no SecureKey.
 */
namespace GaldeTix.Web.Classes
{
    class PublicKeyRequest
    {
        private string _AppID;

        public string AppID
        {
            get { return _AppID; }
            set { _AppID = value; }
        }
    }
}
