// Stand-in for Plugin.DeviceInfo: what the device says about itself. Device settings DEVICE_NAME,
// DEVICE_MODEL, DEVICE_MANUFACTURER, DEVICE_OS_VERSION and DEVICE_ID override what is read from the machine.
using System;
using System.Security.Cryptography;
using System.Text;

namespace Plugin.DeviceInfo.Abstractions
{
    public enum Platform { Unknown, Android, iOS, WindowsPhone, Windows, WindowsTablet, UWP }

    public interface IDeviceInfo
    {
        string Id { get; }
        string DeviceName { get; }
        string Model { get; }
        string Manufacturer { get; }
        string Version { get; }
        Platform Platform { get; }
    }
}

namespace Plugin.DeviceInfo
{
    using Plugin.DeviceInfo.Abstractions;

    public static class CrossDeviceInfo
    {
        static readonly Lazy<IDeviceInfo> current = new Lazy<IDeviceInfo>(() => new DeviceInfoImplementation());

        public static IDeviceInfo Current => current.Value;

        sealed class DeviceInfoImplementation : IDeviceInfo
        {
            static string Setting(string name, string fallback)
            {
                string v = Environment.GetEnvironmentVariable(name);
                return string.IsNullOrWhiteSpace(v) ? fallback : v;
            }

            // Like an Android id: 16 hex digits, stable for one machine and user.
            public string Id => Setting("DEVICE_ID", Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName)), 0, 8).ToLowerInvariant());
            public string DeviceName => Setting("DEVICE_NAME", Environment.MachineName);
            public string Model => Setting("DEVICE_MODEL", System.Runtime.InteropServices.RuntimeInformation.OSDescription);
            public string Manufacturer => Setting("DEVICE_MANUFACTURER", Environment.OSVersion.Platform.ToString());
            public string Version => Setting("DEVICE_OS_VERSION", Environment.OSVersion.Version.ToString());
            public Platform Platform => Platform.Android;
        }
    }
}
