/*
 * Shows the read-only details of the appointment held in PageAppointment.Appointment. The page has
 * a list of header and value rows, an optional weather badge, and summary sections for images,
 * scales, work done and remote claim photos. On its first appearance, OnAppearing loads the local
 * user and reads five per-provider Dranonix options that can hide specific rows. It then awaits
 * LoadDataAppointment, LoadWeatherAppointment and FillSummary in that order. Data is gathered
 * where each method runs, and each control update is posted through
 * Device.BeginInvokeOnMainThread. Load errors propagate to OnAppearing, which reports them to the
 * manager web service, shows an alert and pops the page; the tap handlers open mail, the dialer,
 * image pages or alerts.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using es.talsaro.pgamobile.v2.core;
using es.talsaro.pgamobile.v2.core.dto;
using es.talsaro.pgamobile.v2.dataaccess;
using es.talsaro.pgamobile.v2.interfaces;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace es.talsaro.pgamobile.v2.ui
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PageAppointmentInfo : ContentPage
	{
        /// <summary>
        /// Resolves the appointment's UIDProvider to a provider name for the first info row; it is
        /// not called when UIDProvider is blank.
        /// </summary>
        private Providers providers;

        /// <summary>
        /// Set in OnAppearing from an option whose key is the option constant, "_" and the
        /// appointment's UIDProvider. When true, the matching row built in LoadDataAppointment
        /// shows the no-information text instead of the real value. All five stay false until
        /// OnAppearing reads them.
        /// </summary>
        private bool option_DranonixDoNotSendCompany;
        private bool option_DranonixDoNotSendPolicy;
        private bool option_DranonixDoNotSendNotice;
        private bool option_DranonixDoNotSendSinister;
        private bool option_DranonixDoNotSendContactInfo;

        /// <summary>
        /// Collects every local image detail from summary slots 0 and 1, and is the collection
        /// bound to flvImages. It only grows, so a second slot adds to the first rather than
        /// replacing it.
        /// </summary>
        private ObservableCollection<DTOAppointmentDetailImage> ocdtodi;
        /// <summary>
        /// Holds the rows bound to lvInfo; LoadDataAppointment replaces it with a freshly built
        /// collection and then binds that new instance.
        /// </summary>
        private ObservableCollection<DTOItem> obdtoitem;

        /// <summary>
        /// Sends error reports to the manager service, authenticated with the User and Password of
        /// dtou.
        /// </summary>
        private WebServiceWebManager ws;
        private Users users;
        /// <summary>
        /// Local user loaded at the start of OnAppearing; every error report in this page reads its
        /// credentials.
        /// </summary>
        private DTOUser dtou;
        
        /// <summary>
        /// Makes OnAppearing load data only once per page instance. Coming back from a pushed image
        /// page would otherwise append the same images again to ocdtodi and layoutPhotosClaim.
        /// </summary>
        private bool isFirstBoot;

        /// <summary>
        /// Wires the four tap handlers and creates the collaborators and empty collections; no
        /// appointment data is read until OnAppearing.
        /// </summary>
        public PageAppointmentInfo ()
		{
            InitializeComponent();

            lvInfo.ItemTapped += LvInfo_ItemTapped;
            flvImages.FlowItemTapped += FlvImages_FlowItemTapped;
            lvWorkdone.ItemTapped += LstSummaryWorkdone_ItemTapped;
            lvScales.ItemTapped += LstSumaryScales_ItemTapped;


            ocdtodi = new ObservableCollection<DTOAppointmentDetailImage>();
            obdtoitem = new ObservableCollection<DTOItem>();

            providers = new Providers();
            ws = new WebServiceWebManager();
            users = new Users(null);

            isFirstBoot = true;
        }

        /// <summary>
        /// As an async void override, its exceptions cannot reach a caller, so the whole load
        /// sequence sits inside one try and failures are handled here.
        /// </summary>
        protected override async void OnAppearing()
        {
            if (isFirstBoot)
            {


                try
                {
                    // Cleared before the first await, so an OnAppearing that fires while this load
                    // is still pending skips loading. A failed load is therefore not retried; the
                    // catch pops the page instead.
                    isFirstBoot = false;

                    // Loaded before anything else because the catch block below uses its User and
                    // Password to report failures.
                    dtou = await users.getUserLocalAsync(true);

                    // Each option key includes the provider id: for UIDProvider "P1" the company
                    // key is Options.DRANONIXDONOTSENDCOMPANY + "_P1". Each provider can therefore
                    // hide a different set of fields. The Options instance is disposed once the
                    // five flags are read.
                    using (var o = new Options())
                    {
                        this.option_DranonixDoNotSendCompany = (
                            await o.getOptionAsync(Options.DRANONIXDONOTSENDCOMPANY + "_" + PageAppointment.Appointment.UIDProvider, "")).ValueBool;
                        this.option_DranonixDoNotSendPolicy = (
                            await o.getOptionAsync(Options.DRANONIXDONOTSENDPOLICY + "_" + PageAppointment.Appointment.UIDProvider, "")).ValueBool;
                        this.option_DranonixDoNotSendNotice = (
                            await o.getOptionAsync(Options.DRANONIXDONOTSENDNOTICE + "_" + PageAppointment.Appointment.UIDProvider, "")).ValueBool;
                        this.option_DranonixDoNotSendSinister = (
                            await o.getOptionAsync(Options.DRANONIXDONOTSENDSINISTER + "_" + PageAppointment.Appointment.UIDProvider, "")).ValueBool;
                        this.option_DranonixDoNotSendContactInfo = (
                            await o.getOptionAsync(Options.DRANONIXDONOTSENDCONTACTINFO + "_" + PageAppointment.Appointment.UIDProvider, "")).ValueBool;

                    }

                    // The options must be read before this call, because each row text is computed
                    // once while the rows are built; weather and summary sections follow.
                    await LoadDataAppointment(PageAppointment.Appointment);
                    await LoadWeatherAppointment(PageAppointment.Appointment);

                    await FillSummary();
                }
                catch (Exception ex)
                {
                    // The error message is sent to the manager, shown to the user, and the page is
                    // then closed rather than left partly filled.
                    await ws.SendDataToManager(dtou.User, dtou.Password, ETypeMessageManager.Error,
                        "Ha ocurrido un error al cargar los datos del parte: " + ex.Message);
                    await DisplayAlert("Mensaje de error", "Ha ocurrido un error al cargar los datos del parte: " + ex.Message, "Cerrar");
                    await Navigation.PopAsync();
                }
            }
        }

        /// <summary>
        /// Builds a fixed list of fourteen rows. Each row's text falls back to a no-information
        /// text when the value is null, empty or whitespace. Company, policy, service number,
        /// notice and client name are also blanked when their Dranonix option is set. "Urgente"
        /// shows "Si" only when UrgentClaim equals 1, so 0, 2 or any other value shows "No". The
        /// HeadText strings are matched in LvInfo_ItemTapped, so renaming "Email" or "Teléfonos"
        /// changes what a tap does.
        /// </summary>
        public async System.Threading.Tasks.Task LoadDataAppointment(DTOAppointment p_Appointment)
		{
			try
			{
                // The provider lookup is awaited inside the initializer, so the provider name is
                // fetched before the collection exists. An exception from it aborts the whole
                // list.
                var temp = new ObservableCollection<DTOItem>
                {
                  new DTOItem() {
                        // Only the provider's Name is read from the lookup result.
                        HeadText = "Proveedor del servicio",
                        DescriptionText = string.IsNullOrWhiteSpace(p_Appointment.UIDProvider) ? "Sin información" : 
                        (await providers.getByUID(p_Appointment.UIDProvider)).Name,
                    },

                    new DTOItem()
                    {
                        HeadText = "Nombre de la compañia",
                        DescriptionText = this.option_DranonixDoNotSendCompany ? "Sin información" : string.IsNullOrWhiteSpace(
                            p_Appointment.ProviderName) ? "Sin informacion" : p_Appointment.ProviderName,
                    },
                    new DTOItem()
                    {
                        HeadText = "Número de póliza",
                        DescriptionText = this.option_DranonixDoNotSendPolicy ? "Sin información" : string.IsNullOrWhiteSpace(
                            p_Appointment.PolicyNumber) ? "Sin informacion" : p_Appointment.PolicyNumber,
                    },
                    new DTOItem()
                    {
                        HeadText = "Número del servicio",
                        DescriptionText = this.option_DranonixDoNotSendSinister ? "Sin información" : string.IsNullOrWhiteSpace(
                            p_Appointment.ClaimCode) ? "Sin informacion" : p_Appointment.ClaimCode,
                    },
                    new DTOItem()
                    {
                        HeadText = "Número de aviso",
                        DescriptionText = this.option_DranonixDoNotSendNotice ? "Sin información" : string.IsNullOrWhiteSpace(
                            p_Appointment.ClaimInternalCode) ? "Sin informacion" : p_Appointment.ClaimInternalCode,
                    },
                    new DTOItem()
                    {
                        HeadText = "Nombre del cliente",
                        DescriptionText = this.option_DranonixDoNotSendContactInfo ? "Sin informacion" : string.IsNullOrWhiteSpace(
                            p_Appointment.Name) ? "Sin informacion" : p_Appointment.Name,
                    },
                    new DTOItem()
                    {
                        HeadText = "Dirección completa",
                        DescriptionText = string.IsNullOrWhiteSpace(
                            p_Appointment.AddressComplete) ? "Sin información" : p_Appointment.AddressComplete,
                    },
                    new DTOItem()
                    {
                        HeadText = "Número de asistencia",
                        DescriptionText = string.IsNullOrWhiteSpace(
                            p_Appointment.AssistanceNumber) ? "Sin información" : p_Appointment.AssistanceNumber,
                    },
                    new DTOItem()
                    {
                        HeadText = "Urgente",
                        DescriptionText = p_Appointment.UrgentClaim == 1 ? "Si" : "No",
                    },
                    new DTOItem()
                    {
                        HeadText = "Fecha y hora",
                        DescriptionText = string.IsNullOrWhiteSpace(
                            p_Appointment.FormatDate) ? "Sin información" : p_Appointment.FormatDate,
                    },
                    new DTOItem()
                    {
                        HeadText = "Gremio",
                        DescriptionText = string.IsNullOrWhiteSpace(
                            p_Appointment.GuildDescription) ? "Sin información" : p_Appointment.GuildDescription,
                    },
                    new DTOItem()
                    {
                        HeadText = "Email",
                        DescriptionText = string.IsNullOrWhiteSpace(
                            p_Appointment.Email) ? "Sin información" : p_Appointment.Email,
                    },
                    new DTOItem()
                    {
                        HeadText = "Estado",
                        DescriptionText = string.IsNullOrWhiteSpace(StateTypes.StateInfo(p_Appointment.LocalStatus)) ? "Sin información" : StateTypes.StateInfo(p_Appointment.LocalStatus),
                    },
                    new DTOItem()
                    {
                        HeadText = "Teléfonos",
                        DescriptionText = string.IsNullOrWhiteSpace(p_Appointment.FormatPhones) ? "Sin información" : p_Appointment.FormatPhones
                    }
                };

                // The field is swapped to the new collection rather than cleared and refilled, so
                // lvInfo receives one complete list in a single binding.
                obdtoitem = temp;

                // The binding is posted to the main thread because the method can continue off the
                // UI thread after awaiting the provider lookup.
                Device.BeginInvokeOnMainThread(() =>
                {
                    lvInfo.ItemsSource = obdtoitem;
                });


            }
            catch (Exception)
			{
				throw;
			}
		}

        /// <summary>
        /// Shows the weather badge only when PageAppointment.Appointment has LocalStatus 0 and the
        /// parameter has a non-empty postal code. The status comes from the shared appointment,
        /// while the postal code comes from the argument. In every other case slWeather keeps the
        /// visibility set in the page markup.
        /// </summary>
        public async System.Threading.Tasks.Task LoadWeatherAppointment(IDTOAppointment p_Appointment)
        {

            try
            {
                if (PageAppointment.Appointment.LocalStatus == 0 && !string.IsNullOrEmpty(p_Appointment.PostalCode))
                {

                    var weather = new Weather();
                    // The postal code is the only input to the lookup; a null result leaves the
                    // badge hidden.
                    DTOWeather dtow = await weather.GetGeoLocationAsync(p_Appointment.PostalCode);

                    if (dtow != null)
                    {
                      

                        // The time is captured once, before posting, and is the only input to the
                        // hour test for code 1.
                        DateTime dnTime = DateTime.Now;

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // The temperature is floored before conversion, so 21.7 becomes " 21º"
                            // and -0.5 becomes " -1º".
                            btWeather.Text = " " + Convert.ToInt32(Math.Floor(dtow.Temperature)) + "º";

                            // dtow.Image selects a glyph from the FontForPlaftform resource,
                            // colored with DefaultColor. For codes outside 1 to 5 no case matches,
                            // so ImageSource is left unchanged while the text is still set and the
                            // section is still shown.
                            switch (dtow.Image)
                            {
                                case 1:
                                    // For code 1, hours 21 to 23 and 0 to 5 use the first glyph,
                                    // and hours 6 to 20 use the second. At 20:59 Hour is 20, so
                                    // the second glyph is used.
                                    if (dnTime.Hour > 20 || dnTime.Hour < 6)
                                    {
                                        btWeather.ImageSource = new FontImageSource()
                                        {
                                            Glyph = "\uF186",
                                            Color = (Color)Application.Current.Resources["DefaultColor"],
                                            FontFamily = (OnPlatform<string>)Application.Current.Resources["FontForPlaftform"]
                                        };
                                    }
                                    else
                                    {
                                        btWeather.ImageSource = new FontImageSource()
                                        {
                                            Glyph = "\uF185",
                                            Color = (Color)Application.Current.Resources["DefaultColor"],
                                            FontFamily = (OnPlatform<string>)Application.Current.Resources["FontForPlaftform"]
                                        };
                                    }
                                    break;
                                case 2:
                                    btWeather.ImageSource = new FontImageSource()
                                    {
                                        Glyph = "\uF0C2",
                                        Color = (Color)Application.Current.Resources["DefaultColor"],
                                        FontFamily = (OnPlatform<string>)Application.Current.Resources["FontForPlaftform"]
                                    };
                                    break;
                                case 3:
                                    btWeather.ImageSource = new FontImageSource()
                                    {
                                        Glyph = "\uF73D",
                                        Color = (Color)Application.Current.Resources["DefaultColor"],
                                        FontFamily = (OnPlatform<string>)Application.Current.Resources["FontForPlaftform"]
                                    };
                                    break;
                                case 4:
                                    btWeather.ImageSource = new FontImageSource()
                                    {
                                        Glyph = "\uF740",
                                        Color = (Color)Application.Current.Resources["DefaultColor"],
                                        FontFamily = (OnPlatform<string>)Application.Current.Resources["FontForPlaftform"]
                                    };
                                    break;
                                case 5:
                                    btWeather.ImageSource = new FontImageSource()
                                    {
                                        Glyph = "\uF2DC",
                                        Color = (Color)Application.Current.Resources["DefaultColor"],
                                        FontFamily = (OnPlatform<string>)Application.Current.Resources["FontForPlaftform"]
                                    };
                                    break;
                            }

                            slWeather.IsVisible = true;
                        });
                    }
                }

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// getSummary returns an array of lists indexed by slot: 0 and 1 hold image details, 2
        /// holds scale details and 3 holds work done. Slots beyond 3 match no case and are ignored.
        /// Each non-empty slot fills its control and reveals its section; empty slots leave the
        /// section as the page markup defines it. Claim photos are then loaded in a separate try,
        /// so their failure is only reported and the rest of the summary stays.
        /// </summary>
        private async System.Threading.Tasks.Task FillSummary()
        {
            try
            {
                var appointments = new Appointments();
                List<DTOAppointmentDetail>[] l =
                    await appointments.getSummary(PageAppointment.Appointment);

                // Provides ImagePath, the local directory prefix combined with each image's Name.
                var p = new dataaccess.Path();

                for (var t = 0; t < l.Length; t++)
                {
                    // Slots 0 and 1 share the image branch, so details from both end up in the
                    // same gallery.
                    switch (t)
                    {
                        case 0:
                        case 1:
                            if (l[t].Count > 0)
                            {
                                var slotImages = new List<DTOAppointmentDetailImage>();
                                foreach (DTOAppointmentDetail dtoad in l[t])
                                {
                                    // LocalPath is built by plain concatenation of p.ImagePath and
                                    // the detail's Name, and pages opened from the gallery receive
                                    // the detail with this path set.
                                    var dtoadi = dtoad.ObjectValue as DTOAppointmentDetailImage;
                                    dtoadi.LocalPath = p.ImagePath + dtoadi.Name;
                                    // Each image goes into two lists. ocdtodi keeps all images for
                                    // the flow list, while slotImages keeps only this slot's
                                    // images for WPF. WPF frames are added by hand, and reusing
                                    // ocdtodi there would add slot 0 images twice when slot 1 also
                                    // has images.
                                    ocdtodi.Add(dtoadi);
                                    slotImages.Add(dtoadi);
                                }
                                Device.BeginInvokeOnMainThread(() =>
                                {

                                    // Off WPF the flow list is simply rebound to the shared
                                    // collection. On WPF each image of this slot becomes a 75 by
                                    // 75 thumbnail inside a frame added to layoutPhotosClaim.
                                    if (Device.RuntimePlatform != Device.WPF)
                                    {
                                        flvImages.FlowItemsSource = ocdtodi;
                                    }
                                    else
                                    {
                                        foreach (var detailImage in slotImages)
                                        {
                                            var img = new Image()
                                            {
                                                HeightRequest = 75,
                                                WidthRequest = 75,
                                                Aspect = Aspect.AspectFill,
                                                Source = detailImage.LocalPath
                                            };

                                            var openevent = new TapGestureRecognizer()
                                            {
                                                Command = new Command(async () =>
                                                {
                                                    try
                                                    {
                                                        // The page is disabled while navigating so repeated
                                                        // taps cannot push several image pages. The finally
                                                        // block re-enables it even when the push fails.
                                                        IsEnabled = false;
                                                        await Navigation.PushAsync(new PageImage(detailImage));
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        await DisplayAlert("Mensaje de error",
                                                            "Ha ocurrido el siguiente error al intentar abrir la imagen: " +
                                                            ex.Message, "Cerrar");
                                                    }
                                                    finally
                                                    {
                                                        IsEnabled = true;
                                                    }
                                                })
                                            };
                                            img.GestureRecognizers.Add(openevent);

                                            layoutPhotosClaim.Children.Add(Utils.buildFrame(new Utils.FrameConfig()
                                            {
                                                Color = Color.LightSteelBlue,
                                                Margin = new Thickness(5),
                                                Padding = new Thickness(0),
                                                View = img
                                            }));
                                        }
                                    }

                                    // Runs in both platform branches, so the section title appears
                                    // whenever either image slot has entries.
                                    slPhotosAndSketchTitle.IsVisible = true;
                                });
                            }

                            break;
                        case 2:
                            if (l[t].Count > 0)
                            {
                                var ocdtomdl = new ObservableCollection<DTOMasterDetailLine>();

                                foreach (DTOAppointmentDetail dtoappdeta in l[t])
                                {
                                    // Each scale detail carries its own list of lines. All lines
                                    // are flattened into one collection in order, so lvScales
                                    // shows the lines of every scale detail in sequence.
                                    foreach (DTOMasterDetailLine dtomdl in ((DTOAppointmentDetailScale)dtoappdeta.ObjectValue).ListDTOScales)
                                    {
                                        ocdtomdl.Add(dtomdl);
                                    }
                                }

                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    lvScales.ItemsSource = ocdtomdl;
                                    slScales.IsVisible = true;
                                });
                            }

                            break;
                        case 3:
                            if (l[t].Count > 0)
                            {
                                // Work-done details are bound as they are; tapping one shows its
                                // ValueString.
                                var ocdtomdl = new ObservableCollection<DTOAppointmentDetail>();

                                foreach (DTOAppointmentDetail dtoappdet in l[t])
                                {
                                    ocdtomdl.Add(dtoappdet);
                                }

                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    lvWorkdone.ItemsSource = ocdtomdl;
                                    slWorkdone.IsVisible = true;
                                });
                            }

                            break;
                    }
                }

                try
                {
                    // The claim photo title is shown only when FillClaimPhotos returns true,
                    // meaning at least one photo was queued.
                    if (await FillClaimPhotos(PageAppointment.Appointment))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            slPhotosAndSketchTitleClaim.IsVisible = true;
                        });
                    }
                }
                catch (Exception exFillClaimPhotos) // Solo capturamos error pero no queremos que pare la carga de datos
                {
                    // The report is posted to the main thread and not awaited, so FillSummary
                    // returns without waiting for the web call.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await ws.SendDataToManager(dtou.User, dtou.Password, ETypeMessageManager.Error,
                            "Ha ocurrido un error al cargar las fotos del siniestro: " + exFillClaimPhotos.Message);
                    });
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns true only when at least one remote photo with usable Base64 was queued for
        /// display. It returns false when IDClaim is zero or negative, when the remote call returns
        /// null, or when every document is filtered out.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> FillClaimPhotos(IDTOAppointment p_Appointment)
        {
            try
            {
                if (p_Appointment.IDClaim <= 0)
                {
                    return false;
                }

                var appointments = new Appointments();

                // Only documents of type Photo are requested from the remote side for this
                // appointment.
                var documents = await appointments.getDocumentsFromRemote(p_Appointment, EImageType.Photo);
                if (documents != null)
                {
                    // Documents whose Base64 is blank or the literal "0" are dropped before
                    // decoding, so they never reach Convert.FromBase64String.
                    documents =  documents.Where(reg => !string.IsNullOrWhiteSpace(reg.Base64) && !reg.Base64.Equals("0")).ToList();
                    if (documents.Count > 0)
                    {
                        foreach (var dtoDocument in documents)
                        {
                            // Decoding runs before posting. An invalid Base64 string throws
                            // FormatException, which reaches the inner catch in FillSummary;
                            // photos posted before it stay on screen.
                            var sourcebytes = Convert.FromBase64String(dtoDocument.Base64);
                            // The factory opens a new MemoryStream over the same byte array each
                            // time the source is read, so the thumbnail and the preview page can
                            // each load the image.
                            var source = ImageSource.FromStream(() => new MemoryStream(sourcebytes));
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                var imageClaim = new Image
                                {
                                    HeightRequest = 75,
                                    WidthRequest = 75,
                                    Aspect = Aspect.AspectFill,
                                    Source = source
                                };

                                // The preview page receives the same ImageSource and a new
                                // DTODocument built from the same Base64 text.
                                var openFull = new TapGestureRecognizer()
                                {
                                    Command = new Command(() =>
                                        Navigation.PushAsync(new PagePreviewImageAppointmentManager(source, new DTODocument(dtoDocument.Base64))))
                                };

                                imageClaim.GestureRecognizers.Add(openFull);

                                layoutPhotosClaim.Children.Add(Utils.buildFrame(new Utils.FrameConfig()
                                {
                                    Color = Color.LightSteelBlue,
                                    Margin = new Thickness(5),
                                    Padding = new Thickness(0),
                                    View = imageClaim
                                }));

                            });
                        }

                        // Returns once the frames are queued; BeginInvokeOnMainThread only
                        // schedules them, so they may not be on screen yet.
                        return true;
                    }

                    return false;
                }

                return false;
            }
            catch (Exception)
            {
                throw;
            }
        }

		    /// <summary>
		    /// Chooses an action by the HeadText of the selected row. Email opens a mail composer
		    /// and Teléfonos offers up to three numbers to dial. Any other row shows its header and
		    /// value in an alert. Errors are reported to the manager and shown to the user.
		    /// </summary>
		    private async void LvInfo_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try {
                var dtoitem = lvInfo.SelectedItem as DTOItem;

                switch (dtoitem.HeadText)
                {
                    case "Email":
                        // The comparison uses the accented fallback text, which is what the Email
                        // row shows when empty, so tapping an empty email does nothing.
                        if (!dtoitem.DescriptionText.Equals("Sin información"))
                        {
                            var message = new EmailMessage
                            {
                                Subject = PageAppointment.Appointment.AddressComplete,
                                Body = "",
                                To = new List<string>() { PageAppointment.Appointment.Email }
                            };

                            // The recipient comes from the appointment itself, not from the row
                            // text, and the subject is the full address.
                            await Email.ComposeAsync(message);
                        }
                        break;
                    case "Teléfonos":
                        // Three fixed buttons are offered in the action sheet. Slots without a
                        // number stay as empty strings and are still passed as buttons.
                        var t0 = "";
                        var t1 = "";
                        var t2 = "";

                        if (PageAppointment.Appointment.Phones.Count > 0)
                        {
                            var phones = new List<string>();

                            foreach (var phone in PageAppointment.Appointment.Phones)
                            {
                                // Only numbers with at least nine characters are offered:
                                // "912345678" is kept while "12345" is skipped.
                                if (phone.Number.Length >= 9)
                                {
                                    phones.Add(phone.Number);
                                }
                            }

                            for (var i = 0; i < phones.Count; i++)
                            {
                                switch (i)
                                {
                                    case 0:
                                        t0 = phones[i];
                                        break;
                                    case 1:
                                        t1 = phones[i];
                                        break;
                                    case 2:
                                        t2 = phones[i];
                                        break;
                                    default:
                                        return;
                                }
                            }
                        }

                        var result = await DisplayActionSheet("Teléfonos disponibles", "Cerrar", null, t0, t1, t2);
                        // A null or whitespace result, or the cancel text "Cerrar", means nothing
                        // was chosen, so no call is placed.
                        if (!string.IsNullOrWhiteSpace(result) && !result.Equals("Cerrar"))
                        {
                            if (Device.RuntimePlatform == Device.UWP) // este metodo no funciona en UWP
                            {
                                // On UWP the chosen number is opened as a tel: URI, for example
                                // tel:912345678.
                                Device.OpenUri(new Uri("tel:" + result));
                            }
                            else
                            {
                                PhoneDialer.Open(result);
                            }
                        }

                        break;
                    default:
                        // Any other row shows its header as the title and its value as the
                        // message.
                        await DisplayAlert(dtoitem.HeadText, dtoitem.DescriptionText, "Cerrar");
                        break;
                }
            } catch (Exception ex) {
                // Unlike OnAppearing, a failure here keeps the page open after reporting and
                // alerting.
                await ws.SendDataToManager(dtou.User, dtou.Password, ETypeMessageManager.Error,
                        "Ha ocurrido un error al realizar la operación: " + ex.Message);
                await DisplayAlert("Mensaje de error", "Ha ocurrido un error al realizar la operación: " + ex.Message, "Cerrar");
            }
		}

        /// <summary>
        /// Shows the tapped line's TypeStr as the title and its combined quantity, code and
        /// description as the message. The alert is not awaited, so the catch only sees exceptions
        /// thrown before DisplayAlert returns its task, such as a null item. Those are only written
        /// to the console.
        /// </summary>
        private void LstSumaryScales_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                var dtomdl = e.Item as DTOMasterDetailLine;
                DisplayAlert(dtomdl.TypeStr, dtomdl.QuantityAndCodeAndDescription, "Cerrar");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Shows the full text of the tapped work-done entry, handled the same way as the scale
        /// tap: the alert is not awaited and errors only go to the console.
        /// </summary>
        private void LstSummaryWorkdone_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                var appt = e.Item as DTOAppointmentDetail;
                DisplayAlert("Descripción del trabajo realizado", appt.ValueString, "Cerrar");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Opens PageImage for the tapped gallery image, whose LocalPath was set in FillSummary.
        /// Navigation failures are shown in an alert and the page stays open.
        /// </summary>
        private async void FlvImages_FlowItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                var dtoadi = e.Item as DTOAppointmentDetailImage;
                await Navigation.PushAsync(new PageImage(dtoadi));
            }
            catch (Exception ex)
            {
                await DisplayAlert("Mensaje de error", "Ha ocurrido el siguiente error al abrir la foto: " + 
                    ex.Message, "Cerrar");
            }
        }

    }
}
