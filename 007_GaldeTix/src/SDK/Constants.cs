/*
 * Holds the service base URL and a prefix string.
 */
namespace GaldeTix.SDK
{
    static class Constants
    {
        //Constants
        public const string SERVICE_URL = "https://push.example/api/api.ashx/";
        public const string PREF = "PRODUCTION_";
    }
}
