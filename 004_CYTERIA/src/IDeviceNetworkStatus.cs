/*
 * Contract reporting the device's current network reachability as a Reachability value.
 */
namespace CYTERIA
{
	public interface IDeviceNetworkStatus
	{
		Reachability GetNetworkStatus ();
	}
}
