/*
 * Records the start of a repair on the current appointment. On first appearance the page loads the
 * local user, disables itself and looks up the device location, which fills a shared location DTO
 * and can place a pin on the map. The user may attach one start photo from the camera or the
 * gallery. That photo is copied into memory, resized according to its height and written to a
 * file, and the page keeps an image DTO that refers to it by name. Accepting appends a check-in
 * detail to PageAppointment.Appointment and pops the page. Handler errors are reported to the
 * manager web service with the stored user's credentials and then shown in an alert.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using es.talsaro.pgamobile.v2.core;
using es.talsaro.pgamobile.v2.dataaccess;
using es.talsaro.pgamobile.v2.core.dto;
using MediaPlugin = Plugin.Media;
using System.IO;
using Xamarin.Forms.Maps;
using System.Linq;

namespace es.talsaro.pgamobile.v2.ui
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageAppointmentCheckIn : ContentPage
    {
        /// <summary>
        /// Location sent with the check-in. It is created once in the constructor and filled in by
        /// CheckLocationAsync, so accepting sends whatever it holds at that moment.
        /// </summary>
        DTOAppointmentDetailLocation dtoadl;
        /// <summary>
        /// Metadata of the start photo. Null means there is no photo; TiAccept_Clicked then
        /// replaces it with an empty DTO unless the provider forces a photo.
        /// </summary>
        DTOAppointmentDetailImage dtoadi;
        /// <summary>
        /// Both photo loaders set these two fields before writing. FileCheckDimensionsAndWrite
        /// reads filePath, so it must be assigned before that call.
        /// </summary>
        private string nameFile;
        private string filePath;
        WebServiceWebManager ws = null;
        Users users = null;
        /// <summary>
        /// Loaded in OnAppearing. Every catch block reads its User and Password to report errors to
        /// the manager.
        /// </summary>
        DTOUser dtou = null;

        /// <summary>
        /// Makes the setup in OnAppearing run only once, even though OnAppearing fires every time
        /// the page is shown again.
        /// </summary>
        private bool isFirtsBoot;

        /// <summary>
        /// Copied as is into the check-in detail that TiAccept_Clicked creates.
        /// </summary>
        public bool RequiresAttention { get; set; }
        public PageAppointmentCheckIn()
        {
            InitializeComponent();

            ws = new WebServiceWebManager();
            users = new Users(null);

            dtoadl = new DTOAppointmentDetailLocation();
            tiAccept.Clicked += TiAccept_Clicked;

            bAdd.Clicked += BAdd_Clicked;
            iStartPhoto.Clicked += IStartPhoto_Clicked;

            // Starting view with a 500-mile radius. On platforms other than UWP it is replaced by
            // a 10-mile region around the device once an address is found.
            mapLocations.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(40, -3.7), Distance.FromMiles(500)));

            isFirtsBoot = true;

        }

        protected  override async void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                if (isFirtsBoot)
                {
                    using (Options options = new Options())
                    {

                        // Hiding the map here also changes the later call, because
                        // CheckLocationAsync receives mapLocations.IsVisible and then skips the
                        // region move and the pin.
                        if (options.NotShowMapsInCheckinPage)
                        {
                            mapLocations.IsVisible = false;
                        }
                        
                    }

                    dtou = await users.getUserLocalAsync(true);

                    // Removes the accept item and disables the page before the location lookup.
                    // CheckLocationAsync turns them back on in its finally block, so accepting is
                    // impossible until the lookup ends.
                    await ModifyGraphicCcomponents(false);
                    await CheckLocationAsync(mapLocations.IsVisible);

                    // Cleared only after every step succeeds. If any step throws, the catch pops
                    // the page instead.
                    isFirtsBoot = false;
                }
            }
            catch (Exception ex)
            {
                // Reports the error, tells the user and leaves the page, because setup did not
                // finish.
                await ws.SendDataToManager(dtou.User, dtou.Password, ETypeMessageManager.Error, "Ha ocurrido un error al entrar en la ventana de inicio de reparación: " + ex.Message);
                await DisplayAlert("Mensaje de error", "Ha ocurrido un error al entrar en la ventana de inicio de reparación: " + ex.Message, "Cerrar");
                await Navigation.PopAsync();
            }
        }

        private async void IStartPhoto_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Tapping the image only acts when a photo is shown. Confirming the removal clears
                // the path and the DTO and enables the add button again, so another photo can be
                // attached.
                if (iStartPhoto.Source != null)
                {
                    if (await DisplayAlert("Mensaje de confirmación", "¿Está seguro que quiere eliminar la foto de inicio?", "Si", "No"))
                    {
                        iStartPhoto.Source = null;
                        filePath = null;
                        dtoadi = null;
                        bAdd.IsEnabled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                await ws.SendDataToManager(dtou.User, dtou.Password, ETypeMessageManager.Error, "Ha ocurrido el siguiente error al eliminar la foto de inicio: " + ex.Message);
                await DisplayAlert("Mensaje de error", "Ha ocurrido el siguiente error al eliminar la foto de inicio: " + ex.Message, "Cerrar");
            }

        }

        private async void BAdd_Clicked(object sender, EventArgs e)
        {
            try
            {
                string action;
                //El desarrolo en la variante UWP no esta hecho todavía así que no podemos realizar una foto
                if (Xamarin.Forms.Device.RuntimePlatform == "UWP")
                {
                    action = await DisplayActionSheet("Opciones disponibles", "Cerrar", null, new string[] { "Seleccionar desde la galería" });

                } else {
                   
                    action = await DisplayActionSheet("Opciones disponibles", "Cerrar", null, new string[] { "Realizar una foto", "Seleccionar desde la galería" });
                   
                }

                // Matches on the text of the chosen option. Choosing "Cerrar" or dismissing the
                // sheet matches no case, so nothing happens.
                switch (action)
                {
                    case "Realizar una foto":
                       
                        await LoadPhotoFromCamera();
                        break;
                    case "Seleccionar desde la galería":
                        // The platform image helper supplies the gallery stream. A null stream
                        // makes LoadPhotoFromGallery throw, and the error reaches the catch below.
                        Stream image = await DependencyService.Get<interfaces.IImageHelper>().GetImageStreamAsync();
                        await LoadPhotoFromGallery(image);
                        break;
                }
            }
            catch (Exception ex)
            {
                await ws.SendDataToManager(dtou.User, dtou.Password, ETypeMessageManager.Error, "Ha ocurrido el siguiente error al insertar la foto de inicio: " + ex.Message);
                await DisplayAlert("Mensaje de error", "Ha ocurrido el siguiente error al insertar la foto de inicio: " + ex.Message, "Cerrar");
            }
        }

        private async Task LoadPhotoFromGallery(Stream image)
        {
            try
            {
                DateTime fechaActual = DateTime.Now;

                // The parts have no zero padding; for example, month 3 and day 5 become "35", and
                // hour 9 with minute 7 become "97". These pieces alone are ambiguous, so the
                // appended Ticks value is what keeps names apart.
                string fechaStr = fechaActual.Year.ToString() + fechaActual.Month.ToString() + fechaActual.Day.ToString() + "_" + fechaActual.Hour.ToString() + fechaActual.Minute.ToString() + "_" + fechaActual.Ticks.ToString();
                // The name embeds the claim code of the current appointment. The same name is
                // later stored as both Name and Description of the image DTO.
                nameFile = "photo_inicio_" + PageAppointment.Appointment.ClaimInternalCode + "_" + fechaStr + ".jpg";

                var pathh = new dataaccess.Path();
                filePath = pathh.ImagePath + nameFile;

                if (image != null)
                {

                    // The gallery stream is copied into memory in 8 KB chunks, so the image helper
                    // can receive a complete byte array.
                    using (MemoryStream memstream = new MemoryStream())
                    {
                        //CopyToAsync no funciona bien en Android a veces se queda
                        //algun problema con los Steam que no es capaz de controlar. Por eso hago el buffer.

                        var buffer = new byte[8192];
                        var len = 0;

                        using (image)
                        {
                            // Read returns 0 at the end of the stream, which ends the loop. Any
                            // positive count is written exactly as read.
                            while ((len = image.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                memstream.Write(buffer, 0, len);
                            }
                        }

                        image = null;

                        // Writes the file at filePath, resized first if the image is tall.
                        await FileCheckDimensionsAndWrite(memstream.ToArray());
                    }

                    // Base64 is left null, so the DTO refers to the photo only through its file
                    // name. Category Begin marks it as the start photo.
                    dtoadi = new DTOAppointmentDetailImage
                    {
                        Type = EImageType.Photo,
                        Name = nameFile,
                        Base64 = null,
                        Date = fechaActual,
                        Description = nameFile,
                        Category = ECategoryImageType.Begin
                    };

                    // The UI changes run on the main thread. Disabling the add button limits the
                    // page to one photo until the user taps the image to remove it.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        iStartPhoto.Source = filePath;
                        bAdd.IsEnabled = false;
                    });
                  
                }
                else
                {
                    throw new Exception("La imagen de la galería no se ha cargado correctamente.");
                }

            }
            catch (Exception)
            {

                // Rethrows to BAdd_Clicked, whose catch reports the error and shows the alert.
                throw;
            }
           
        }

        private async Task LoadPhotoFromCamera()
        {
            try
            {
                // Either capability is enough to try taking a photo.
                if (MediaPlugin.CrossMedia.Current.IsCameraAvailable || MediaPlugin.CrossMedia.Current.IsTakePhotoSupported)
                {
                    
                    DateTime fechaActual = DateTime.Now;

                    string fechaStr = fechaActual.Year.ToString() + fechaActual.Month.ToString() + fechaActual.Day.ToString() + "_" + fechaActual.Hour.ToString() + fechaActual.Minute.ToString() + "_" + fechaActual.Ticks.ToString();
                    nameFile = "photo_inicio_" + PageAppointment.Appointment.ClaimInternalCode + "_" + fechaStr + ".jpg";
                    var pathh = new dataaccess.Path();

                    filePath = pathh.ImagePath + nameFile;
                    


                    // Take photo  ;
                    var file = await MediaPlugin.CrossMedia.Current.TakePhotoAsync(
                                    new MediaPlugin.Abstractions.StoreCameraMediaOptions
                                    {
                                        CompressionQuality = 50,
                                        CustomPhotoSize = 40,
                                        PhotoSize = MediaPlugin.Abstractions.PhotoSize.Custom,
                                        DefaultCamera = MediaPlugin.Abstractions.CameraDevice.Rear
                                    });

                    //Process file
                    if (file != null)
                    {

                        using (MemoryStream ms = new MemoryStream())
                        {
                            //https://forums.xamarin.com/discussion/89175/file-created-with-plugin-media-takephotoasync-is-not-fully-created
                            var stream = file.GetStream();
                            // Rewinds the stream before copying so the whole captured file is read
                            // from its start.
                            stream.Position = 0;

                            var buffer = new byte[8192];
                            var len = 0;
                            while ((len = stream.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                ms.Write(buffer, 0, len);
                            }
                            // Same write path as the gallery photo: check the height, resize if
                            // needed and save to filePath.
                            await FileCheckDimensionsAndWrite(ms.ToArray());
                        }

                        // Built only after the file has been written, so a failed write leaves
                        // dtoadi as it was.
                        dtoadi = new DTOAppointmentDetailImage
                        {
                            Type = EImageType.Photo,
                            Base64 = null,
                            Name = nameFile,
                            Category = ECategoryImageType.Begin,
                            Date = fechaActual,
                            Description = nameFile
                        };

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            iStartPhoto.Source = filePath;
                            bAdd.IsEnabled = false;
                        });

                     
                    }
                    else
                    {
                        // A null file result, for example when the user cancels the camera, is
                        // treated as an error and shown by the caller.
                        throw new Exception("La foto no se ha realizado correctamente.");
                    }
                }
                else
                {
                    throw new Exception("La cámara no esta disponible, revise los permisos asignados en la aplicación PGA Mobile");
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Comprobamos el tamaño de la imagen y las reescalamos a una resolución X.
        /// </summary>
        /// <param name="bytes">Bytes de la imagen.</param>
        private async Task FileCheckDimensionsAndWrite(byte[] bytes)
        {
            try
            {
                // Only the height decides the case. A height of 3000 is resized with bounds 1920
                // by 1080, a height of 900 with 1280 by 720, and a height of 720 or less is
                // written unchanged. How ResizeImage applies those bounds is up to the platform
                // helper.
                Xamarin.Forms.Size dimensions = await DependencyService.Get<interfaces.IImageHelper>().GetDimensions(bytes);
                byte[] resized;

                if (dimensions.Height > 1080)
                {
                    // The target is copied before the await, so the file goes to the path that was
                    // current when the check started.
                    string path = filePath;
                    resized = await DependencyService.Get<interfaces.IImageHelper>().ResizeImage(bytes.ToArray(), 1920f, 1080f);
                    System.IO.File.WriteAllBytes(path, resized);
                } else if (dimensions.Height > 720)
                {
                    string path = filePath;
                    resized =  await DependencyService.Get<interfaces.IImageHelper>().ResizeImage(bytes.ToArray(), 1280f, 720f);
                    System.IO.File.WriteAllBytes(path, resized);
                }
                else
                {
                    System.IO.File.WriteAllBytes(filePath, bytes);
                }
               

            }
            catch (Exception)
            {
                throw;
            }
        }

        private async void TiAccept_Clicked(object sender, EventArgs e)
        {
            try
            {
              

                // Blank observations are sent as "-" rather than empty.
                if (string.IsNullOrWhiteSpace(eObservations.Text))
                {
                    eObservations.Text = "-";
                }

                // Without a photo, the provider's option is checked only when the appointment has
                // a UIDProvider. Otherwise an empty image DTO is attached so the check-in always
                // carries an Image.
                if (dtoadi == null)
                {
                    if (!string.IsNullOrWhiteSpace(PageAppointment.Appointment.UIDProvider)) {

                        using (Options opthelper = new Options()) {

                            if (await opthelper.GetForcePhotographyInCheckin(PageAppointment.Appointment.UIDProvider))
                            {
                                // Caught below, so the user sees this message and stays on the
                                // page to add a photo.
                                throw new Exception("El proveedor de servicios requiere el envio de una fotografia para poder iniciar la resolución del parte de trabajo");
                            }
                        }
                    }

                    dtoadi = new DTOAppointmentDetailImage();
                }
               

                // Appends the check-in to the shared appointment's detail list as an outgoing item
                // pending delivery. The current ticks serve as its temporary mark.
                PageAppointment.Appointment.Detail.Add(new DTOAppointmentDetail
                {
                    ObjectValue = new DTOAppointmentDetailCheckin { Image = dtoadi, Comment=eObservations.Text ,Date= DateTime.Now, Location = dtoadl },
                    Type = EAppointmentDetailType.CheckIn,
                    TemporaryMark = DateTime.Now.Ticks,
                    Direction = EAppointmentDetailDirection.Out,
                    DeliveryStatus = EDeliveryStatus.PendingToGrab,
                    RequiresAttention= RequiresAttention
                });

                // Popping happens only after the detail is added, so a failure before this point
                // keeps the page open.
                await Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                await ws.SendDataToManager(dtou.User, dtou.Password, ETypeMessageManager.Error, "Ha ocurrido un error al enviar el inicio de reparación: " + ex.Message);
                await DisplayAlert("Mensaje de error", "Ha ocurrido un error al enviar el inicio de reparación: " + ex.Message, "Cerrar");
            }

        }

        /// <summary>
        /// Activamos o desactivamos los controles en pantalla.
        /// </summary>
        public async Task ModifyGraphicCcomponents(bool IsActivate)
        {

            // Contains no await. It queues the change on the main thread and returns at once, so
            // callers cannot wait for the change to be applied.
            if (!IsActivate)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    this.ToolbarItems.Remove(tiAccept);
                    this.IsEnabled = false;
                });
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    this.ToolbarItems.Add(tiAccept);
                    this.IsEnabled = true;
                });
            }
        }

        /// <summary>
        /// Comprobamos si hay conexión a internet, sino tenemos acceso desconectamos los controles de la ventana
        /// y comprobamos la ubicación inicial ya que podemos empezar a trabajar sin tener que notificar la ubicación.
        /// </summary>
        public  async Task CheckLocationAsync(bool load_map)
        {
           

            try
            {

                // Shows the progress indicator; the finally block hides it again.
                Device.BeginInvokeOnMainThread(() =>
                {
                    aiProgress.IsVisible = true;
                });



                // Without internet no lookup is attempted, and the location falls back to "Sin
                // ubicación".
                if (core.Utils.doIHaveInternet())
                {


                    crossgeolocation webService = null;

                    Plugin.Geolocator.Abstractions.Position p = null;

                    // On WPF no position is read, so p stays null and the no-location branch runs.
                    // Setting IsShowingUser is the only map change there.
                    if (Xamarin.Forms.Device.RuntimePlatform != "WPF")
                    {
                        webService = new crossgeolocation();
                        p = await webService.PositionData();
                    }
                    else if (load_map)
                    {
                        mapLocations.IsShowingUser = true;
                    }

                   

                    // The position p only decides whether to continue. The coordinates actually
                    // used come from GetCurrentLocation.
                    if (p != null)
                    {
                        Xamarin.Essentials.Location l =  await webService.GetCurrentLocation();

                        if (l != null)
                        {
                            // Only the first entry of the returned address list is used, for the
                            // label, the DTO and the pin.
                            var addressPosition = await webService.AddressFromPosition(l);

                            // A null address list leaves dtoadl and the label unchanged, so the
                            // location keeps any earlier values.
                            if (addressPosition != null)
                            {

                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    bIconAddressMap.ImageSource = new FontImageSource
                                    {
                                        Glyph = "\uf606",
                                        Color = (Color)Application.Current.Resources["DefaultColor"],
                                        FontFamily = (OnPlatform<string>)Application.Current.Resources["FontForPlaftform"]
                                    };
                                    lAddressMap.Text = addressPosition.FirstOrDefault();
                                });

                                dtoadl.CompleteAddress = addressPosition.FirstOrDefault();
                                dtoadl.Name = addressPosition.FirstOrDefault();

                                if (load_map)
                                {

                                    // UWP only shows the user's position. Other platforms zoom to
                                    // a 10-mile region around the found coordinates.
                                    if (Device.RuntimePlatform == "UWP")
                                    {
                                       
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            mapLocations.IsShowingUser = true;
               
                                        });
                                    } else
                                    {

                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            mapLocations.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(l.Latitude, l.Longitude), Distance.FromMiles(10)));
             
                                        });

                                    }


                                // Built for every platform when the map is loaded. The queued
                                // action that adds the pin also turns IsShowingUser off again.
                                Xamarin.Forms.Maps.Pin pin = new Pin()
                                    {
                                        Type = PinType.Place,
                                        Position = new Position(l.Latitude, l.Longitude),
                                        Address = addressPosition.FirstOrDefault(),
                                        Label = addressPosition.FirstOrDefault(),
                                     
                                    };

                                    Device.BeginInvokeOnMainThread(()=> {
                                        mapLocations.Pins.Add(pin);
                                        mapLocations.IsShowingUser = false;
                                       });
                                }
                            }
                        }
                        else
                        {
                            // An address exists but no current location could be read, so this
                            // gets the same fallback text and DTO values as the other failure
                            // branches.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                bIconAddressMap.ImageSource = new FontImageSource
                                {
                                    Glyph = "\uf60c",
                                    Color = (Color)Application.Current.Resources["DefaultColor"],
                                    FontFamily = (OnPlatform<string>)Application.Current.Resources["FontForPlaftform"]
                                };
                                lAddressMap.Text = "No se ha podido determinar su ubicación, aseguresé que tiene activa la ubicación y acceso a internet en su dispositivo.";
         
                            });

                            dtoadl.CompleteAddress = "Sin ubicación";
                            dtoadl.Name = "Sin ubicación";

                        }
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                       {
                           bIconAddressMap.ImageSource = new FontImageSource
                           {
                               Glyph = "\uf60c",
                               Color = (Color)Application.Current.Resources["DefaultColor"],
                               FontFamily = (OnPlatform<string>)Application.Current.Resources["FontForPlaftform"]
                           };
                           lAddressMap.Text = "No se ha podido determinar su ubicación, aseguresé que tiene activa la ubicación y acceso a internet en su dispositivo.";
         
                       });

                        dtoadl.CompleteAddress = "Sin ubicación";
                        dtoadl.Name = "Sin ubicación";
                    }

                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // This branch sets the button's Text, while the branches above set an
                        // ImageSource with a font glyph.
                        bIconAddressMap.Text = "\uf60c";
                        lAddressMap.Text = "No se ha podido determinar su ubicación, aseguresé que tiene activa la ubicación y acceso a internet en su dispositivo.";
                 
                    });

                    dtoadl.CompleteAddress = "Sin ubicación";
                    dtoadl.Name = "Sin ubicación";


                   
                }


            }
            catch (Exception ex)
            {
                // Any exception during the lookup ends with the same fallback location, and the
                // error is reported to the manager without an alert.
                Device.BeginInvokeOnMainThread(() =>
                {
                    bIconAddressMap.Text = "\uf60c";
                    lAddressMap.Text = "No se ha podido determinar su ubicación, aseguresé que tiene activa la ubicación y acceso a internet en su dispositivo.";
                    
                });

                dtoadl.CompleteAddress = "Sin ubicación";
                dtoadl.Name = "Sin ubicación";

              
                await ws.SendDataToManager(dtou.User, dtou.Password, ETypeMessageManager.Error, "Ha ocurrido un error al obtener la ubicación en el incio de reparación: " + ex.Message);
            }
            finally
            {

                // Always runs, so the page and the accept item come back even after a failure.
                // This is the step that undoes the disabling done in OnAppearing.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    aiProgress.IsVisible = false;

                    slMap.IsVisible = true;

                    await this.ModifyGraphicCcomponents(true);
                });

                
            }
        }

    }
}
