// Stand-in for Plugin.Geolocator: the device position, read as Xamarin.Essentials reads it
// (device setting DEVICE_GPS "lat,lon", "off" when location is switched off).
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public DateTimeOffset Timestamp { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Accuracy { get; set; }
    }

    public enum GeolocationError { PositionUnavailable, Unauthorized }

    public class GeolocationException : Exception
    {
        public GeolocationException(GeolocationError error) : base("A geolocation error occured: " + error) { Error = error; }
        public GeolocationError Error { get; }
    }

    public interface IGeolocator
    {
        double DesiredAccuracy { get; set; }
        bool IsGeolocationAvailable { get; }
        bool IsGeolocationEnabled { get; }
        Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false);
    }
}

namespace Plugin.Geolocator
{
    using Plugin.Geolocator.Abstractions;
    using Xamarin.Essentials;

    public static class CrossGeolocator
    {
        static readonly Lazy<IGeolocator> current = new Lazy<IGeolocator>(() => new GeolocatorImplementation());

        public static IGeolocator Current => current.Value;

        sealed class GeolocatorImplementation : IGeolocator
        {
            public double DesiredAccuracy { get; set; } = 100;

            public bool IsGeolocationAvailable => true;

            public bool IsGeolocationEnabled =>
                !string.Equals(Environment.GetEnvironmentVariable("DEVICE_GPS")?.Trim(), "off", StringComparison.OrdinalIgnoreCase);

            public async Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false)
            {
                Location l;
                try { l = await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Default)); }
                catch (FeatureNotEnabledException) { throw new GeolocationException(GeolocationError.PositionUnavailable); }
                return new Position { Latitude = l.Latitude, Longitude = l.Longitude, Timestamp = l.Timestamp, Accuracy = DesiredAccuracy };
            }
        }
    }
}
