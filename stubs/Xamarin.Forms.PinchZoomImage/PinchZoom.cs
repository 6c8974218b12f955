// Stand-in for Xamarin.Forms.PinchZoomImage: a ContentView whose content a pinch scales (1x to 4x)
// around the pinch's origin.
using System;

namespace Xamarin.Forms.PinchZoomImage
{
    public class PinchZoom : ContentView
    {
        public PinchZoom()
        {
            var pinch = new PinchGestureRecognizer();
            pinch.PinchUpdated += OnPinchUpdated;
            GestureRecognizers.Add(pinch);
        }

        void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            if (Content == null) return;
            if (e.Status == GestureStatus.Started)
            {
                Content.AnchorX = e.ScaleOrigin.X;
                Content.AnchorY = e.ScaleOrigin.Y;
            }
            else if (e.Status == GestureStatus.Running)
                Content.Scale = Math.Min(Math.Max(Content.Scale * e.Scale, 1), 4);
        }
    }
}
