// Stand-in for SkiaSharp.Views.Forms: SKCanvasView paints into a real SKSurface of the view's size
// (WidthRequest/HeightRequest, else 600x400 before layout) when InvalidateSurface is called, and raises
// Touch for the touches the device feeds through SendTouch.
using System;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public enum SKTouchAction { Entered, Pressed, Moved, Released, Cancelled, Exited, WheelChanged }

    public class SKTouchEventArgs : EventArgs
    {
        public SKTouchEventArgs(long id, SKTouchAction type, SKPoint location, bool inContact)
        {
            Id = id; ActionType = type; Location = location; InContact = inContact;
        }

        public long Id { get; }
        public SKTouchAction ActionType { get; }
        public SKPoint Location { get; }
        public bool InContact { get; }
        public bool Handled { get; set; }
    }

    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info) { Surface = surface; Info = info; }

        public SKSurface Surface { get; }
        public SKImageInfo Info { get; }
    }

    public class SKCanvasView : View
    {
        public static readonly BindableProperty EnableTouchEventsProperty =
            BindableProperty.Create(nameof(EnableTouchEvents), typeof(bool), typeof(SKCanvasView), false);

        SKSurface surface;

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;
        public event EventHandler<SKTouchEventArgs> Touch;

        public bool EnableTouchEvents { get => (bool)GetValue(EnableTouchEventsProperty); set => SetValue(EnableTouchEventsProperty, value); }

        /// <summary>Paints now: the surface is kept between paints (the app may snapshot it after its handler awaits).</summary>
        public void InvalidateSurface()
        {
            var info = new SKImageInfo(Side(Width, WidthRequest, 600), Side(Height, HeightRequest, 400), SKColorType.Rgba8888, SKAlphaType.Premul);
            if (surface == null || surface.Canvas.DeviceClipBounds.Width != info.Width || surface.Canvas.DeviceClipBounds.Height != info.Height)
            {
                surface?.Dispose();
                surface = SKSurface.Create(info);
            }
            OnPaintSurface(new SKPaintSurfaceEventArgs(surface, info));
        }

        /// <summary>A touch from the device; returns whether the app handled it. inContact defaults to Pressed/Moved.</summary>
        public bool SendTouch(SKTouchAction action, SKPoint location, long id = 0, bool? inContact = null)
        {
            if (!EnableTouchEvents) return false;
            var e = new SKTouchEventArgs(id, action, location, inContact ?? (action == SKTouchAction.Pressed || action == SKTouchAction.Moved));
            OnTouch(e);
            return e.Handled;
        }

        protected virtual void OnPaintSurface(SKPaintSurfaceEventArgs e) => PaintSurface?.Invoke(this, e);

        protected virtual void OnTouch(SKTouchEventArgs e) => Touch?.Invoke(this, e);

        static int Side(double actual, double request, int fallback) => actual > 0 ? (int)actual : request > 0 ? (int)request : fallback;
    }
}
