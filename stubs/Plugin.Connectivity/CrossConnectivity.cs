// Stand-in for Plugin.Connectivity: the connection state of the device, as Xamarin.Essentials reports it
// (device setting DEVICE_OFFLINE=1 takes the device off line).
using System;
using Xamarin.Essentials;

namespace Plugin.Connectivity.Abstractions
{
    public interface IConnectivity : IDisposable
    {
        bool IsConnected { get; }
    }
}

namespace Plugin.Connectivity
{
    using Plugin.Connectivity.Abstractions;

    public static class CrossConnectivity
    {
        public static bool IsSupported => true;

        public static IConnectivity Current => new ConnectivityImplementation();

        sealed class ConnectivityImplementation : IConnectivity
        {
            public bool IsConnected => Xamarin.Essentials.Connectivity.NetworkAccess == NetworkAccess.Internet;

            public void Dispose() { }
        }
    }
}
