/*
 * Runs the app's main tabbed dashboard: agreed appointments, appointments without a date, and a
 * map of appointment addresses. The constructor wires every control event and binds the lists to
 * two observable collections. Each time the page appears, it refreshes the issues toolbar item and
 * starts RunStartupFunctions, which loads the local user, subscribes to MessagingCenter messages
 * and runs the first fetch. A fetch locks the controls, can synchronize online, reads all
 * appointments and splits them into the tab collections plus an address list that the map tab
 * geocodes into pins. Most failures are sent to the manager with the user's credentials and many
 * are also shown in an alert.
 */
using es.talsaro.pgamobile.v2.core;
using es.talsaro.pgamobile.v2.core.dto;
using es.talsaro.pgamobile.v2.dataaccess;
using es.talsaro.pgamobile.v2.interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using System.Linq;
using Xamarin.Forms.Maps;
using Position = Xamarin.Forms.Maps.Position;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using es.talsaro.pgamobile.v2;

namespace es.talsaro.pgamobile.v2.ui
{
    /// <summary>
    /// Página principal de la app
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageDashboard : TabbedPage, IDisposable
    {
        /// <summary>
        /// Latest result of GetAllAppointments; RunFetchAndFill replaces it on every fetch.
        /// </summary>
        List<DTOAppointment> _list;
        /// <summary>
        /// Used only to send error reports to the manager; every call needs dtou for the user name
        /// and password.
        /// </summary>
        private WebServiceWebManager ws;
        private Users users;
        /// <summary>
        /// Local user, filled in RunStartupFunctions; the error handlers read its User and
        /// Password.
        /// </summary>
        private DTOUser dtou;
        /// <summary>
        /// Only cleared, together with the list selection, when a push notification arrives.
        /// </summary>
        private IDTOAppointment idtoa_selected;
        private Issues issues;
        /// <summary>
        /// Filled by CheckItemToolbarIssue; it decides whether tiIssues is shown and enabled, and
        /// it is handed to PageIssues.
        /// </summary>
        private List<DTOIssue> listDTOIssue;
        private Providers providers;
        private bool disposedValue;

        /// <summary>
        /// Bound to lstAppointments in the constructor, so it only ever holds appointments with
        /// AgreedAppointment set.
        /// </summary>
        private ObservableCollection<IDTOAppointment> Appointments { set; get; }
        /// <summary>
        /// Bound to lstAppointmentsNoDate; it holds the appointments whose AgreedAppointment is
        /// false.
        /// </summary>
        private ObservableCollection<IDTOAppointment> AppointmentsNoDate { set; get; }
        /// <summary>
        /// Not bound to any view; the map tab reads it to geocode addresses into pins.
        /// </summary>
        private List<IDTOAppointment> listIDTO_Locations { set; get; }

        public PageDashboard()
        {
            InitializeComponent();
            sbSearchAppointment.SearchButtonPressed += this.SbSearchAppointment_SearchButtonPressed;
            sbSearchAppointmentNoDate.SearchButtonPressed += this.SbSearchAppointmentNoDate_SearchButtonPressed;
            // TextChanged reuses the search-button handlers. The no-date handler filters only when
            // it gets TextChangedEventArgs, so each keystroke refilters and a plain button press
            // does nothing there.
            sbSearchAppointment.TextChanged += this.SbSearchAppointment_SearchButtonPressed;
            sbSearchAppointmentNoDate.TextChanged += this.SbSearchAppointmentNoDate_SearchButtonPressed;
            tiUser.Clicked += this.TiUser_Clicked;
            tiNewAppointment.Clicked += this.TiNewAppointment_Clicked;
            tiSettings.Clicked += this.TiSettings_Clicked;
            tiAbout.Clicked += this.TiAbout_Clicked;
            tiHelp.Clicked += this.TiHelp_Clicked;
            Appointments = new ObservableCollection<IDTOAppointment>();
            AppointmentsNoDate = new ObservableCollection<IDTOAppointment>();
            listIDTO_Locations = new List<IDTOAppointment>();
            lstAppointments.ItemTapped += LstAppointments_ItemTapped;
            lstAppointmentsNoDate.ItemTapped += LstAppointmentsNoDate_ItemTapped;
            cpAppointments.Appearing += CpAppointments_Appearing;
            cpAppointmentsNoDate.Appearing += CpAppointmentsNoDate_Appearing;
            cpLocation.Appearing += CpLocation_Appearing;
            cpLocation.Disappearing += CpLocation_Disappearing;
            _list = new List<DTOAppointment>();
            btRefreshAppointments.Clicked += BtRefreshAppointments_Clicked;
            btRefreshAppointmentsNoDate.Clicked += BtRefreshAppointmentsNoDate_Clicked;
            ws = new WebServiceWebManager();
            users = new Users(null);
            // The initial index is set before the handler is attached, so it does not trigger a
            // refilter before any data or user is loaded.
            pkSeePartBySelecction.SelectedIndex = 0;
            pkSeePartBySelecction.SelectedIndexChanged += PkSeePartBySelecction_SelectedIndexChanged;
            pkSeePartBySelecctionNoDate.SelectedIndex = 0;
            pkSeePartBySelecctionNoDate.SelectedIndexChanged += PkSeePartBySelecctionNoDate_SelectedIndexChanged;
            // Because the lists are bound to these collections, any later Add or Clear shows on
            // screen at once, so they are changed on the main thread.
            lstAppointments.ItemsSource = Appointments;
            lstAppointmentsNoDate.ItemsSource = AppointmentsNoDate;
            // Starting map region, a 500-mile radius around a fixed point, used until the location
            // tab centres on the device.
            mapLocations.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(40, -3.7), Distance.FromMiles(500)));
            // The first fetch reads local data only; see forceOnLineWhenDoManualRefreshing.
            forceOnLineWhenDoManualRefreshing = false;
            issues = new Issues(null);
            providers = new Providers();
            this.tiIssues.Clicked += TiIssues_Clicked;
        }
        /// <summary>
        /// Runs on every appearance, including the return from a pushed page, so the issue check,
        /// the subscriptions and the fetch repeat each time. The page stays disabled until
        /// UnlockItems runs at the end of the fetch, or until the catch below runs.
        /// </summary>
        protected override async void OnAppearing()
        {
            try
            {
                this.IsEnabled = false;                
                // Tapping a no-date item disables this list before navigating, so it is re-enabled
                // here on return.
                this.lstAppointmentsNoDate.IsEnabled = true;
                await this.CheckItemToolbarIssue();
                // Not awaited (async void), so exceptions raised inside the startup sequence do
                // not reach this catch.
                RunStartupFunctions();
            }
            catch (Exception ex)
            {                
                // On the first appearance the issue check runs before the user is loaded, so dtou
                // can still be null and only the alert is shown.
                if (dtou != null)
                {
                    await ws.SendDataToManager(dtou.User, dtou.Password, ETypeMessageManager.Error, "Ha ocurrido un problema durante la carga del listado de partes: " + ex.Message);
                }
                await DisplayAlert("Mensaje de error", "Ha ocurrido un problema durante la carga del listado de partes: " + ex.Message + ". Inténtelo de nuevo", "Cerrar");
                this.IsEnabled = true;
            }
        }
        /// <summary>
        /// Downloads the issue list and rebuilds the toolbar on the main thread, adding tiIssues
        /// back only when some issue has a type other than Unknown. Exceptions propagate to
        /// OnAppearing.
        /// </summary>
        async Task CheckItemToolbarIssue()
        {
            try
            {
                listDTOIssue = await issues.getList();
                Device.BeginInvokeOnMainThread(delegate
                {
                        // The item is removed first so that repeated appearances never add it
                        // twice.
                        this.ToolbarItems.Remove(tiIssues);
                    if (listDTOIssue.Where(reg=>reg.Type != EIssueType.Unknown).Count() > 0)
                    {
                            this.ToolbarItems.Add(tiIssues);
                    }
                });
            }
            catch (Exception)
            {
                throw;
            }
        }
        async void RunStartupFunctions()
        {
            try
            {
                dtou = await users.getUserLocalAsync(true);
                using (Options options = new Options())
                {
                }
                // On a push notification, any selection is cleared. New appointment, designated
                // appointment and new message notifications trigger a fetch with forcing off, so
                // local data is reread without SynchronizeAsync.
                MessagingCenter.Subscribe(this, "receiveNotification", async (DTOPushParameters sender) =>
                {
                    if (sender is DTOPushParameters)
                    {
                        if (idtoa_selected != null)
                        {
                            idtoa_selected = null;
                            Device.BeginInvokeOnMainThread(delegate
                            {
                                lstAppointments.SelectedItem = null;
                            });
                        }
                        if (sender.Type == ENotificationType.NewAppointment || sender.Type == ENotificationType.DesignatedAppointment || sender.Type == ENotificationType.NewMessage)
                        {
                            forceOnLineWhenDoManualRefreshing = false;
                            await ExecuteFetchAndFill();
                        }
                    }
                }, null);
                // Shows a title and message sent by other parts of the app; the alert is not
                // awaited.
                MessagingCenter.Subscribe(this, "showDisplayAlert", delegate (DTODisplayMessage m)
                {
                    DisplayAlert(m.Tittle, m.Message, "Salir");
                }, null);
                // Lets other pages ask for a local reload, for example after they change an
                // appointment.
                MessagingCenter.Subscribe(this, "reloadAppointmentsList", async delegate (DTOEmpty m)
                {
                    forceOnLineWhenDoManualRefreshing = false;
                    await ExecuteFetchAndFill();
                }, null);
                forceOnLineWhenDoManualRefreshing = false;
                await ExecuteFetchAndFill();
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// When false, the next RunFetchAndFill skips SynchronizeAsync. ExecuteFetchAndFill sets it
        /// to true after a successful fetch, so later fetches synchronize online until it is reset
        /// to false.
        /// </summary>
        private bool forceOnLineWhenDoManualRefreshing { get; set; }
        /// <summary>
        /// Wraps RunFetchAndFill and sorts its failures. A message with the token-rejection text,
        /// or one with 403, Session and not exists, re-downloads the endpoints with RemoveTokens
        /// and shows no alert. Any other failure is reported and shown. Either way the controls are
        /// unlocked.
        /// </summary>
        async Task ExecuteFetchAndFill()
        {
            try
            {
                await RunFetchAndFill(this.forceOnLineWhenDoManualRefreshing);
                // Reached only on success, so after a failed fetch the flag keeps its value and a
                // failed first fetch stays local-only next time.
                this.forceOnLineWhenDoManualRefreshing = true;
            }
            catch (Exception ex)
            {
                if (ex.Message.Contains("Token de identificación incorrecto") || (ex.Message.Contains("403") && ex.Message.Contains("Session") && ex.Message.Contains("not exists")))
                {
                    await this.providers.downloadUpdateEndpoints(new DTOProvidersOptions() { RemoveTokens = true });
                }
                else
                {
                    await ws.SendDataToManager(dtou.User, dtou.Password, ETypeMessageManager.Error, "Ha ocurrido un problema durante la sincronización de las citas: " + ex.Message);
                    // The fetch can finish off the UI thread, so the alert is queued on the main
                    // thread.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await DisplayAlert("Mensaje de error", "Ha ocurrido un problema durante la sincronización de las citas: " + ex.Message, "Cerrar");
                    });
                }
            }
            finally
            {
                // onTerminateFetch already unlocks after a successful fetch; this call brings the
                // controls back after a failure too, when onTerminateFetch is skipped.
                await UnlockItems();
            }
        }
        async Task onBeginFetch()
        {           
            await LockItems();
        }
        async Task onTerminateFetch()
        {
            try
            {
                Device.BeginInvokeOnMainThread(delegate
                {
                    // Reapplies the current appointment search text once the collections have been
                    // refilled.
                    this.searchFinal(sbSearchAppointment.Text);
                });
            }
            catch (Exception)
            {
            }
            finally
            {
                await UnlockItems();
            }
        }
        /// <summary>
        /// The body is only queued on the main thread, so this returns before the controls are
        /// actually disabled. Clearing the three collections leaves the lists empty while loading.
        /// </summary>
        async Task LockItems()
        {
            Device.BeginInvokeOnMainThread(delegate
            {
                this.IsEnabled = false;
                cpAppointments.IsEnabled = false;
                cpAppointmentsNoDate.IsEnabled = false;
                cpLocation.IsEnabled = false;
                sbSearchAppointment.IsEnabled = false;
                sbSearchAppointmentNoDate.IsEnabled = false;
                pkSeePartBySelecction.IsEnabled = false;
                pkSeePartBySelecctionNoDate.IsEnabled = false;
                btRefreshAppointments.IsEnabled = false;
                btRefreshAppointmentsNoDate.IsEnabled = false;
                aiProgressUWP.IsVisible = true;
                aiProgressNoDateUWP.IsVisible = true;
                tiUser.IsEnabled = false;
                tiNewAppointment.IsEnabled = false;
                tiSettings.IsEnabled = false;
                tiAbout.IsEnabled = false;
                tiHelp.IsEnabled = false;
                btGoAppointmentsFinish.IsEnabled = false;
                this.Appointments.Clear();
                this.AppointmentsNoDate.Clear();
                this.listIDTO_Locations.Clear();
            });
        }
        /// <summary>
        /// Mirrors LockItems. tiIssues is enabled only when listDTOIssue holds an issue whose type
        /// is not Unknown; otherwise its state is left as it is.
        /// </summary>
        async Task UnlockItems()
        {
            Device.BeginInvokeOnMainThread(delegate
            {
                this.tiUser.IsEnabled = true;
                this.tiNewAppointment.IsEnabled = true;
                this.tiSettings.IsEnabled = true;
                this.tiAbout.IsEnabled = true;
                this.tiHelp.IsEnabled = true;
                if (listDTOIssue != null && listDTOIssue.Where(reg => reg.Type != EIssueType.Unknown).Count() > 0)
                {                    
                    this.tiIssues.IsEnabled = true;
                }
                this.aiProgressUWP.IsVisible = false;
                this.aiProgressNoDateUWP.IsVisible = false;
                this.sbSearchAppointment.IsEnabled = true;
                this.sbSearchAppointmentNoDate.IsEnabled = true;
                this.pkSeePartBySelecction.IsEnabled = true;
                this.pkSeePartBySelecctionNoDate.IsEnabled = true;
                this.btRefreshAppointments.IsEnabled = true;
                this.btRefreshAppointmentsNoDate.IsEnabled = true;
                cpAppointments.IsEnabled = true;
                cpAppointmentsNoDate.IsEnabled = true;
                cpLocation.IsEnabled = true;
                this.btGoAppointmentsFinish.IsEnabled = true;
                this.IsEnabled = true;
            });
        }
        private void TiIssues_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Opens the issues page with the list cached by the last CheckItemToolbarIssue.
                Navigation.PushAsync(new PageIssues(listDTOIssue));
            }
            catch (Exception)
            {
                
            }
        }
        /// <summary>
        /// Leaving the map tab drops every pin, so each appearance rebuilds them from the current
        /// listIDTO_Locations.
        /// </summary>
        private void CpLocation_Disappearing(object sender, EventArgs e)
        {
            mapLocations.IsShowingUser = false;
            mapLocations.Pins.Clear();
        }
        /// <summary>
        /// Needs internet access and a device position; otherwise it throws a message that is
        /// reported and shown. With a position, it centres the map within 10 miles and geocodes
        /// each stored address into one pin. The page stays disabled until all geocoding ends.
        /// </summary>
        private async void CpLocation_Appearing(object sender, EventArgs e)
        {
            try
            {
                IsEnabled = false;
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    crossgeolocation cg = new crossgeolocation();
                    Plugin.Geolocator.Abstractions.Position p = await cg.PositionData();
                    if (p != null)
                    {
                        this.mapLocations.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(p.Latitude, p.Longitude), Distance.FromMiles(10)));
                        mapLocations.IsShowingUser = true;
                        foreach (IDTOAppointment idto_selected in this.listIDTO_Locations)
                        {
                            // One geocoder call per address, awaited one after another; twelve
                            // appointments with addresses mean twelve sequential lookups before
                            // the tab is usable.
                            List<Position> lp = new List<Position>(await new Geocoder().GetPositionsForAddressAsync(idto_selected.AddressComplete));
                            if (lp != null && lp.Count > 0)
                            {
                                foreach (Position p_appointment in lp)
                                {
                                    Pin pin = new Pin
                                    {
                                        Type = PinType.Place,
                                        Position = new Position(p_appointment.Latitude, p_appointment.Longitude),
                                        Address = idto_selected.AddressComplete,
                                        Label = idto_selected.AddressComplete
                                    };
                                    // Tapping a pin's marker opens the device maps app for driving
                                    // directions.
                                    pin.MarkerClicked += new EventHandler<PinClickedEventArgs>(Pin_Clicked);
                                    mapLocations.Pins.Add(pin);
                                    // Only the first geocoded position per address becomes a pin.
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // The same message is used for a missing position and for missing internet
                        // access.
                        throw new Exception("No ha sido posible obtener su localización, asegurese que su dispositivo tiene internet y acceso a la ubicación.");
                    }
                }
                else
                {
                    throw new Exception("No ha sido posible obtener su localización, asegurese que su dispositivo tiene internet y acceso a la ubicación.");
                }
                
            }
            catch (Exception ex)
            {                
                await ws.SendDataToManager(dtou.User, dtou.Password, ETypeMessageManager.Error, ex.Message);
                await this.DisplayAlert("Mensaje de error", ex.Message, "Cerrar");
            }
            finally
            { 
                IsEnabled = true;
            }            
        }
        /// <summary>
        /// Cuando se actualiza el selector de partes con o sin fecha se refresca el contenido de la pantalla
        /// </summary>
        async private void PkSeePartBySelecctionNoDate_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {   
                // The selection is cleared so that a stale item is not left highlighted after the
                // list is refiltered.
                this.lstAppointmentsNoDate.SelectedItem = null;
                this.searchFinal(sbSearchAppointmentNoDate.Text);
            }
            catch (Exception ex)
            {
                await ws.SendDataToManager(dtou.User, dtou.Password, ETypeMessageManager.Error, "Ha ocurrido un problema al filtrar por la fecha de los partes no citados: " + ex.Message);
            }
        }
        /// <summary>
        /// Cuando se actualiza el selector de fechas de la pantalla de partes citados se refresca el contenido
        /// </summary>
        async private void PkSeePartBySelecction_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Same as the no-date picker, but refilters with the agreed-appointments search
                // text.
                this.lstAppointments.SelectedItem = null;
                this.searchFinal(sbSearchAppointment.Text);
            }
            catch (Exception ex)
            {
                await ws.SendDataToManager(dtou.User, dtou.Password, ETypeMessageManager.Error, "Ha ocurrido un problema al filtrar por la fecha de los partes citados: " + ex.Message);
            }
        }
        private void LstAppointmentsNoDate_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Only DTOAppointment items open a detail page; any other item is ignored.
            DTOAppointment selectedItemFromList = e.Item as DTOAppointment;
            if (selectedItemFromList != null)
            {
                // Disabling the list stops a second tap from pushing another page; OnAppearing
                // enables it again.
                this.lstAppointmentsNoDate.IsEnabled = false;
                Navigation.PushAsync(new PageAppointment(selectedItemFromList));
            }
        }
        async void Pin_Clicked(object sender, EventArgs e)
        {
            try
            {
                Pin pin = sender as Pin;
                var location = new Location(pin.Position.Latitude, pin.Position.Longitude);
                // The pin label, which is the full address, is passed as the destination name.
                var options = new MapLaunchOptions { Name = pin.Label, NavigationMode = NavigationMode.Driving };
                await Xamarin.Essentials.Map.OpenAsync(location, options);
            }
            catch (Exception ex)
            {                
                await ws.SendDataToManager(dtou.User, dtou.Password, ETypeMessageManager.Error, "Ha ocurrido un error al abrir la app de Mapas de su dispositivo: " + ex.Message);
                await DisplayAlert("Mensaje de error", "Ha ocurrido un error al abrir la app de Mapas de su dispositivo: " + ex.Message, "Cerrar");
            }

        }
        async private void SbSearchAppointmentNoDate_SearchButtonPressed(object sender, EventArgs e)
        {
            try
            {
                // Only TextChanged events carry the new text; the search-button press passes other
                // args and is ignored.
                TextChangedEventArgs te = e as TextChangedEventArgs;
                if (te is TextChangedEventArgs)
                {
                    this.searchFinal(te.NewTextValue);
                }
            }
            catch (Exception ex)
            {
                await ws.SendDataToManager(dtou.User, dtou.Password, ETypeMessageManager.Error, "Ha ocurrido un problema al buscar en los partes: " + ex.Message);
            }
        }
        async private void TiHelp_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Opens the user manual in an external app; failures are only reported, with no
                // alert.
                await Launcher.OpenAsync(new Uri("http://manuals.example/manuales/ManualUsuarioAPP.pdf"));
            }
            catch (Exception ex)
            {
                await ws.SendDataToManager(dtou.User, dtou.Password, ETypeMessageManager.Error, "Ha ocurrido un error al abrir el enlace del manual: " + ex.Message);
            }
        }



        /// <summary>
        /// Runs the fetch on a task started with Task.Factory.StartNew. With an async delegate,
        /// awaiting that task waits only until the delegate's first await, so the
        /// TaskCompletionSource is what signals the real completion or failure to
        /// ExecuteFetchAndFill.
        /// </summary>
        async Task RunFetchAndFill(bool force_online = false)
        {            
            var tcs = new TaskCompletionSource<bool>();
            await Task.Factory.StartNew(async delegate
            {
                try
                {
                    // Yields at once, so the rest of the delegate runs as a continuation.
                    await Task.Delay(1);
                    await onBeginFetch();
                    _list = new List<DTOAppointment>();
                    if (force_online)
                        await new FetchAndFill().SynchronizeAsync();
                    _list = await new core.Appointments().GetAllAppointments();
                    // The collections are cleared again here on the main thread, after the queued
                    // main-thread clear from LockItems.
                    await Device.InvokeOnMainThreadAsync(() =>
                    {
                    listIDTO_Locations.Clear();
                    Appointments.Clear();
                    AppointmentsNoDate.Clear();
                    // A null or empty result leaves all three collections empty.
                    if ((_list != null) && (_list.Count > 0))
                    {
                        foreach (DTOAppointment idto_appointment in _list)
                        {
                            // Membership here is independent of the date split; an agreed
                            // appointment with an address appears in both Appointments and
                            // listIDTO_Locations.
                            if (!string.IsNullOrEmpty(idto_appointment.AddressComplete))
                            {
                                listIDTO_Locations.Add(idto_appointment);
                            }
                            // Each appointment lands in exactly one of the two tab lists.
                            if (idto_appointment.AgreedAppointment)
                            {
                                Appointments.Add(idto_appointment);
                            }
                            else
                            {
                                AppointmentsNoDate.Add(idto_appointment);
                            }
                        }
                    }
                    });
                    await Task.Delay(1);
                    await onTerminateFetch();
                    // Set only after the collections are filled and onTerminateFetch has run;
                    // TrySetException below forwards any failure instead.
                    tcs.SetResult(true);
                }
                catch (Exception ex)
                {
                    tcs.TrySetException(ex);
                }
            });
            await tcs.Task;
        }

        /// <summary>
        /// Drops all three subscriptions. Since OnAppearing subscribes again, messages are not
        /// handled while another page is pushed on top, and subscriptions do not pile up.
        /// </summary>
        protected override void OnDisappearing()
        {
            MessagingCenter.Unsubscribe<DTODisplayMessage>(this, "showDisplayAlert");
            MessagingCenter.Unsubscribe<DTOEmpty>(this, "reloadAppointmentsList");
            MessagingCenter.Unsubscribe<DTOPushParameters>(this, "receiveNotification");
        }

        private void GoToAppointmentsTerminate(object sender, EventArgs e)
        {
            // Opens the finished appointments page.
            Navigation.PushAsync(new PageFinishedAppointment());
        }
        
        async private void CpAppointmentsNoDate_Appearing(object sender, EventArgs e)
        {
            try
            {                
                // Switching tabs clears both search bars; setting Text raises TextChanged, which
                // refilters with empty text.
                if (!string.IsNullOrWhiteSpace(this.sbSearchAppointment.Text))
                {
                    this.sbSearchAppointment.Text = "";
                }
                if (!string.IsNullOrWhiteSpace(this.sbSearchAppointmentNoDate.Text))
                {
                    this.sbSearchAppointmentNoDate.Text = "";
                }
            }
            catch (Exception ex)
            {
                await ws.SendDataToManager(dtou.User, dtou.Password, ETypeMessageManager.Error, "Ha ocurrido el siguiente error al abrir los partes sin citar: " + ex.Message);
                await DisplayAlert("Mensaje de error", "Ha ocurrido el siguiente error al abrir los partes sin citar: " + ex.Message, "Cerrar");
            }
        }
        async private void CpAppointments_Appearing(object sender, EventArgs e)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(this.sbSearchAppointmentNoDate.Text))
                {
                    this.sbSearchAppointmentNoDate.Text = "";
                }
                if (!string.IsNullOrWhiteSpace(this.sbSearchAppointment.Text))
                {
                    this.sbSearchAppointment.Text = "";
                }
            }
            catch (Exception ex)
            {
                await ws.SendDataToManager(dtou.User, dtou.Password, ETypeMessageManager.Error, "Ha ocurrido el siguiente error: " + ex.Message);
                await DisplayAlert("Mensaje de error", "Ha ocurrido el siguiente error: " + ex.Message, "Cerrar");
            }
            finally
            {
                // Re-enables the agreed list whenever its tab appears, even if clearing the search
                // bars failed.
                this.lstAppointments.IsEnabled = true;
            }
        }
    }
}
