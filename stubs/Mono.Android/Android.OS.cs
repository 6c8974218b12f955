// Stand-in for the Android API (Android.OS, Android.Net, Android.Net.Wifi, Android.Telephony, Android.Util,
// Android.Locations): bundles, build version, storage, and the network readings taken from the device settings.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Host;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> map = new Dictionary<string, object>();
        public Bundle() { }
        public Bundle(Bundle b) { PutAll(b); }
        public bool IsEmpty => map.Count == 0;
        public ICollection<string> KeySet() => map.Keys.ToList();
        public bool ContainsKey(string key) => map.ContainsKey(key);
        public object Get(string key) => map.TryGetValue(key, out var v) ? v : null;
        internal void Put(string key, object value) => map[key] = value;
        public void PutAll(Bundle bundle) { if (bundle != null) foreach (var kv in bundle.map) map[kv.Key] = kv.Value; }
        public int GetInt(string key) => GetInt(key, 0);
        public int GetInt(string key, int defaultValue) => map.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public string GetString(string key) => map.TryGetValue(key, out var v) ? v as string : null;
        public bool GetBoolean(string key) => map.TryGetValue(key, out var v) && v is bool b && b;
        public override string ToString() => "Bundle[" + string.Join(", ", map.Select(kv => kv.Key + "=" + kv.Value)) + "]";
    }

    public enum BuildVersionCodes
    {
        Lollipop = 21, M = 23, N = 24, O = 26, OMr1 = 27, P = 28, Q = 29, R = 30, S = 31, SV2 = 32, Tiramisu = 33, UpsideDownCake = 34
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>API level from DEVICE_SDK (33 when unset).</summary>
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)int.Parse(Sdk);
            public static string Sdk => Settings.Get("SDK", "33");
        }
    }

    public interface IBinder { }

    public class Binder : Java.Lang.Object, IBinder { }

    public static class Environment
    {
        public const string MediaMounted = "mounted";
        public const string MediaUnmounted = "unmounted";
        /// <summary>DEVICE_STORAGE_STATE ("mounted" when unset).</summary>
        public static string ExternalStorageState => Settings.Get("STORAGE_STATE", MediaMounted);
        /// <summary>The storage folder: DEVICE_STORAGE, else a folder "sdcard" beside the program.</summary>
        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(Phone.StorageRoot);
    }
}

namespace Android.Net
{
    public enum ConnectivityType { Mobile = 0, Wifi = 1, None = -1 }

    public class Network : Java.Lang.Object
    {
        internal Network(ConnectivityType type) { Type = type; }
        internal ConnectivityType Type { get; }
    }

    public class NetworkInfo : Java.Lang.Object
    {
        internal NetworkInfo(ConnectivityType type) { Type = type; }
        public ConnectivityType Type { get; }
        public bool IsConnected => true;
    }

    public class NetworkCapabilities : Java.Lang.Object
    {
        internal NetworkCapabilities() { }
    }

    /// <summary>Networks from DEVICE_NETWORK: "wifi" (default), "mobile", "both" (Wi-Fi active, mobile up) or "none".</summary>
    public class ConnectivityManager : Java.Lang.Object
    {
        internal static string Mode => Settings.Get("NETWORK", "wifi").ToLowerInvariant();

        public Network[] GetAllNetworks()
        {
            var list = new List<Network>();
            if (Mode == "wifi" || Mode == "both") list.Add(new Network(ConnectivityType.Wifi));
            if (Mode == "mobile" || Mode == "both") list.Add(new Network(ConnectivityType.Mobile));
            return list.ToArray();
        }

        public Network ActiveNetwork => GetAllNetworks().FirstOrDefault();
        public NetworkInfo GetNetworkInfo(Network network) => network == null ? null : new NetworkInfo(network.Type);
        public NetworkCapabilities GetNetworkCapabilities(Network network) => network == null ? null : new NetworkCapabilities();
    }
}

namespace Android.Net.Wifi
{
    /// <summary>Wi-Fi adapter on unless DEVICE_WIFI=off; associated when DEVICE_NETWORK has Wi-Fi.</summary>
    public class WifiManager : Java.Lang.Object
    {
        public bool IsWifiEnabled => Settings.Get("WIFI", "on").ToLowerInvariant() != "off";
        public WifiInfo ConnectionInfo => new WifiInfo(IsWifiEnabled && Android.Net.ConnectivityManager.Mode is "wifi" or "both");
    }

    public class WifiInfo : Java.Lang.Object
    {
        internal WifiInfo(bool associated) { NetworkId = associated ? 1 : -1; }
        public int NetworkId { get; }
    }
}

namespace Android.Telephony
{
    public enum NetworkType
    {
        Unknown = 0, Gprs = 1, Edge = 2, Umts = 3, Cdma = 4, Evdo0 = 5, EvdoA = 6, OneXrtt = 7, Hsdpa = 8, Hsupa = 9, Hspa = 10,
        Iden = 11, EvdoB = 12, Lte = 13, Ehrpd = 14, Hspap = 15, Gsm = 16, TdScdma = 17, Iwlan = 18, Nr = 20
    }

    public class CellSignalStrength : Java.Lang.Object
    {
        internal CellSignalStrength(int level, int dbm) { Level = level; Dbm = dbm; }
        public int Level { get; }
        public int Dbm { get; }
    }

    public class CellInfo : Java.Lang.Object
    {
        internal CellInfo(bool registered, CellSignalStrength strength) { IsRegistered = registered; CellSignalStrength = strength; }
        public bool IsRegistered { get; }
        public CellSignalStrength CellSignalStrength { get; }
    }

    public class SignalStrength : Java.Lang.Object
    {
        internal SignalStrength(int level) { Level = level; }
        public int Level { get; }
    }

    /// <summary>
    /// Cells from DEVICE_SIGNAL: the level 0-4 of the registered cell (4 when unset; "none" for no cell);
    /// DEVICE_SIGNAL_DBM its dBm; DEVICE_DATA_NETWORK the data network type by name (Lte when unset).
    /// </summary>
    public class TelephonyManager : Java.Lang.Object
    {
        static int? Level => Settings.Get("SIGNAL", "4") is var s && s.ToLowerInvariant() == "none" ? null : int.Parse(s);

        public IList<CellInfo> AllCellInfo
        {
            get
            {
                var cells = new List<CellInfo>();
                if (Level is int level)
                    cells.Add(new CellInfo(true, new CellSignalStrength(level, int.Parse(Settings.Get("SIGNAL_DBM", (-120 + 10 * level).ToString())))));
                return cells;
            }
        }

        public SignalStrength SignalStrength => new SignalStrength(Level ?? 0);
        public NetworkType DataNetworkType => Level == null ? NetworkType.Unknown : Enum.Parse<NetworkType>(Settings.Get("DATA_NETWORK", "Lte"), true);
    }
}

namespace Android.Util
{
    public static class Log
    {
        public static int Debug(string tag, string msg) => Write("D", tag, msg);
        public static int Info(string tag, string msg) => Write("I", tag, msg);
        public static int Warn(string tag, string msg) => Write("W", tag, msg);
        public static int Error(string tag, string msg) => Write("E", tag, msg);
        static int Write(string level, string tag, string msg) { Console.Error.WriteLine($"{level}/{tag}: {msg}"); return msg?.Length ?? 0; }
    }
}

namespace Android.Locations
{
    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
    }
}
