// Stand-in for Xamarin.Essentials: Connectivity, AppInfo and DeviceDisplay, read from the device settings.
// DEVICE_OFFLINE=1 takes the device off line; DEVICE_NETWORK=cellular makes the link mobile data (else Wi-Fi).
// DEVICE_APP_VERSION gives the installed version, else the entry assembly's version.
using System.Collections.Generic;
using System.Reflection;

namespace Xamarin.Essentials
{
    public enum NetworkAccess { Unknown = 0, None = 1, Local = 2, ConstrainedInternet = 3, Internet = 4 }

    public enum ConnectionProfile { Unknown = 0, Bluetooth = 1, Cellular = 2, Ethernet = 3, WiFi = 4 }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess => DeviceSettings.Get("DEVICE_OFFLINE") == "1" ? NetworkAccess.None : NetworkAccess.Internet;

        public static IEnumerable<ConnectionProfile> ConnectionProfiles
        {
            get
            {
                if (NetworkAccess == NetworkAccess.None) return new ConnectionProfile[0];
                return new[] { string.Equals(DeviceSettings.Get("DEVICE_NETWORK"), "cellular", System.StringComparison.OrdinalIgnoreCase) ? ConnectionProfile.Cellular : ConnectionProfile.WiFi };
            }
        }
    }

    public static class AppInfo
    {
        public static string VersionString
        {
            get
            {
                string v = DeviceSettings.Get("DEVICE_APP_VERSION");
                if (!string.IsNullOrEmpty(v)) return v;
                var version = (Assembly.GetEntryAssembly() ?? typeof(AppInfo).Assembly).GetName().Version;
                return version == null ? "1.0.0" : version.ToString(3);
            }
        }
    }

    public static class DeviceDisplay
    {
        /// <summary>Whether the app asked the device to keep its screen on.</summary>
        public static bool KeepScreenOn { get; set; }
    }
}
