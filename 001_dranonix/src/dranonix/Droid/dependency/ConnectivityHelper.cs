/*
 * Android implementation of the app's connectivity interface, registered with the Xamarin.Forms
 * dependency service so that shared code can resolve it. Each query fetches the system service it
 * needs from the application context on every call and keeps no state. The Wi-Fi and mobile-data
 * checks read the adapter and the active network. Signal strength is the integer average of the
 * levels of the registered cells, and the data network type is mapped from the telephony type to
 * the app's generation enum.
 */
using System;
using Android.App;
using Android.Content;
using Android.Net;
using Android.Telephony;
using Android.Net.Wifi;
using es.talsaro.pgamobile.v2.interfaces;
using es.talsaro.pgamobile.v2.core.dto;

[assembly: Xamarin.Forms.Dependency(typeof(dranonix.Droid.dependency.ConnectivityHelper))]
namespace dranonix.Droid.dependency
{
    public class ConnectivityHelper : IConnectivityHelper
    {
        static ConnectivityManager GetConnectivityManager(Context context)
        {
            return (ConnectivityManager)context.GetSystemService(Context.ConnectivityService);
        }
        static TelephonyManager GetTelephonyManager(Context context)
        {
            return (TelephonyManager)context.GetSystemService(Context.TelephonyService);
        }
        static WifiManager GetWifiManager(Context context)
        {
            return (WifiManager)context.GetSystemService(Context.WifiService);
        }


        /// <summary>
        /// True only when the adapter is on and associated with an access point; failing either
        /// check gives false.
        /// </summary>
        public bool IsWifiOnAndConnected()
        {
            WifiManager wifiMgr = GetWifiManager(Application.Context);

            if (wifiMgr.IsWifiEnabled) // Wi-Fi adapter is ON
            {
                WifiInfo wifiInfo = wifiMgr.ConnectionInfo;
                // A network id of -1 means the adapter is on but not associated with any access
                // point.
                if (wifiInfo.NetworkId != -1) // Connected to an access point
                {
                    return true; // Connected to the access point
                }
            }

            return false; // Wi-Fi adapter is OFF or not connected
        }
        public bool IsDataMobileOnAndConnected()
        {
            ConnectivityManager cm = GetConnectivityManager(Application.Context);
            Network network = cm.ActiveNetwork;
            // Only the active network is inspected, so when Wi-Fi is active this returns false
            // even if mobile data is on.
            NetworkInfo networkInfo = cm.GetNetworkInfo(network);

            if (networkInfo != null && networkInfo.Type == ConnectivityType.Mobile) // Mobile data connection
            {
                return networkInfo.IsConnected; // Connected to mobile data
            }
            return false;
        }
        public ESignalStrength GetSignalStrength()
        {
            ESignalStrength strength = ESignalStrength.NoneOrUnknown;
            TelephonyManager tel = GetTelephonyManager(Application.Context);

            int len = 0, sum = 0;
            // Only registered cells that report a signal strength are counted. Example: levels 3
            // and 2 give 5 / 2 = 2 by integer division, which is then cast to the enum.
            foreach (var cellInfo in tel.AllCellInfo)
            {
                if (cellInfo.IsRegistered)
                {
                    if (cellInfo.CellSignalStrength != null)
                    {
                        len++;
                        sum += cellInfo.CellSignalStrength.Level;
                    }
                }
            }

            if (len > 0)
                strength = (ESignalStrength)(sum / len);

            return strength;
        }
        public EDataNetworkType GetDataNetworkType()
        {
            EDataNetworkType result = EDataNetworkType.Unknown;

            var cm = GetConnectivityManager(Application.Context);
            foreach (Network nw in cm.GetAllNetworks())
            {
                NetworkCapabilities networkCapb = cm.GetNetworkCapabilities(nw);
            }

            TelephonyManager tel = GetTelephonyManager(Application.Context);

            SignalStrength signalStrength = tel.SignalStrength;
            int len = 0, sum = 0;
            foreach (var cellInfo in tel.AllCellInfo)
            {
                if (cellInfo.IsRegistered)
                {
                    len++;
                    sum += cellInfo.CellSignalStrength.Level;
                }
            }
            // Divides by the count of registered cells; with none registered the average
            // stays 0 and the switch is still reached.
            int average = len > 0 ? sum / len : 0;
            int dBmsignalStrength = tel.AllCellInfo.Count > 0 ? tel.AllCellInfo[0].CellSignalStrength.Dbm : 0;

            // Only the telephony data network type decides the result, grouped by generation; for
            // example, Hspap maps to ThreeG and Lte to FourG.
            switch (tel.DataNetworkType)
            {
                case NetworkType.Gprs:
                case NetworkType.Edge:
                case NetworkType.Iden:
                case NetworkType.Gsm:
                    result = EDataNetworkType.TwoG;
                    break;

                case NetworkType.Umts:
                case NetworkType.Cdma:
                case NetworkType.Evdo0:
                case NetworkType.EvdoA:
                case NetworkType.OneXrtt:
                case NetworkType.Hsdpa:
                case NetworkType.Hsupa:
                case NetworkType.Hspa:
                case NetworkType.EvdoB:
                case NetworkType.Ehrpd:
                case NetworkType.Hspap:
                case NetworkType.TdScdma:
                    result = EDataNetworkType.ThreeG;
                    break;

                case NetworkType.Lte:
                    result = EDataNetworkType.FourG;
                    break;

                case NetworkType.Nr:
                    result = EDataNetworkType.FiveG;
                    break;

                // Iwlan, which is mobile data carried over a WLAN, is reported as Wifi.
                case NetworkType.Iwlan:
                    result = EDataNetworkType.Wifi;
                    break;

                // Any type not listed, including an unknown type, gives Unknown.
                default:
                    result = EDataNetworkType.Unknown;
                    break;
            }

            return result;
        }

    }

}
