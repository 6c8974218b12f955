// Stand-in for Xamarin.Forms.Maps: the map view (region, pins, map type), positions and distances,
// and the geocoder, which asks the Google geocoding service the app already uses. Its address is the
// setting GOOGLE_MAPS_URL (the app's `…/maps/api/` base, e.g. http://127.0.0.1:5080/google/), else Google's.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace Xamarin
{
    public static class FormsMaps
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(object activity, object bundle) => IsInitialized = true;
    }
}

namespace Xamarin.Forms.Maps
{
    public struct Position : IEquatable<Position>
    {
        public Position(double latitude, double longitude)
        {
            Latitude = Math.Min(Math.Max(latitude, -90.0), 90.0);
            Longitude = Math.Min(Math.Max(longitude, -180.0), 180.0);
        }

        public double Latitude { get; }
        public double Longitude { get; }

        public bool Equals(Position other) => Latitude == other.Latitude && Longitude == other.Longitude;
        public override bool Equals(object obj) => obj is Position p && Equals(p);
        public override int GetHashCode() => HashCode.Combine(Latitude, Longitude);
        public static bool operator ==(Position a, Position b) => a.Equals(b);
        public static bool operator !=(Position a, Position b) => !a.Equals(b);
        public override string ToString() => FormattableString.Invariant($"{Latitude},{Longitude}");
    }

    public struct Distance
    {
        const double MetersPerMile = 1609.344, MetersPerKilometer = 1000.0;

        public Distance(double meters) { Meters = meters; }

        public double Meters { get; }
        public double Miles => Meters / MetersPerMile;
        public double Kilometers => Meters / MetersPerKilometer;

        public static Distance FromMeters(double meters) => new Distance(meters);
        public static Distance FromMiles(double miles) => new Distance(miles * MetersPerMile);
        public static Distance FromKilometers(double kilometers) => new Distance(kilometers * MetersPerKilometer);
    }

    public sealed class MapSpan
    {
        const double EarthRadiusKm = 6371;

        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = Math.Min(Math.Max(latitudeDegrees, 8.993216059187306E-06), 90.0);
            LongitudeDegrees = Math.Min(Math.Max(longitudeDegrees, 8.993216059187306E-06), 180.0);
        }

        public Position Center { get; }
        public double LatitudeDegrees { get; }
        public double LongitudeDegrees { get; }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            double latDegrees = 2 * radius.Kilometers / EarthRadiusKm * 180 / Math.PI;
            double cos = Math.Cos(center.Latitude * Math.PI / 180);
            return new MapSpan(center, latDegrees, cos < 1e-9 ? 180 : latDegrees / cos);
        }
    }

    public enum MapType { Street, Satellite, Hybrid }

    public enum PinType { Generic, Place, SavedPin, SearchResult }

    public class PinClickedEventArgs : EventArgs
    {
        public bool HideInfoWindow { get; set; }
    }

    public class Pin : Element
    {
        public static readonly BindableProperty TypeProperty = BindableProperty.Create(nameof(Type), typeof(PinType), typeof(Pin), PinType.Generic);
        public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(Position), typeof(Pin), default(Position));
        public static readonly BindableProperty AddressProperty = BindableProperty.Create(nameof(Address), typeof(string), typeof(Pin), null);
        public static readonly BindableProperty LabelProperty = BindableProperty.Create(nameof(Label), typeof(string), typeof(Pin), null);

        public PinType Type { get => (PinType)GetValue(TypeProperty); set => SetValue(TypeProperty, value); }
        public Position Position { get => (Position)GetValue(PositionProperty); set => SetValue(PositionProperty, value); }
        public string Address { get => (string)GetValue(AddressProperty); set => SetValue(AddressProperty, value); }
        public string Label { get => (string)GetValue(LabelProperty); set => SetValue(LabelProperty, value); }

        public event EventHandler<PinClickedEventArgs> MarkerClicked;

        /// <summary>A tap on the pin's marker.</summary>
        public bool SendMarkerClick()
        {
            var args = new PinClickedEventArgs();
            MarkerClicked?.Invoke(this, args);
            return args.HideInfoWindow;
        }

        public override string ToString() => (Label ?? Address ?? "") + " (" + Position + ")";
    }

    public class Map : View
    {
        public static readonly BindableProperty MapTypeProperty = BindableProperty.Create(nameof(MapType), typeof(MapType), typeof(Map), MapType.Street);
        public static readonly BindableProperty IsShowingUserProperty = BindableProperty.Create(nameof(IsShowingUser), typeof(bool), typeof(Map), false);
        public static readonly BindableProperty HasZoomEnabledProperty = BindableProperty.Create(nameof(HasZoomEnabled), typeof(bool), typeof(Map), true);

        readonly ObservableCollection<Pin> pins = new ObservableCollection<Pin>();

        public Map() { pins.CollectionChanged += (s, e) => { foreach (Pin p in e.NewItems ?? new Pin[0]) p.Parent = this; }; }

        public MapType MapType { get => (MapType)GetValue(MapTypeProperty); set => SetValue(MapTypeProperty, value); }
        public bool IsShowingUser { get => (bool)GetValue(IsShowingUserProperty); set => SetValue(IsShowingUserProperty, value); }
        public bool HasZoomEnabled { get => (bool)GetValue(HasZoomEnabledProperty); set => SetValue(HasZoomEnabledProperty, value); }

        public IList<Pin> Pins => pins;

        /// <summary>The region shown, set by MoveToRegion.</summary>
        public MapSpan VisibleRegion { get; private set; }

        public void MoveToRegion(MapSpan mapSpan)
        {
            VisibleRegion = mapSpan ?? throw new ArgumentNullException(nameof(mapSpan));
            OnPropertyChanged(nameof(VisibleRegion));
        }
    }

    public class Geocoder
    {
        const string GoogleKey = "YOUR_GOOGLE_API_KEY";
        static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        public async Task<IEnumerable<Position>> GetPositionsForAddressAsync(string address)
        {
            if (address == null) throw new ArgumentNullException(nameof(address));
            return (await QueryAsync("address=" + Uri.EscapeDataString(address)))
                .Select(r => r.GetProperty("geometry").GetProperty("location"))
                .Select(l => new Position(l.GetProperty("lat").GetDouble(), l.GetProperty("lng").GetDouble())).ToList();
        }

        public async Task<IEnumerable<string>> GetAddressesForPositionAsync(Position position) =>
            (await QueryAsync("latlng=" + position.Latitude.ToString(CultureInfo.InvariantCulture) + "," + position.Longitude.ToString(CultureInfo.InvariantCulture)))
                .Select(r => r.GetProperty("formatted_address").GetString()).ToList();

        static async Task<List<JsonElement>> QueryAsync(string query)
        {
            string baseUrl = Environment.GetEnvironmentVariable("GOOGLE_MAPS_URL");
            if (string.IsNullOrWhiteSpace(baseUrl)) baseUrl = "https://maps.googleapis.com/maps/api/";
            string url = baseUrl.TrimEnd('/') + "/geocode/json?" + query + "&key=" + GoogleKey;
            using var response = await http.GetAsync(url);
            response.EnsureSuccessStatusCode();
            using var doc = JsonDocument.Parse(await response.Content.ReadAsStringAsync());
            string status = doc.RootElement.TryGetProperty("status", out var s) ? s.GetString() : "OK";
            if (status == "ZERO_RESULTS") return new List<JsonElement>();
            if (status != "OK") throw new HttpRequestException("Geocoding failed: " + status);
            return doc.RootElement.GetProperty("results").EnumerateArray().Select(r => r.Clone()).ToList();
        }
    }
}
