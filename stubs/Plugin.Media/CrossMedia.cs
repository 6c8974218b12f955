// Stand-in for Plugin.Media: the device camera. A shot is the picture the device hands over
// (Shutter, set by the device), else the next file of the device setting DEVICE_CAMERA_PICTURE
// (paths separated by ';'; after the last one the camera is closed once, as a person ends a series
// of shots, then the roll starts again), else a blank JPEG. The shot is scaled and compressed as the options ask.
using System;
using System.IO;
using System.Threading.Tasks;
using SkiaSharp;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize { Small, Medium, Large, Full, Custom }

    public enum CameraDevice { Rear, Front }

    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }
        public string Name { get; set; }
        public bool SaveToAlbum { get; set; }
        public CameraDevice DefaultCamera { get; set; }
        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;
        public int CustomPhotoSize { get; set; } = 100;
        public int CompressionQuality { get; set; } = 100;
    }

    public sealed class MediaFile : IDisposable
    {
        readonly byte[] data;

        public MediaFile(string path, byte[] data) { Path = path; this.data = data; }

        /// <summary>The file the picture came from (null for a blank picture).</summary>
        public string Path { get; }

        public Stream GetStream() => new MemoryStream(data, false);

        public void Dispose() { }
    }

    public interface IMedia
    {
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
    }
}

namespace Plugin.Media
{
    using Plugin.Media.Abstractions;

    public static class CrossMedia
    {
        static readonly Lazy<MediaImplementation> current = new Lazy<MediaImplementation>(() => new MediaImplementation());

        public static IMedia Current => current.Value;
    }

    public sealed class MediaImplementation : IMedia
    {
        int shot;

        /// <summary>The device's camera: returns the picture file taken, "" for a blank picture, or null when closed without a shot.</summary>
        public static Func<StoreCameraMediaOptions, Task<string>> Shutter { get; set; }

        public bool IsCameraAvailable => true;

        public bool IsTakePhotoSupported => true;

        public async Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            string path = Shutter != null ? await Shutter(options) : NextOfRoll();
            if (path == null) return null;
            byte[] data = path.Length == 0 ? null : await File.ReadAllBytesAsync(path);
            return new MediaFile(path.Length == 0 ? null : path, Process(data, options));
        }

        string NextOfRoll()
        {
            string[] roll = (Environment.GetEnvironmentVariable("DEVICE_CAMERA_PICTURE") ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            lock (this)
            {
                if (shot >= Math.Max(roll.Length, 1)) { shot = 0; return null; }
                string path = roll.Length == 0 ? "" : roll[shot];
                shot++;
                return path;
            }
        }

        static byte[] Process(byte[] data, StoreCameraMediaOptions options)
        {
            using var picture = data == null ? Blank() : SKBitmap.Decode(data);
            if (picture == null) return data;
            int percent = options.PhotoSize switch { PhotoSize.Small => 25, PhotoSize.Medium => 50, PhotoSize.Large => 75, PhotoSize.Custom => Math.Clamp(options.CustomPhotoSize, 1, 100), _ => 100 };
            using var scaled = percent == 100 ? picture.Copy() : picture.Resize(new SKImageInfo(Math.Max(1, picture.Width * percent / 100), Math.Max(1, picture.Height * percent / 100)), new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear));
            using var jpeg = scaled.Encode(SKEncodedImageFormat.Jpeg, Math.Clamp(options.CompressionQuality, 1, 100));
            return jpeg.ToArray();
        }

        static SKBitmap Blank()
        {
            var b = new SKBitmap(1024, 768);
            b.Erase(SKColors.White);
            return b;
        }
    }
}
