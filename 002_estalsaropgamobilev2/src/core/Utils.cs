/*
 * Reports internet access through Xamarin.Essentials, or through the connectivity plugin on the
 * WPF platform. Each check updates a static last-known state so that a registered callback hears
 * only about online/offline transitions. Wi-Fi detection comes from the connection profiles, and a
 * poor-signal check built on it applies only on Android.
 */
using es.talsaro.pgamobile.v2.core.dto;
using es.talsaro.pgamobile.v2.dataaccess;
using es.talsaro.pgamobile.v2.interfaces;
using Plugin.Connectivity;
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace es.talsaro.pgamobile.v2.core
{
    class Utils
    {
        public  delegate void ReturnVoidArgumentBoolDateTime(bool v, DateTime d);

        /// <summary>
        /// -1 means not yet checked, 0 offline and 1 online; starting at -1 means the first check
        /// never fires the callback.
        /// </summary>
        static int ConnectionState = -1;
        static DateTime LastConnectionLost = DateTime.Now;

        /// <summary>
        /// Called by doIHaveInternet with (isOnline, time of last loss) on each transition it
        /// detects.
        /// </summary>
        public static ReturnVoidArgumentBoolDateTime OnInternetStateChange = null;

        public static bool doIHaveInternet()
        {
            bool result = false;

            if (Device.RuntimePlatform != "WPF")
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    result = true;
                }
            }
            else
            {
                if (CrossConnectivity.IsSupported)
                {
                    using (var connectivity = CrossConnectivity.Current)
                    {
                        result = connectivity.IsConnected;
                    }
                }
            }

            bool changestate = false;

            if (result)
            {
                changestate = ConnectionState == 0;

                ConnectionState = 1;
            }
            else
            {
                changestate = ConnectionState == 1;

                ConnectionState = 0;
            }

            // Example: after an online check (1), a check with no network sets 0, records now as
            // the loss time and calls back with false; the next online check calls back with true
            // and that same loss time.
            if (changestate)
            {
                if (ConnectionState==0)
                {
                    LastConnectionLost = DateTime.Now;                   
                }

                if (OnInternetStateChange != null)
                {
                    OnInternetStateChange(ConnectionState == 1, LastConnectionLost);
                }
            }

            return result;
        }

        public static bool WifiEnabled()
        {
            bool iswifi = false;

            // WPF always reports no Wi-Fi.
            if (Device.RuntimePlatform != "WPF")
            {
                return Connectivity.ConnectionProfiles.Contains(ConnectionProfile.WiFi);
            }
            else
            {
                iswifi = false;
            }

            return iswifi;
        }

        /// <summary>
        /// Only Android without Wi-Fi can report poor signal, and an unknown strength counts as
        /// poor. The reading comes from the IConnectivityHelper registered with DependencyService.
        /// </summary>
        public static bool IsSignalStrengthPoor()
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                if (WifiEnabled())
                {
                    return false;
                }
                else
                {
                    ESignalStrength ss = DependencyService.Get<IConnectivityHelper>().GetSignalStrength();

                    return ss == ESignalStrength.Poor || ss == ESignalStrength.NoneOrUnknown;
                }
            }
            else
            {
                return false;
            }
        }
    }
}
