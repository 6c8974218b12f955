// Stand-in for Xamarin.Essentials: Launcher, Browser, Email, PhoneDialer, Share, Map and Clipboard.
// What leaves the app is handed to the device through DeviceRequests.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class FileBase
    {
        public FileBase(string fullPath) { FullPath = fullPath; }
        public string FullPath { get; }
    }

    public class ReadOnlyFile : FileBase { public ReadOnlyFile(string fullPath) : base(fullPath) { } }

    public class ShareFile : FileBase { public ShareFile(string fullPath) : base(fullPath) { } }

    public class EmailAttachment : FileBase { public EmailAttachment(string fullPath) : base(fullPath) { } }

    public class OpenFileRequest
    {
        public string Title { get; set; }
        public ReadOnlyFile File { get; set; }
    }

    public static class Launcher
    {
        public static Task OpenAsync(Uri uri) => DeviceRequests.Post("open", uri?.ToString() ?? throw new ArgumentNullException(nameof(uri)));

        public static Task OpenAsync(OpenFileRequest request) => DeviceRequests.Post("open", request.File.FullPath, request.Title, null, new[] { request.File.FullPath });
    }

    public enum BrowserLaunchMode { SystemPreferred = 0, External = 1 }

    public static class Browser
    {
        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode) =>
            DeviceRequests.Post("browser", new Uri(uri).ToString(), null, launchMode.ToString());
    }

    public class EmailMessage
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public List<string> To { get; set; } = new List<string>();
        public List<EmailAttachment> Attachments { get; set; } = new List<EmailAttachment>();
    }

    public static class Email
    {
        public static Task ComposeAsync(EmailMessage message) =>
            DeviceRequests.Post("email", string.Join(", ", message.To ?? new List<string>()), message.Subject, message.Body, message.Attachments?.Select(a => a.FullPath));
    }

    public static class PhoneDialer
    {
        public static void Open(string number)
        {
            if (string.IsNullOrWhiteSpace(number)) throw new ArgumentNullException(nameof(number));
            DeviceRequests.Post("dial", number);
        }
    }

    public class ShareTextRequest
    {
        public string Title { get; set; }
        public string Text { get; set; }
    }

    public class ShareFileRequest
    {
        public string Title { get; set; }
        public ShareFile File { get; set; }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareTextRequest request) => DeviceRequests.Post("share", null, request.Title, request.Text);

        public static Task RequestAsync(ShareFileRequest request) => DeviceRequests.Post("share", request.File.FullPath, request.Title, null, new[] { request.File.FullPath });
    }

    public enum NavigationMode { None = 0, Default = 1, Bicycling = 2, Driving = 3, Transit = 4, Walking = 5 }

    public class MapLaunchOptions
    {
        public string Name { get; set; }
        public NavigationMode NavigationMode { get; set; }
    }

    public static class Map
    {
        public static Task OpenAsync(Location location, MapLaunchOptions options) =>
            DeviceRequests.Post("map", FormattableString.Invariant($"{location.Latitude},{location.Longitude}"), options?.Name, options?.NavigationMode.ToString());

        public static Task OpenAsync(Placemark placemark, MapLaunchOptions options) =>
            DeviceRequests.Post("map", placemark.ToString(), options?.Name, options?.NavigationMode.ToString());
    }

    public static class Clipboard
    {
        static string text;

        public static bool HasText => !string.IsNullOrEmpty(text);

        public static Task SetTextAsync(string value) { text = value; return Task.CompletedTask; }

        public static Task<string> GetTextAsync() => Task.FromResult(text);
    }
}
