/*
 * Contract reporting signal strength and whether Wi-Fi or mobile data is on and connected.
 */
using es.talsaro.pgamobile.v2.core.dto;
using Xamarin.Essentials;

namespace es.talsaro.pgamobile.v2.interfaces
{
    public interface IConnectivityHelper
    {
        ESignalStrength GetSignalStrength();

        bool IsWifiOnAndConnected();

        bool IsDataMobileOnAndConnected();
    }
}
