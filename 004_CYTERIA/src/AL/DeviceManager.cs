/*
 * Reports the device's network reachability and reads and writes string settings in the app's
 * default shared preferences.
 */
using System.Text;
using Android.Net;
using Android.Content;
using Android.OS;
using Java.Lang;
using Android.Views;
using Android.App;
using Android.Preferences;

namespace CYTERIA.AL
{
    public class DeviceManager : IAppSettings, IDeviceNetworkStatus
    {

        public DeviceManager()
        {

        }

        public Reachability GetNetworkStatus()
        {
            // Connectivity is queried anew on each call, so the result reflects the state at that
            // moment.
            var cm = (ConnectivityManager)Android.App.Application.Context.GetSystemService(Android.App.Application.ConnectivityService);

            NetworkInfo activeNetwork = cm.ActiveNetworkInfo;
            // If there is no active network, or it is not connected, the result is NotReachable.
            if (activeNetwork != null && activeNetwork.IsConnected)
            {
                // GetNetworkInfo returns null on devices with no Wi-Fi, which counts as not
                // connected to Wi-Fi.
                Android.Net.NetworkInfo.State? wifi = cm.GetNetworkInfo(Android.Net.ConnectivityType.Wifi)?.GetState();
                if (wifi == Android.Net.NetworkInfo.State.Connected)
                {
                    // Wifi is connected
                    return Reachability.ReachableWithWifi;
                }
                else
                {
                    // For example, a device that is connected only through mobile data ends up
                    // here.
                    return Reachability.Reachable;
                }

            }
            else
            {
                return Reachability.NotReachable;
            }

        }

        /// <summary>
        /// A fresh preferences instance is obtained on every access; nothing is cached in this
        /// class.
        /// </summary>
        private ISharedPreferences prefs
        {
            get
            {
                return PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context);
            }
        }

        private ISharedPreferencesEditor getEditor()
        {
            return prefs.Edit();
        }

        public string this[string key]
        {
            get
            {
                // A key that has never been stored reads as an empty string, not null.
                return prefs.GetString(key, "");
            }

            set
            {
                using (var prefEditor = getEditor())
                {
                    prefEditor.PutString(key, value);
                    // Commit writes synchronously, so a read right after the set sees the new
                    // value.
                    prefEditor.Commit();
                }
            }
        }

        public string ReadSetting(string key)
        {
            return this[key];
        }

        public void PutSetting(string key, string value)
        {
            this[key] = value;
        }
    }
}
