// Stand-in for Plugin.LatestVersion: the store check. The installed version is the app's own
// (Xamarin.Essentials AppInfo); the store's is the device setting DEVICE_STORE_VERSION, else the installed one.
// Opening the store is handed to the device.
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Plugin.LatestVersion.Abstractions
{
    public interface ILatestVersion
    {
        string InstalledVersionNumber { get; }
        Task<bool> IsUsingLatestVersion();
        Task<string> GetLatestVersionNumber();
        Task OpenAppInStore();
    }
}

namespace Plugin.LatestVersion
{
    using Plugin.LatestVersion.Abstractions;

    public static class CrossLatestVersion
    {
        static readonly Lazy<ILatestVersion> current = new Lazy<ILatestVersion>(() => new LatestVersionImplementation());

        public static ILatestVersion Current => current.Value;

        sealed class LatestVersionImplementation : ILatestVersion
        {
            public string InstalledVersionNumber => AppInfo.VersionString;

            public Task<string> GetLatestVersionNumber()
            {
                string store = Environment.GetEnvironmentVariable("DEVICE_STORE_VERSION");
                return Task.FromResult(string.IsNullOrWhiteSpace(store) ? InstalledVersionNumber : store.Trim());
            }

            public async Task<bool> IsUsingLatestVersion()
            {
                string latest = await GetLatestVersionNumber(), installed = InstalledVersionNumber;
                if (Version.TryParse(latest, out var l) && Version.TryParse(installed, out var i)) return i >= l;
                return string.Equals(latest, installed, StringComparison.OrdinalIgnoreCase);
            }

            public async Task OpenAppInStore() => await DeviceRequests.Post("store", InstalledVersionNumber, null, "latest " + await GetLatestVersionNumber());
        }
    }
}
