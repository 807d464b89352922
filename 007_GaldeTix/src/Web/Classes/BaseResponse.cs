/*
 * Base of the reply types: an Error string and a Success flag that is false unless the reply sets
 * it.
 */
namespace GaldeTix.Web.Classes
{
    class BaseResponse
    {
        private string _Error;

        public string Error
        {
            get { return _Error; }
            set { _Error = value; }
        }

        private bool _Success;

        public bool Success
        {
            get { return _Success; }
            set { _Success = value; }
        }
    }

}
