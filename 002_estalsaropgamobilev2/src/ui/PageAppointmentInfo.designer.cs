using DLToolkit.Forms.Controls;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace es.talsaro.pgamobile.v2.ui
{
    public partial class PageAppointmentInfo : ContentPage
    {
        /// <summary>
        /// On WPF, job photos go in a horizontal scroll of layoutPhotos; elsewhere flvImages is
        /// added instead.
        /// </summary>
        private StackLayout slInfoAppointment;
        private ListView lvInfo;
        private StackLayout slWeather;
        private Button btWeather;
        private StackLayout slPhotosAndSketchTitle;
        private FlowListView flvImages;
        private StackLayout layoutPhotos;
        private StackLayout slPhotosAndSketchTitleClaim;
        private StackLayout layoutPhotosClaim;
        private StackLayout slWorkdone;
        private ListView lvWorkdone;
        private StackLayout slScales;
        private ListView lvScales;

        /// <summary>
        /// Builds the whole page in code: an info list, then weather, job photos, claim photos,
        /// work done and rate items, each section starting hidden until shown elsewhere.
        /// </summary>
        private void InitializeComponent()
        {
            Title = "Información";

            var content = new StackLayout();

            slInfoAppointment = new StackLayout();
            slInfoAppointment.Children.Add(CreateSectionHeader("\uF15C", "Datos del parte de trabajo"));
            lvInfo = new ListView
            {
                HasUnevenRows = false,
                HeightRequest = 630d,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never,
                Footer = "",
                ItemTemplate = new DataTemplate(CreateInfoCell)
            };
            slInfoAppointment.Children.Add(lvInfo);
            content.Children.Add(slInfoAppointment);

            slWeather = new StackLayout { IsVisible = false };
            slWeather.Children.Add(CreateSectionHeader("", "Clima y temperatura"));
            btWeather = new Button
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(5d),
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Button)),
                TextColor = Color.Gray,
                Style = (Style)Application.Current.Resources["button_fontawesome_transparent"]
            };
            slWeather.Children.Add(btWeather);
            content.Children.Add(slWeather);

            slPhotosAndSketchTitle = new StackLayout { IsVisible = false };
            slPhotosAndSketchTitle.Children.Add(CreateSectionHeader("\uF302", "Fotografías y dibujos del parte"));
            flvImages = new FlowListView
            {
                HeightRequest = 100d,
                Margin = new Thickness(5d),
                FlowColumnTemplate = new DataTemplate(CreateImageCell)
            };
            layoutPhotos = new StackLayout { Orientation = StackOrientation.Horizontal };
            var photosScroll = new ScrollView
            {
                Orientation = ScrollOrientation.Horizontal,
                Content = layoutPhotos
            };
            if (Device.RuntimePlatform == Device.WPF)
                slPhotosAndSketchTitle.Children.Add(photosScroll);
            else
                slPhotosAndSketchTitle.Children.Add(flvImages);
            content.Children.Add(slPhotosAndSketchTitle);

            slPhotosAndSketchTitleClaim = new StackLayout { IsVisible = false };
            slPhotosAndSketchTitleClaim.Children.Add(CreateSectionHeader("\uF302", "Fotografías y dibujos del siniestro"));
            layoutPhotosClaim = new StackLayout { Orientation = StackOrientation.Horizontal };
            slPhotosAndSketchTitleClaim.Children.Add(new ScrollView
            {
                Orientation = ScrollOrientation.Horizontal,
                Content = layoutPhotosClaim
            });
            content.Children.Add(slPhotosAndSketchTitleClaim);

            slWorkdone = new StackLayout { IsVisible = false };
            slWorkdone.Children.Add(CreateSectionHeader("\uF46D", "Trabajos realizados"));
            lvWorkdone = new ListView
            {
                HasUnevenRows = true,
                HeightRequest = 145d,
                Footer = "",
                VerticalOptions = LayoutOptions.Fill,
                ItemTemplate = new DataTemplate(CreateWorkdoneCell)
            };
            slWorkdone.Children.Add(lvWorkdone);
            content.Children.Add(slWorkdone);

            slScales = new StackLayout { IsVisible = false };
            slScales.Children.Add(CreateSectionHeader("\uF0AE", "Baremos seleccionados"));
            lvScales = new ListView
            {
                HasUnevenRows = true,
                HeightRequest = 130d,
                Footer = "",
                VerticalOptions = LayoutOptions.Fill,
                ItemTemplate = new DataTemplate(CreateScaleCell)
            };
            slScales.Children.Add(lvScales);
            content.Children.Add(slScales);

            Content = new ScrollView
            {
                Margin = new Thickness(5d),
                Content = content
            };
        }

        /// <summary>
        /// Returns a coloured bar with an icon glyph and a title; needs the "DefaultColor" and
        /// "FontForPlaftform" application resources or the casts throw.
        /// </summary>
        private static StackLayout CreateSectionHeader(string icon, string text)
        {
            var header = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = (Color)Application.Current.Resources["DefaultColor"]
            };
            // The icon label is hidden on WPF, so there the header shows only the title text.
            header.Children.Add(new Label
            {
                Text = icon,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(5d, 0d, 0d, 0d),
                TextColor = Color.White,
                IsVisible = Device.RuntimePlatform != Device.WPF,
                FontFamily = (OnPlatform<string>)Application.Current.Resources["FontForPlaftform"],
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            });
            header.Children.Add(new Label
            {
                Text = text,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.White,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            });
            return header;
        }

        private object CreateInfoCell() => BuildTextCell("HeadText", "DescriptionText");

        private object CreateImageCell()
        {
            var cachedImage = new CachedImage
            {
                WidthRequest = 150,
                BitmapOptimizations = true,
                DownsampleToViewSize = true,
                Margin = new Thickness(1),
                Aspect = Aspect.AspectFill
            };
            // Each image cell binds to LocalPath on the item.
            cachedImage.SetBinding(CachedImage.SourceProperty, "LocalPath");

            return new StackLayout { Children = { cachedImage } };
        }

        private object CreateWorkdoneCell() => BuildTextCell("ValueString", "FormattedDateWithoutIcon");

        private object CreateScaleCell() => BuildTextCell("QuantityAndCodeAndDescription", "InfoType");

        private TextCell BuildTextCell(string textPath, string detailPath)
        {
            var textCell = new TextCell
            {
                TextColor = DefaultColor,
                DetailColor = Color.Gray
            };
            textCell.SetBinding(TextCell.TextProperty, textPath);
            textCell.SetBinding(TextCell.DetailProperty, detailPath);

            return textCell;
        }

        /// <summary>
        /// The page's own resources are checked first, and the application resources are used as a
        /// fallback. If neither defines "DefaultColor", the application dictionary indexer throws.
        /// </summary>
        private Color DefaultColor =>
            Resources.TryGetValue("DefaultColor", out var color)
                ? (Color) color
                : (Color) Application.Current.Resources["DefaultColor"];
    }
}
