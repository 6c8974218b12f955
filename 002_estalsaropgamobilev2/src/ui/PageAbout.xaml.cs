/*
 * Shows an about page that lists the app version and device details. On platforms other than WPF
 * and UWP it then checks the store for a newer release and asks a beta service for a download
 * link, appending a list item for each finding. OnAppearing sets the order: LoadSystemData first
 * rebuilds the list and loads the local user, whose credentials every later report to the manager
 * uses, and only then do the two checks run. Taps on list items and on the update toolbar button
 * open store pages, a beta link or a database export, with failures reported to the manager and
 * shown in an alert.
 */
using es.talsaro.pgamobile.v2.core;
using es.talsaro.pgamobile.v2.core.dto;
using es.talsaro.pgamobile.v2.dataaccess;
using Plugin.DeviceInfo;
using Plugin.LatestVersion;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace es.talsaro.pgamobile.v2.ui
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageAbout : ContentPage
    {
        /// <summary>
        /// Backing list for lvVersions; it is replaced on every appearance, so items added by the
        /// checks never pile up across visits.
        /// </summary>
        ObservableCollection<DTOItem> ocdtov;
        readonly string versionPGA;
        readonly WebServiceWebManager ws;
        readonly Users users;
        /// <summary>
        /// Local user loaded in LoadSystemData; its User and Password accompany every
        /// SendDataToManager call on this page.
        /// </summary>
        DTOUser dtou;
        /// <summary>
        /// Download link returned by the beta service, read when the beta item is tapped.
        /// </summary>
        string responseStringUrlBeta;

        public PageAbout()
        {
            InitializeComponent();

            // Read once here and used both for display and in the messages sent to the manager and
            // the beta service.
            versionPGA = Parameters.StringVersion;

            ws = new WebServiceWebManager();
            users = new Users(null);

            tiUpdateApp.Clicked += TiUpdateApp_Clicked;
            lvVersions.ItemTapped += LvVersions_ItemTapped;
        }

        /// <summary>
        /// Runs on every appearance of the page; as an async void handler it catches failures
        /// itself and reports them to the manager rather than letting them escape.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                await LoadSystemData();

                // Store and beta checks are skipped on WPF and UWP; the two checks run one after
                // the other so both append to the freshly built list.
                if (Device.RuntimePlatform != "WPF" &&
                    Device.RuntimePlatform != "UWP")
                {
                    await CheckVersionPGAMobile();
                    await CheckBetaVersion();
                }
            }
            catch (Exception ex)
            {
                await ws.SendDataToManager(dtou.User, dtou.Password, ETypeMessageManager.Error, "Ha ocurrido el siguiente error durante la carga de la " +
                    "ventana de versiones: " + ex.Message);
            }
        }

        async System.Threading.Tasks.Task LoadSystemData()
        {
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Detached at each load so the update button only shows when
                    // CheckVersionPGAMobile adds it back after the user declines an update.
                    ToolbarItems.Remove(tiUpdateApp);
                });

                // Must finish before any SendDataToManager call, since those read dtou's
                // credentials.
                dtou = await users.getUserLocalAsync(true);

                // The HeadText values here are matched literally in LvVersions_ItemTapped, so
                // renaming one breaks its tap action; of these rows only the database entry has
                // one.
                ocdtov = new ObservableCollection<DTOItem>
                {
                    new DTOItem() { HeadText = "Versión de PGA Mobile", DescriptionText = versionPGA },
                    new DTOItem() { HeadText = "Nombre del dispositivo", DescriptionText = CrossDeviceInfo.Current.DeviceName },
                    new DTOItem() { HeadText = "Sistema Operativo", DescriptionText = CrossDeviceInfo.Current.Platform.ToString() },
                    new DTOItem() { HeadText = "Versión del Sistema", DescriptionText = CrossDeviceInfo.Current.Version },
                    new DTOItem() { HeadText = "Marca", DescriptionText = CrossDeviceInfo.Current.Manufacturer },
                    new DTOItem() { HeadText = "Modelo", DescriptionText = CrossDeviceInfo.Current.Model },
                    new DTOItem() { HeadText = "Identificador", DescriptionText = CrossDeviceInfo.Current.Id },
                    new DTOItem() { HeadText =  "Versión base de datos", DescriptionText = "SQLite" }
                };

                Device.BeginInvokeOnMainThread(() =>
                {
                    lvVersions.ItemsSource = ocdtov;
                });
            }
            catch (Exception)
            {
                // Rethrowing with throw; keeps the original stack trace and hands the failure to
                // OnAppearing's handler.
                throw;
            }
        }

        async System.Threading.Tasks.Task CheckVersionPGAMobile()
        {
            try
            {
                // Nothing is shown or reported when the installed version is already the latest.
                if (!await CrossLatestVersion.Current.IsUsingLatestVersion())
                {
                    bool update = false;
                    // Lets this flow wait for the alert shown on the main thread; update is
                    // assigned before TrySetResult, so it holds the user's answer once answer.Task
                    // completes.
                    System.Threading.Tasks.TaskCompletionSource<bool> answer = new System.Threading.Tasks.TaskCompletionSource<bool>();

                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        update = await DisplayAlert("Nueva versión disponible", "Hay una nueva versión de esta aplicación " +
                        "disponible. ¿Desea actualizar ahora?", "Si", "No");
                        answer.TrySetResult(update);
                    });

                    await answer.Task;

                    if (update)
                    {
                        // The decision is reported before the store page opens.
                        await ws.SendDataToManager(dtou.User, dtou.Password, ETypeMessageManager.Send, "El terminal actualmente tiene la versión: " + versionPGA + " y hay una actualización disponible, el operario ha iniciado el proceso de actualización.");

                        await CrossLatestVersion.Current.OpenAppInStore();
                    }
                    else
                    {
                        await ws.SendDataToManager(dtou.User, dtou.Password, ETypeMessageManager.Send, "El terminal actualmente tiene la versión: " + versionPGA + " y hay una actualización disponible, el operario ha respondido NO ACTUALIZAR a la pregunta.");

                        string latestVersion = await CrossLatestVersion.Current.GetLatestVersionNumber();

                        // If the store reports the same number as the installed one, the row asks
                        // for a tap instead; otherwise it shows the newer number, e.g. installed
                        // 2.1.0 and store 2.2.0 gives a row reading 2.2.0.
                        if (latestVersion.Equals(versionPGA))
                        {
                            ocdtov.Add(new DTOItem()
                            {
                                HeadText = "Nueva versión disponible",
                                DescriptionText = "Si, pulse aqui para actualizar."
                            });
                        }
                        else
                        {
                            ocdtov.Add(new DTOItem()
                            {
                                HeadText = "Nueva versión disponible",
                                DescriptionText = latestVersion
                            });
                        }

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // Brings back the button removed in LoadSystemData, giving a second
                            // way to reach the store besides tapping the row.
                            ToolbarItems.Add(tiUpdateApp);
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // Only failures carrying these two messages are swallowed, leaving the list
                // unchanged; any other failure propagates to OnAppearing, which reports it.
                if (!ex.Message.Equals("Error checking for updates available in the Store.") &&
                    !ex.Message.Contains("Error comparing current app version number with latest."))
                {
                    throw;
                }
            }
        }

        async System.Threading.Tasks.Task CheckBetaVersion()
        {
            // Every failure here, from the request to reading the response, is swallowed, so the
            // page simply lacks the beta row.
            try
            {
                // Only runs on Android when core.Utils.doIHaveInternet reports a connection.
                if (Device.RuntimePlatform == "Android"
                    && core.Utils.doIHaveInternet())
                {
                    HttpClient client = new HttpClient();

                    // Sent as a form-encoded POST body carrying the installed version and the
                    // platform name alongside the login fields.
                    var dict = new Dictionary<string, string>
                    {
                        { "user", "<BETA_SERVICE_USER>" },
                        { "pass", "<BETA_SERVICE_PASSWORD>" },
                        { "version", versionPGA },
                        { "so", CrossDeviceInfo.Current.Platform.ToString() }
                    };

                    var formContent = new FormUrlEncodedContent(dict);

                    // The target comes from the BETA_URL environment variable, falling back to a
                    // fixed address when it is unset.
                    HttpResponseMessage response = await client.PostAsync(Environment.GetEnvironmentVariable("BETA_URL") ?? "http://beta.updates.example/", formContent);

                    string stringResponse = await response.Content.ReadAsStringAsync();

                    // Any non-blank body is taken as the beta download link; an empty or
                    // whitespace reply means no beta row is added.
                    if (!string.IsNullOrWhiteSpace(stringResponse))
                    {
                        responseStringUrlBeta = stringResponse;

                        ocdtov.Add(new DTOItem()
                        {
                            HeadText = "Versión beta disponible",
                            DescriptionText = "Si, pulse aquí para descargar."
                        });
                    }
                }
            }
            catch (Exception)
            {
                // Do none
            }
        }

        /// <summary>
        /// Opens the store page for the running platform; on any platform other than UWP, Android
        /// and iOS the click does nothing. Errors are reported to the manager and shown to the
        /// user.
        /// </summary>
        async void TiUpdateApp_Clicked(object sender, EventArgs e)
        {
            try
            {
                switch (Device.RuntimePlatform)
                {
                    case "UWP":
                        await Browser.OpenAsync("https://www.microsoft.com/es-ad/p/pga-mobile/9mxgwzs6f7pp?activetab=pivot:overviewtab", BrowserLaunchMode.SystemPreferred);
                        break;
                    case "Android":
                        await Browser.OpenAsync("https://play.google.com/store/apps/details?id=es.talsaro.pgamobile.x2.Android&hl=es_419", BrowserLaunchMode.SystemPreferred);
                        break;
                    case "iOS":
                        await Browser.OpenAsync("https://apps.apple.com/us/app/pga-mobile/id1451209280", BrowserLaunchMode.SystemPreferred);
                        break;
                }
            }
            catch (Exception ex)
            {
                await ws.SendDataToManager(dtou.User, dtou.Password, ETypeMessageManager.Error, "Ha ocurrido un error al intentar abrir la página web para actualizar PGA Mobile: " + ex.Message);
                await DisplayAlert("Mensaje de error", "Ha ocurrido un error al intentar abrir la página web para actualizar PGA Mobile: " + ex.Message, "Cerrar");
            }
        }

        async void LvVersions_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                // Dispatches on the tapped row's HeadText, which must match the literal titles
                // used when the rows were created; rows with other titles do nothing.
                switch ((lvVersions.SelectedItem as DTOItem).HeadText)
                {
                    case "Nueva versión disponible":
                        try
                        {
                            // Same store pages as TiUpdateApp_Clicked; a failure is rewrapped with
                            // a Spanish description and caught by the outer handler.
                            switch (Device.RuntimePlatform)
                            {
                                case "UWP":
                                    await Browser.OpenAsync("https://www.microsoft.com/es-ad/p/pga-mobile/9mxgwzs6f7pp?activetab=pivot:overviewtab", BrowserLaunchMode.SystemPreferred);
                                    break;
                                case "Android":
                                    await Browser.OpenAsync("https://play.google.com/store/apps/details?id=es.talsaro.pgamobile.x2.Android&hl=es_419", BrowserLaunchMode.SystemPreferred);
                                    break;
                                case "iOS":
                                    await Browser.OpenAsync("https://apps.apple.com/us/app/pga-mobile/id1451209280", BrowserLaunchMode.SystemPreferred);
                                    break;
                            }
                        }
                        catch (Exception ex)
                        {
                            throw new Exception("Ha ocurrido un error al intentar abrir la página web para actualizar PGA Mobile 2: " + ex.Message);
                        }
                        break;
                    case "Versión base de datos":
                        try
                        {
                            // Nothing is sent or reported if the user answers No.
                            if (await DisplayAlert("Envío base de datos", "¿Quiere enviar por email la base de datos de PGA Mobile 2?", "Si", "No"))
                            {
                                Path pathBD = new Path();

                                EmailMessage message = new EmailMessage
                                {
                                    Subject = "Base de datos de PGA Mobile 2",
                                    Body = "Base de datos de PGA Mobile 2",
                                    To = new List<string>() { "support@vendor.example" }
                                };
                                // Attaches the database file itself, taken from the path that Path
                                // exposes.
                                message.Attachments.Add(new EmailAttachment(pathBD.DataBasePath));

                                try
                                {
                                    await Email.ComposeAsync(message);
                                }
                                catch (Exception ex)
                                {
                                    // The email error is discarded and the file is offered through
                                    // the system share sheet instead, so the export can still go
                                    // ahead when composing an email throws.
                                    _ = ex;

                                    ShareFileRequest request = new ShareFileRequest()
                                    {
                                        Title = "Base de datos de PGA Mobile 2",
                                        File = new ShareFile(pathBD.DataBasePath)
                                    };
                                    await Share.RequestAsync(request);
                                }

                                // Reached after either the email composer or the share sheet
                                // returned without an exception; the report does not say which one
                                // was used.
                                await ws.SendDataToManager(dtou.User, dtou.Password, ETypeMessageManager.Send, "El usuario ha enviado/compartido su base de datos.");
                            }
                        }
                        catch (Exception ex)
                        {
                            throw new Exception("Ha ocurrido un error al intentar enviar la base de datos de PGA Mobile 2: " + ex.Message);
                        }
                        break;
                    case "Versión beta disponible":
                        // The link exists only when CheckBetaVersion got a non-blank reply;
                        // otherwise the tap does nothing.
                        if (!string.IsNullOrWhiteSpace(responseStringUrlBeta))
                        {
                            await Browser.OpenAsync(responseStringUrlBeta, BrowserLaunchMode.SystemPreferred);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Errors from any branch, including the rewrapped ones, are reported to the
                // manager and shown in an alert with the same message.
                await ws.SendDataToManager(dtou.User, dtou.Password, ETypeMessageManager.Error, ex.Message);
                await DisplayAlert("Mensaje de error", ex.Message, "Cerrar");
            }
        }
    }
}
