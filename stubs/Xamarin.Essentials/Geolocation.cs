// Stand-in for Xamarin.Essentials: Geolocation, Location and Placemark.
// The position comes from the device setting DEVICE_GPS "lat,lon" (decimal point); DEVICE_GPS=off means
// location is switched off. Unset, the device stands at 40.4168,-3.7038.
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class Location
    {
        public Location(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; Timestamp = DateTimeOffset.UtcNow; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double? Altitude { get; set; }
        public DateTimeOffset Timestamp { get; set; }
    }

    public class Placemark
    {
        public string AdminArea { get; set; }
        public string SubAdminArea { get; set; }
        public string Locality { get; set; }
        public string SubLocality { get; set; }
        public string PostalCode { get; set; }

        public override string ToString() =>
            string.Join(", ", new[] { SubAdminArea, SubLocality, Locality, PostalCode, AdminArea }.Where(s => !string.IsNullOrEmpty(s)).Distinct());
    }

    public enum GeolocationAccuracy { Default = 0, Lowest = 1, Low = 2, Medium = 3, High = 4, Best = 5 }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy) { DesiredAccuracy = accuracy; }
        public GeolocationAccuracy DesiredAccuracy { get; set; }
    }

    public static class Geolocation
    {
        public const double DefaultLatitude = 40.4168, DefaultLongitude = -3.7038;

        public static Task<Location> GetLocationAsync(GeolocationRequest request)
        {
            string gps = DeviceSettings.Get("DEVICE_GPS");
            if (string.IsNullOrWhiteSpace(gps)) return Task.FromResult(new Location(DefaultLatitude, DefaultLongitude));
            if (gps.Trim().Equals("off", StringComparison.OrdinalIgnoreCase))
                throw new FeatureNotEnabledException("Location services are not enabled on device.");
            string[] parts = gps.Split(',');
            return Task.FromResult(new Location(double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture)));
        }
    }
}
