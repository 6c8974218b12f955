// Stand-in for SignaturePad.Forms: a pad that keeps the strokes the device draws on it (AddStroke),
// shows its caption, prompt and clear button, and renders the strokes to PNG or JPEG through SkiaSharp.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SkiaSharp;
using Xamarin.Forms;

namespace SignaturePad.Forms
{
    public enum SignatureImageFormat { Png, Jpeg }

    public class SignaturePadView : ContentView
    {
        public static readonly BindableProperty StrokeColorProperty = BindableProperty.Create(nameof(StrokeColor), typeof(Color), typeof(SignaturePadView), Color.Black);
        public static readonly BindableProperty StrokeWidthProperty = BindableProperty.Create(nameof(StrokeWidth), typeof(float), typeof(SignaturePadView), 2f);
        public static readonly BindableProperty CaptionTextProperty = BindableProperty.Create(nameof(CaptionText), typeof(string), typeof(SignaturePadView), "Sign here");
        public static readonly BindableProperty CaptionTextColorProperty = BindableProperty.Create(nameof(CaptionTextColor), typeof(Color), typeof(SignaturePadView), Color.Gray);
        public static readonly BindableProperty PromptTextProperty = BindableProperty.Create(nameof(PromptText), typeof(string), typeof(SignaturePadView), "X");
        public static readonly BindableProperty ClearTextProperty = BindableProperty.Create(nameof(ClearText), typeof(string), typeof(SignaturePadView), "Clear");
        public static readonly BindableProperty ClearTextColorProperty = BindableProperty.Create(nameof(ClearTextColor), typeof(Color), typeof(SignaturePadView), Color.Gray);

        readonly List<Point[]> strokes = new List<Point[]>();
        readonly Button clearButton;

        public SignaturePadView()
        {
            var prompt = new Label();
            var caption = new Label { HorizontalOptions = LayoutOptions.Center };
            clearButton = new Button { HorizontalOptions = LayoutOptions.End, IsVisible = false, BackgroundColor = Color.Transparent };
            prompt.SetBinding(Label.TextProperty, new Binding(nameof(PromptText), source: this));
            caption.SetBinding(Label.TextProperty, new Binding(nameof(CaptionText), source: this));
            caption.SetBinding(Label.TextColorProperty, new Binding(nameof(CaptionTextColor), source: this));
            clearButton.SetBinding(Button.TextProperty, new Binding(nameof(ClearText), source: this));
            clearButton.SetBinding(Button.TextColorProperty, new Binding(nameof(ClearTextColor), source: this));
            clearButton.Clicked += (s, e) => Clear();
            Content = new StackLayout { Children = { clearButton, prompt, caption } };
        }

        public Color StrokeColor { get => (Color)GetValue(StrokeColorProperty); set => SetValue(StrokeColorProperty, value); }
        public float StrokeWidth { get => (float)GetValue(StrokeWidthProperty); set => SetValue(StrokeWidthProperty, value); }
        public string CaptionText { get => (string)GetValue(CaptionTextProperty); set => SetValue(CaptionTextProperty, value); }
        public Color CaptionTextColor { get => (Color)GetValue(CaptionTextColorProperty); set => SetValue(CaptionTextColorProperty, value); }
        public string PromptText { get => (string)GetValue(PromptTextProperty); set => SetValue(PromptTextProperty, value); }
        public string ClearText { get => (string)GetValue(ClearTextProperty); set => SetValue(ClearTextProperty, value); }
        public Color ClearTextColor { get => (Color)GetValue(ClearTextColorProperty); set => SetValue(ClearTextColorProperty, value); }

        public bool IsBlank => strokes.Count == 0;

        /// <summary>A stroke drawn on the pad by the device, in pad coordinates.</summary>
        public void AddStroke(IEnumerable<Point> points)
        {
            var stroke = points.ToArray();
            if (stroke.Length == 0) return;
            strokes.Add(stroke);
            clearButton.IsVisible = true;
        }

        public void Clear()
        {
            strokes.Clear();
            clearButton.IsVisible = false;
        }

        public Task<Stream> GetImageStreamAsync(SignatureImageFormat format, Color strokeColor, Color fillColor) =>
            GetImageStreamAsync(format, strokeColor, fillColor, Size.Zero);

        /// <summary>Null when blank. Crops to the strokes (or takes the pad's size) and scales to the size asked for, if any.</summary>
        public Task<Stream> GetImageStreamAsync(SignatureImageFormat format, Color strokeColor, Color fillColor, Size size, bool shouldCrop = true, bool keepAspectRatio = true)
        {
            if (IsBlank) return Task.FromResult<Stream>(null);
            float pad = StrokeWidth * 2;
            SKRect bounds = shouldCrop
                ? new SKRect((float)strokes.SelectMany(s => s).Min(p => p.X) - pad, (float)strokes.SelectMany(s => s).Min(p => p.Y) - pad,
                             (float)strokes.SelectMany(s => s).Max(p => p.X) + pad, (float)strokes.SelectMany(s => s).Max(p => p.Y) + pad)
                : new SKRect(0, 0, (float)(Width > 0 ? Width : Math.Max(WidthRequest, 300)), (float)(Height > 0 ? Height : Math.Max(HeightRequest, 150)));
            float sx = size.Width > 0 ? (float)size.Width / bounds.Width : 1, sy = size.Height > 0 ? (float)size.Height / bounds.Height : 1;
            if (keepAspectRatio) sx = sy = Math.Min(sx, sy);
            var info = new SKImageInfo(Math.Max(1, (int)Math.Ceiling(bounds.Width * sx)), Math.Max(1, (int)Math.Ceiling(bounds.Height * sy)));
            using var surface = SKSurface.Create(info);
            var canvas = surface.Canvas;
            canvas.Clear(ToSk(fillColor));
            canvas.Scale(sx, sy);
            canvas.Translate(-bounds.Left, -bounds.Top);
            using var paint = new SKPaint { Color = ToSk(strokeColor), StrokeWidth = StrokeWidth, Style = SKPaintStyle.Stroke, StrokeCap = SKStrokeCap.Round, StrokeJoin = SKStrokeJoin.Round, IsAntialias = true };
            foreach (var stroke in strokes)
            {
                using var path = new SKPath();
                path.MoveTo((float)stroke[0].X, (float)stroke[0].Y);
                foreach (var p in stroke.Skip(1)) path.LineTo((float)p.X, (float)p.Y);
                if (stroke.Length == 1) path.LineTo((float)stroke[0].X + 0.1f, (float)stroke[0].Y);
                canvas.DrawPath(path, paint);
            }
            using var image = surface.Snapshot();
            using var data = image.Encode(format == SignatureImageFormat.Png ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg, 100);
            return Task.FromResult<Stream>(new MemoryStream(data.ToArray()));
        }

        static SKColor ToSk(Color c) => new SKColor((byte)(c.R * 255), (byte)(c.G * 255), (byte)(c.B * 255), (byte)(c.A * 255));
    }
}
