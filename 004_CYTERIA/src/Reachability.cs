/*
 * Three network states, from no connection to connected over Wi-Fi.
 */
namespace CYTERIA
{
    public enum Reachability
    {
        NotReachable,
        Reachable,
        ReachableWithWifi
    }
}
