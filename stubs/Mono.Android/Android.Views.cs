// Stand-in for the Android API (Android.Views, Android.Widget, Android.Webkit, Android.Animation, Android.Graphics,
// Android.Media): plain views without drawing, toasts, and bitmaps through SkiaSharp.
using System;
using System.IO;
using Android.Content;
using Android.Host;
using SkiaSharp;

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        public View() { }
        public View(Context context) { Context = context; }
        public Context Context { get; }
        public bool LongClickable { get; set; }
        public Android.Animation.StateListAnimator StateListAnimator { get; set; }

        public event EventHandler<LongClickEventArgs> LongClick;

        /// <summary>Raises LongClick as a long press on the view does.</summary>
        public bool PerformLongClick()
        {
            if (LongClick == null) return false;
            var e = new LongClickEventArgs(true);
            LongClick(this, e);
            return e.Handled;
        }

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled) { Handled = handled; }
            public bool Handled { get; set; }
        }
    }

    public class ViewGroup : View
    {
        public ViewGroup() { }
        public ViewGroup(Context context) : base(context) { }
    }
}

namespace Android.Widget
{
    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast : Java.Lang.Object
    {
        public string Text { get; private set; }
        public ToastLength Duration { get; private set; }
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { Text = text, Duration = duration };
        public void Show() => Phone.ShowToast(this);
        public override string ToString() => Text;
    }

    public class TextView : Android.Views.View
    {
        public TextView(Context context) : base(context) { }
        public string Text { get; set; }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
    }
}

namespace Android.Webkit
{
    public class WebSettings : Java.Lang.Object
    {
        public bool AllowUniversalAccessFromFileURLs { get; set; }
    }

    public class WebView : Android.Views.ViewGroup
    {
        public WebView(Context context) : base(context) { }
        public WebSettings Settings { get; } = new WebSettings();
        /// <summary>The last Url loaded.</summary>
        public string Url { get; private set; }
        public void LoadUrl(string url) => Url = url;
    }
}

namespace Android.Animation
{
    public class StateListAnimator : Java.Lang.Object { }
}

namespace Android.Graphics
{
    public class Bitmap : Java.Lang.Object
    {
        internal Bitmap(SKBitmap bitmap) { Skia = bitmap; }
        internal SKBitmap Skia { get; }
        public int Width => Skia.Width;
        public int Height => Skia.Height;

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            var sampling = filter ? new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.None) : new SKSamplingOptions(SKFilterMode.Nearest, SKMipmapMode.None);
            return new Bitmap(src.Skia.Resize(new SKImageInfo(dstWidth, dstHeight, src.Skia.ColorType, src.Skia.AlphaType), sampling));
        }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            using (var image = SKImage.FromBitmap(Skia))
            using (var data = image.Encode(format.Format, quality))
            {
                if (data == null) return false;
                data.SaveTo(stream);
                return true;
            }
        }

        protected override void Dispose(bool disposing) { if (disposing) Skia.Dispose(); }

        public sealed class CompressFormat : Java.Lang.Object
        {
            CompressFormat(SKEncodedImageFormat f) { Format = f; }
            internal SKEncodedImageFormat Format { get; }
            public static CompressFormat Jpeg { get; } = new CompressFormat(SKEncodedImageFormat.Jpeg);
            public static CompressFormat Png { get; } = new CompressFormat(SKEncodedImageFormat.Png);
        }
    }

    public static class BitmapFactory
    {
        /// <summary>Decodes an image; null when the bytes are not an image, as on Android.</summary>
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            var bytes = new byte[length];
            Array.Copy(data, offset, bytes, 0, length);
            var bitmap = SKBitmap.Decode(bytes);
            return bitmap == null ? null : new Bitmap(bitmap);
        }
    }
}

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object { }
}

namespace Android.Media
{
    [Flags]
    public enum RingtoneType { Ringtone = 1, Notification = 2, Alarm = 4, All = 7 }

    public static class RingtoneManager
    {
        public static Android.Net.Uri GetDefaultUri(RingtoneType type) =>
            Android.Net.Uri.Parse("content://settings/system/" + (type == RingtoneType.Notification ? "notification_sound" : type == RingtoneType.Alarm ? "alarm_alert" : "ringtone"));
    }
}
