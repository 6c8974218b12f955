// Stand-in for Xamarin.Essentials (device side): what the app hands to the device leaves here.
// Every dial, e-mail, share, browser, launcher, maps or store request is kept in order and raised
// as an event, so the device shows it on its screen.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public sealed class DeviceRequest
    {
        public string Kind { get; internal set; }
        public string Target { get; internal set; }
        public string Title { get; internal set; }
        public string Text { get; internal set; }
        public IReadOnlyList<string> Files { get; internal set; }
        public DateTime Time { get; internal set; }

        public override string ToString() =>
            Kind + ": " + string.Join(" | ", new[] { Title, Target, Text, string.Join(", ", Files) }.Where(s => !string.IsNullOrEmpty(s)));
    }

    public static class DeviceRequests
    {
        static readonly List<DeviceRequest> requests = new List<DeviceRequest>();

        /// <summary>Raised for each request the app hands to the device.</summary>
        public static event EventHandler<DeviceRequest> Requested;

        public static IReadOnlyList<DeviceRequest> All { get { lock (requests) return requests.ToArray(); } }

        public static Task Post(string kind, string target, string title = null, string text = null, IEnumerable<string> files = null)
        {
            var r = new DeviceRequest { Kind = kind, Target = target, Title = title, Text = text, Files = new List<string>(files ?? Array.Empty<string>()), Time = DateTime.Now };
            lock (requests) requests.Add(r);
            Requested?.Invoke(null, r);
            return Task.CompletedTask;
        }
    }

    static class DeviceSettings
    {
        internal static string Get(string name) => Environment.GetEnvironmentVariable(name);
    }
}
