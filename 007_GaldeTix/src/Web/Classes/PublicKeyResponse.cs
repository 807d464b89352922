/*
 * Reply holding an AppID and a PublicKey string, plus the Error and Success fields inherited from
 * BaseResponse.
 */
namespace GaldeTix.Web.Classes
{
    class PublicKeyResponse : BaseResponse
    {
        private string _AppID;

        public string AppID
        {
            get { return _AppID; }
            set { _AppID = value; }
        }

        private string _PublicKey;

        public string PublicKey
        {
            get { return _PublicKey; }
            set { _PublicKey = value; }
        }
    }
}
