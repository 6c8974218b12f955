/*
 * Builds the appointment detail page. The constructor fills list views from a DTOAppointmentDetail
 * made from the appointment, lays out one tappable card per general-info entry, and wires handlers
 * for viewing images, opening documents, a weather button and a save icon. The weather button
 * appears only for "Extrajudicial" appointments. It opens PageWeather only when the last recorded
 * departure position is known and the device is within 2 of it, measured by
 * Utils.calculateDistanceHaversine. Cards and then the save frame are queued onto the main thread
 * in creation order, so the save icon always lands after every card.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using es.talsaro.pgamobile.v2.core;
using es.talsaro.pgamobile.v2.core.dto;
using es.talsaro.pgamobile.v2.impl;
using es.talsaro.pgamobile.v2.logic;
using es.talsaro.pgamobile.v2.persistence;
using es.talsaro.pgamobile.v2.ws;
using FFImageLoading.Forms;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace es.talsaro.pgamobile.v2.ui
{
    public partial class PageAppointmentInfo : ContentPage
    {
        /// <summary>
        /// Receives the appointment to display and a PageState that is passed on, together with the
        /// appointment, to the location work started from the save icon.
        /// </summary>
        public PageAppointmentInfo(Appointments appointments, PageState pageState)
        {
            InitializeComponent();
            InitializeTemplates();

            // Only this appointment type gets a visible weather section. HeightRequest -1 lets the
            // section size to its content, while the else branch sets 0 to collapse it.
            if (appointments.type != null && appointments.type == "Extrajudicial")
            {
                slWeather.HeightRequest = -1;
                slWeather.IsVisible = true;
                btWeather.IsVisible = true;
                btWeather.Clicked += async (sender, args) =>
                {
                    // Loads the most recent HourAssistence stored for the appointment's elementId.
                    // Its start coordinates are the departure point that the forecast is tied to.
                    HourAssistence lastHourAssistence =
                        await new PersistenceHourAssistence()
                            .GetLastHourAssistence(appointments.elementId); //pillo la última

                    // With no stored record there is no departure point, so the user is told that
                    // a departure must have been recorded first.
                    if (lastHourAssistence == null)
                    {
                        await DisplayAlert("Aviso",
                            "Para descargar la previsión de tiempo es necesario que haya tomado la salida con PGA",
                            "Ok");
                        return;
                    }

                    // Coordinates are rounded to two decimals, for example 40.41678 becomes 40.42.
                    // The rounded values feed both the zero check and the location handed to
                    // PageWeather.
                    double latitude = Math.Round(lastHourAssistence.latitudeStart, 2);
                    double longitude = Math.Round(lastHourAssistence.longitudeStart, 2);

                    Location location = new Location(latitude, longitude);

                    // The check runs after rounding, so a start latitude of 0.004 rounds to 0 and
                    // is treated as a missing departure position.
                    if (latitude == 0 || longitude == 0)
                    {
                        await DisplayAlert("Aviso",
                            "Para descargar la previsión de tiempo es necesario que haya tomado la salida con PGA",
                            "Ok");
                        return;
                    }

                    // Reads the device's current position. A null result or a zero coordinate is
                    // reported as a GPS failure in the else branch.
                    var result = await Utils.getGeolocation(this);
                    if (result != null && result.latitude != 0 && result.longitude != 0)
                    {
                        try
                        {
                            // A distance above 2 blocks the forecast. For example, 2.5 shows an
                            // alert quoting that distance, while 1.8 falls through to navigation.
                            if (Utils.calculateDistanceHaversine(location, result) > 2)
                            {
                                await DisplayAlert("Aviso",
                                    $"La previsión de tiempo es solo para el desplazamiento, por tanto, debes de estar a menos de 2Km del lugar de la salida. Actualmente estás a {Utils.calculateDistanceHaversine(location, result)} Km.",
                                    "Ok");
                                return;
                            }
                        }
                        catch (Exception e)
                        {
                            // Any exception raised while computing the distance is reported as a
                            // GPS failure and ends the handler.
                            _ = DisplayAlert("Aviso", "No se han podido obtener las coordenadas GPS", "Ok");
                            return;
                        }
                    }
                    else
                    {
                        await DisplayAlert("Aviso", "No se han podido obtener las coordenadas GPS", "Ok");
                        return;
                    }

                    // PageWeather receives the rounded departure location rather than the device's
                    // current position.
                    await Navigation.PushAsync(new PageWeather(location, this, appointments));
                };
            }
            else
            {
                slWeather.HeightRequest = 0;
            }

            slPhotosAndSketchTitle.IsVisible = false;
            slPhotosAndSketchTitleClaim.IsVisible = false;

            // Both photo and sketch titles stay hidden unless carteIdElement is present with an
            // order above zero.
            if (appointments.carteIdElement != null && appointments.carteIdElement.order > 0)
            {
                slPhotosAndSketchTitle.IsVisible = true;
                slPhotosAndSketchTitleClaim.IsVisible = true;
            }

            // The DTO splits the appointment into the separate lists bound below, plus ImageList
            // and InfoGeneralList, which are handled further down.
            DTOAppointmentDetail dtoAppointmentDetail = new DTOAppointmentDetail(appointments);

            lvInfo.ItemsSource = dtoAppointmentDetail.DetailList;

            lvScales.ItemsSource = dtoAppointmentDetail.ScaleList;

            lvWorkdone.ItemsSource = dtoAppointmentDetail.WorkDoneList;

            var flvImagesGestureTapped = new TapGestureRecognizer();
            flvImagesGestureTapped.Command = new Command(() => { });

            flvImages.GestureRecognizers.Add(flvImagesGestureTapped);

            // Task.Yield lets the tap finish before the handler continues. The whole info layout
            // is disabled until navigation completes, which blocks repeated taps from opening
            // several image pages.
            flvImages.FlowItemTapped += async (sender, e) =>
                        {
                            await Task.Yield();

                            if (flvImages.FlowLastTappedItem == null)
                                return;

                            slInfoAppointment.IsEnabled = false;

                            var selectedItem = flvImages.FlowLastTappedItem;

                            DTOAppointmentDetailImage dtoAppointmentDetailImage =
                                (DTOAppointmentDetailImage) selectedItem;
                            try
                            {
                                // The factory builds a new MemoryStream from the item's bytes each
                                // time the source is read, so the image can be loaded more than
                                // once.
                                var imageSource = ImageSource.FromStream(() => new MemoryStream(dtoAppointmentDetailImage.sourcebytes));
                                await Navigation.PushAsync(new PageImage(new DTOAppointmentDetailImage() {ImageSourceTMP = imageSource}));
                            }
                            catch (Exception ex)
                            {
                                await DisplayAlert("Mensaje de error",
                                   $"Ha ocurrido el siguiente error al intentar abrir la imagen: {ex.Message}", "Cerrar");
                            }                          

                            await Task.Yield();
                            slInfoAppointment.IsEnabled = true;
                        };

            // buildImages turns the DTO image list into the array shown in the flow list and also
            // returns a sketch item through the out parameter.
            DTOAppointmentDetailImage[] dtoAppointmentDetailImageArray =
                buildImages(dtoAppointmentDetail.ImageList,
                    out DTOAppointmentDetailImage dtoAppointmentDetailImageSketch);

            flvImages.SeparatorVisibility = SeparatorVisibility.None;

            flvImages.FlowItemsSource = dtoAppointmentDetailImageArray;

            // Each general-info entry becomes a white card with a title, an optional authorised
            // image, a creation label and its data text. Tapping the card opens the entry's
            // content.
            dtoAppointmentDetail.InfoGeneralList.ForEach(e =>
            {
                StackLayout stackLayout = new StackLayout();
                stackLayout.Padding = new Thickness(0, 0, 5, 20);
                stackLayout.BackgroundColor = Color.White;
                stackLayout.GestureRecognizers.Add(
                    new TapGestureRecognizer
                    {
                        Command = new Command(() =>
                        {
                            stackLayout.IsEnabled = false;
                            string path;

                            // Content is chosen in this order: Base64 data is shown in PageImage,
                            // then an existing local file, and otherwise the remote path. A
                            // local_path of "-" counts as absent.
                            if (e.Base64 != null)
                            {
                                byte[] sourcedocumentbytes = Convert.FromBase64String(e.Base64);

                                Navigation.PushAsync(new PageImage(new DTOAppointmentDetailImage()
                                         {ImageSourceTMP = ImageSource.FromStream(() => new MemoryStream(sourcedocumentbytes))}));
                                stackLayout.IsEnabled = true;
                                return;
                            }
                            else if (e.local_path != null && e.local_path != "-" && File.Exists(e.local_path))
                            {
                                path = e.local_path;
                            }
                            else
                            {
                                path = e.remote_path;
                            }

                            // When no Base64 is present and remote_path is null, nothing is opened
                            // and the card is simply re-enabled.
                            if (path != null)
                                try
                                {
                                    // Exceptions from building the Uri or from opening it are
                                    // shown to the user instead of escaping the tap command.
                                    Device.OpenUri(new Uri(path));
                                }
                                catch (Exception ex)
                                {
                                    DisplayAlert("Mensaje de error",
                                        $"Ha ocurrido el siguiente error al intentar abrir el PDF: {ex.Message}", "Cerrar");
                                }

                            stackLayout.IsEnabled = true;
                        })
                    });

                stackLayout.AddChild(new Label
                {
                    Text = e.Nombre,
                    Margin = new Thickness(20, 0),
                    FontSize = Device.GetNamedSize(NamedSize.Large, stackLayout.GetType())
                });

                // The image is added only when it exists and the entry is authorised.
                if (e.Imagen != null && e.Autorizado)
                {
                    Grid grid = new Grid();

                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                    // The authorisation icon frame and the image share grid cell (0,0), so they
                    // overlap, with the icon aligned to the top end of the cell.
                    Frame frame2 = Utils.buildFrame(new Utils.FrameConfig
                    {
                        Icon = Utils.Read("icon_auth.png"),
                        IconSize = new Size(15, 15),
                        Color = Color.Transparent,
                        HorizontalOptions = LayoutOptions.End,
                        VerticalOptions = LayoutOptions.Start,
                        Margin = new Thickness(0)
                    });

                    grid.Children.Add(frame2, 0, 0);


                    grid.Children.Add(new CachedImage
                    {
                        Source = e.Imagen,
                        HeightRequest = 100,
                        WidthRequest = 100,
                        Aspect = Aspect.AspectFit
                        , BitmapOptimizations = true, DownsampleToViewSize = true
                    }, 0, 0);
                    stackLayout.AddChild(grid);
                }

                stackLayout.AddChild(new Label{Text =  "Creado: " + e.DateCreateForToString, Margin = new Thickness(20, 0), FontSize = 10, FontAttributes = FontAttributes.Italic});

                stackLayout.AddChild(new Label { Text = e.Data, Margin = new Thickness(20, 0) });

                // Additions are queued on the main thread in list order, so cards appear in the
                // same order as InfoGeneralList.
                Device.BeginInvokeOnMainThread(() => { slInfoAppointment.AddChild(stackLayout); });
            });

            var frame = new Frame
            {
                HasShadow = false, Padding = 3, Margin = new Thickness(20, 5, 20, 5), CornerRadius = 20,
                BackgroundColor = Color.LightGray
            };

            // Local callback handed to PermissionResulHandler. It starts the location work with a
            // dependency wrapping the appointment, page state and this page, plus the current
            // connection types.
            bool Function()
            {
                UtilsImpl.GetCurrentLocationAsyncWork(new PageAppointmentInfoDependency(appointments, pageState, this),
                    CrossConnectivity.Current.ConnectionTypes);
                return false;
            }

            // The save icon is loaded as an embedded resource from the assembly that contains
            // UtilsImpl.
            var image = new Image
            {
                Source =
                    ImageSource.FromResource("PGAMobile.icon_save.png", typeof(UtilsImpl).Assembly),
                HeightRequest = 50, WidthRequest = 50,
                GestureRecognizers =
                {
                    new TapGestureRecognizer
                    {
                        // The frame is disabled only while the synchronous PermissionResulHandler
                        // call runs, which requests location-when-in-use permission before running
                        // Function.
                        Command = new Command(() =>
                        {
                            frame.IsEnabled = false;
                            PermissionResulHandler<Permissions.LocationWhenInUse>(Function, this);
                            frame.IsEnabled = true;
                        })
                    }
                }
            };

            frame.Content = image;

            // Queued after every card's addition, so the save frame is appended at the end of the
            // info layout.
            Device.BeginInvokeOnMainThread(() => { slInfoAppointment.AddChild(frame); });

            ((VisualElement) layoutPhotos.Parent).IsVisible = true;
            ((VisualElement) layoutPhotosClaim.Parent).IsVisible = true;
        }

    }
}
