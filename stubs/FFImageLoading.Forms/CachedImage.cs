// Stand-in for FFImageLoading.Forms: CachedImage is a Forms Image that keeps the loading options the
// pages set; the image itself loads as any Forms image does.
namespace FFImageLoading.Forms
{
    using Xamarin.Forms;

    public class CachedImage : Image
    {
        public static readonly BindableProperty BitmapOptimizationsProperty =
            BindableProperty.Create(nameof(BitmapOptimizations), typeof(bool?), typeof(CachedImage), null);

        public static readonly BindableProperty DownsampleToViewSizeProperty =
            BindableProperty.Create(nameof(DownsampleToViewSize), typeof(bool), typeof(CachedImage), false);

        public bool? BitmapOptimizations { get => (bool?)GetValue(BitmapOptimizationsProperty); set => SetValue(BitmapOptimizationsProperty, value); }

        public bool DownsampleToViewSize { get => (bool)GetValue(DownsampleToViewSizeProperty); set => SetValue(DownsampleToViewSizeProperty, value); }
    }
}

namespace FFImageLoading.Forms.Platform
{
    public static class CachedImageRenderer
    {
        public static bool? FastRenderer { get; private set; }

        public static void Init(bool? enableFastRenderer) => FastRenderer = enableFastRenderer;
    }
}
