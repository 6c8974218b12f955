/*
 * One stroke of a finger-drawn signature: an SkiaSharp path, which starts empty, plus the colour
 * and width used to paint it.
 */
using SkiaSharp;
using Xamarin.Forms;

namespace es.talsaro.pgamobile.v2.core.signature
{
    class FingerPaintPolyline
    {
        public FingerPaintPolyline()
        {
            Path = new SKPath();
        }

        public SKPath Path { set; get; }
        public Color StrokeColor { set; get; }
        public float StrokeWidth { set; get; }
    }
}
