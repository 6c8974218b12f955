/*
 * Drives a tabbed dashboard of the user's pending work orders. One tab filters orders by a date
 * window, one caps them by count, and a map tab shows a single fixed pin. A picker change or
 * pull-to-refresh builds a request from the selected picker label and sends it through AppCall,
 * whose success callback stores the returned list in App.prefs. The last callback then renders
 * that cache through RefreshView or RefreshViewAppointmentNoDate, which filter it with RefreshList
 * or trim it with RefreshListNodate, bind it to the list view and rebuild the search suggestions.
 * Tapping a row stores the chosen item in App's static fields before pushing its detail page, and
 * SaveOption persists each picker choice as an index string in App.prefs.
 */
using es.talsaro.pgamobile.v2.data;
using es.talsaro.pgamobile.v2.data.request;
using es.talsaro.pgamobile.v2.data.response;
using es.talsaro.pgamobile.v2.utils;
using es.talsaro.pgamobile.v2.utils.listview;
using Plugin.DeviceInfo;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace es.talsaro.pgamobile.v2.ui
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageDashboard : TabbedPage, IDisposable
    {

        /// <summary>
        /// Spanish labels for the four date windows, in the same order as the translation keys the
        /// dated picker is filled with: today, next 7 days, next 30 days, all.
        /// </summary>
        string[] items = new string[] { "Partes para hoy", "Partes de los próximos 7 días", "Partes de los próximos 30 días", "Mostrar todos los partes" };
        /// <summary>
        /// Spanish labels for the three count options of the undated list.
        /// </summary>
        string[] itemsNoDate = new string[] { "Próximos 5", "Próximos 10", "Próximos 20" };

        /// <summary>
        /// Used both for the office pin and as the map's initial centre; each float is widened to
        /// double when a Position is built.
        /// </summary>
        float LATITUDE = 41.894446f;
        float LONGITUDE = 2.822178f;

        /// <summary>
        /// Search handlers whose Items hold order numbers as suggestions; they are created in the
        /// tab setup methods and refilled by SetSearchAppointment and SetSearchAppointmentNoDate
        /// after each render.
        /// </summary>
        PgaCustomSearchHandler searchHandlerAppointment;
        PgaCustomSearchHandler searchHandlerAppointmentNoDate;


        public PageDashboard()
        {
            // InitializeComponent must run first, because every named control used below, such as
            // the pickers, lists and map, is created by it.
            InitializeComponent();

            // Sets up the undated tab and the map tab and attaches their event handlers; the dated
            // tab's handlers are attached in GoToAppointmentPending.
            GoToAppointmentsNoDateFunction();

            // Preselects the second entry of the dated picker.
            pkSeePartBySelecction.SelectedIndex = 1;

            // Parent stays null until the page is placed in a container, and in that case the bar
            // colour is left unchanged.
            var navigationPage = (NavigationPage) this.Parent;
            if (navigationPage != null) navigationPage.BarBackgroundColor = Color.FromRgb(28, 85, 134);

        }

        /// <summary>
        /// Sets up the dated tab: the tab title and search placeholder, the four date-window picker
        /// entries, and handlers for picker changes, the reload button, row taps, pull-to-refresh
        /// and the finished-orders button. Every handler is added with +=, so a second call would
        /// make each event run its handler twice.
        /// </summary>
        private void GoToAppointmentPending()
        {
            cpAppointments.Title = App.translations.GetString("title_en_curso");

            var searchHandler = new PgaCustomSearchHandler();

            searchHandler.Placeholder = App.translations.GetString("hint_buscar");
            searchHandlerAppointment = searchHandler;
            // The handler field must be assigned before SetSearchAppointment, which reads it to
            // fill suggestions from whatever list is already cached.
            SetSearchAppointment();
            // The picker is cleared before adding, so it holds exactly these four entries;
            // SaveOption stores "0" to "3" in this same order.
            pkSeePartBySelecction.Items.Clear();
            pkSeePartBySelecction.Items.Add(App.translations.GetString("title_partos_today"));
            pkSeePartBySelecction.Items.Add(App.translations.GetString("title_partos_7"));
            pkSeePartBySelecction.Items.Add(App.translations.GetString("title_partos_30"));
            pkSeePartBySelecction.Items.Add(App.translations.GetString("title_mostrar_all"));
            pkSeePartBySelecction.SelectedIndexChanged += cbMethodAppointments_SelectedIndexChanged;
            btRefreshAppointments.Text = App.translations.GetString("title_recargar_partes");
            // The button reload sets App.isAppointmentsDueTo to false, and the pull-to-refresh
            // handler on the list sets it to true.
            btRefreshAppointments.Clicked += LoadAppointmentsButton;

            lstAppointments.ItemSelected += GoToAppointmentDetail;
            lstAppointments.Refreshing += LoadAppointmentsRefresh;
            

            btGoAppointmentsFinish.Text = App.translations.GetString("title_appointment_finish");
            btGoAppointmentsFinish.Clicked += GoToAppointmentsTerminate;

        }

        /// <summary>
        /// Sets up the undated tab in the same way as the dated one, then the location tab: a
        /// street map with zoom enabled, no user location, one pin at the fixed coordinates and an
        /// initial view 100 km around it.
        /// </summary>
        private void GoToAppointmentsNoDateFunction()
        {
            cpAppointmentsNoDate.Title = App.translations.GetString("title_sin_fecha");

            var searchHandler = new PgaCustomSearchHandler();

            searchHandler.Placeholder = App.translations.GetString("hint_buscar");
            searchHandlerAppointmentNoDate = searchHandler;
            SetSearchAppointmentNoDate();
            
            // The three count labels are matched by text in LoadAppointmentsFromServiceNoDate,
            // RefreshViewAppointmentNoDate and SaveOption, so a new entry needs a branch in each
            // of them.
            pkSeePartBySelecctionNoDate.Items.Clear();
            pkSeePartBySelecctionNoDate.Items.Add(App.translations.GetString("title_partos_mostrar_6"));
            pkSeePartBySelecctionNoDate.Items.Add(App.translations.GetString("title_partos_mostrar_12"));
            pkSeePartBySelecctionNoDate.Items.Add(App.translations.GetString("title_partos_mostrar_22"));
            pkSeePartBySelecctionNoDate.SelectedIndexChanged += cbMethodAppointmentsNoDate_SelectedIndexChanged;
            btRefreshAppointmentsNoDate.Text = App.translations.GetString("title_recargar_partes");
            btRefreshAppointmentsNoDate.Clicked += LoadAppointmentsNoDateButton;

            lstAppointmentsNoDate.ItemSelected += GoToAppointmentDetailNoDate;
            lstAppointmentsNoDate.Refreshing += LoadAppointmentsNoDateRefresh;

            cpLocation.Title = App.translations.GetString("title_localizacion");

            mapLocations.IsShowingUser = false;

            // The only pin on the map, placed at the same fixed coordinates that centre the
            // initial view.
            Pin pinOffice = new Pin();
            pinOffice.Position = new Position(LATITUDE, LONGITUDE);
            pinOffice.Label = "Office";
            pinOffice.Address = "Lleida";

            mapLocations.Pins.Add(pinOffice);

            mapLocations.VerticalOptions = LayoutOptions.FillAndExpand;
            mapLocations.HorizontalOptions = LayoutOptions.FillAndExpand;
            mapLocations.HasZoomEnabled = true;
            mapLocations.MapType = MapType.Street;

            var mPosition = new Position(LATITUDE, LONGITUDE);

            // A 100 km radius around the pin sets the starting zoom; the user can still zoom
            // because HasZoomEnabled is true.
            mapLocations.MoveToRegion(MapSpan.FromCenterAndRadius(mPosition, Distance.FromKilometers(100)));

        }

        /// <summary>
        /// Switches to the dated tab and starts its refresh; BeginRefresh raises the list's
        /// Refreshing event, which runs LoadAppointmentsRefresh and so a full reload.
        /// </summary>
        private void GoToLogin()
        {
            this.CurrentPage = cpAppointments;
            lstAppointments.BeginRefresh();
        }

        private void GoToAppointmentDetail(object sender, EventArgs e)
        {
            // If the selection is cleared, ItemSelected fires with null and nothing is opened.
            AppointmentPendingDO appointmentPendingDO = (AppointmentPendingDO) lstAppointments.SelectedItem;
            if (appointmentPendingDO == null) return;
            // Both static fields are set before the push, so they already hold this row when the
            // new page is constructed.
            App.currentIdAppoiment = appointmentPendingDO.orderNumber;
            App.currentAppointment = appointmentPendingDO;
            Navigation.PushAsync(new PageAppointmentDetail());
        }

        /// <summary>
        /// Works like GoToAppointmentDetail for the undated list, except that the current id comes
        /// from idOrder rather than orderNumber and the item goes into
        /// App.currentAppointmentNoDate.
        /// </summary>
        private void GoToAppointmentDetailNoDate(object sender, EventArgs e)
        {
            AppointmentPendingNoDateDO AppointmentPendingDO = (AppointmentPendingNoDateDO) lstAppointmentsNoDate.SelectedItem;
            if (AppointmentPendingDO == null) return;
            App.currentIdAppoiment = AppointmentPendingDO.idOrder;
            App.currentAppointmentNoDate = AppointmentPendingDO;
            Navigation.PushAsync(new PageAppointmentDetailNoDate());
        }

        /// <summary>
        /// Rebuilds the undated search suggestions from the cached undated list. They are filled
        /// only once SaveOption has stored showAppointmentsNoDate and the cache is non-empty;
        /// otherwise Items stays cleared. Any exception, including one from a null handler field,
        /// is logged and not rethrown.
        /// </summary>
        private void SetSearchAppointmentNoDate()
        {
            try
            {
                PgaCustomSearchHandler searchHandler = searchHandlerAppointmentNoDate;
                searchHandler.Items.Clear();
                if (App.prefs.showAppointmentsNoDate != null && !App.prefs.showAppointmentsNoDate.Equals(""))
                {
                    List<AppointmentPendingNoDateDO> appointments = (List<AppointmentPendingNoDateDO>)App.prefs.appointmentsNoDateList;
                    if (appointments != null && appointments.Count > 0)
                    {
                        // RefreshListNodate(45) copies up to the first 46 entries, so with 30
                        // cached orders all 30 become suggestions.
                        appointments = RefreshListNodate(45);
                        foreach (AppointmentPendingNoDateDO appointmentPendingDO in appointments)
                        {
                            searchHandler.Items.Add(appointmentPendingDO.orderNumber);
                        }
                    }
                }
                searchHandlerAppointmentNoDate = searchHandler;
            } catch (Exception e)
            {
                App.LogError("SetSearchAppointmentNoDate", e);
            }
        }

        /// <summary>
        /// Rebuilds the dated suggestions with the same guards as SetSearchAppointmentNoDate, this
        /// time on showAppointments and the cached dated list.
        /// </summary>
        private void SetSearchAppointment()
        {
            try
            {
                PgaCustomSearchHandler searchHandler = searchHandlerAppointment;
                searchHandler.Items.Clear();
                if (App.prefs.showAppointments != null && !App.prefs.showAppointments.Equals(""))
                {
                    List<AppointmentPendingDO> appointments = (List<AppointmentPendingDO>)App.prefs.appointmentsList;
                    if (appointments != null && appointments.Count > 0)
                    {
                        // 45 is none of 0, 7, 30 or 365, so RefreshList applies its 30-day test:
                        // only orders dated after today and before the day 30 days ahead become
                        // suggestions, and today's orders are left out.
                        appointments = RefreshList(45);
                        foreach (AppointmentPendingDO appointmentPendingDO in appointments)
                        {
                            searchHandler.Items.Add(appointmentPendingDO.orderNumber);
                        }
                    }
                }
                searchHandlerAppointment = searchHandler;
            } catch (Exception e)
            {
                App.LogError("SetSearchAppointment", e);
            }
        }

        /// <summary>
        /// The spinner is shown before the request and hidden again by RefreshView,
        /// DisplayMessageAppointments or the exception handler in LoadAppointmentsFromService.
        /// </summary>
        void LoadAppointments()
        {
            aiProgressUWP.IsVisible = true;
            aiProgressUWP.IsRunning = true;

            LoadAppointmentsFromService();
        }

        /// <summary>
        /// Unlike LoadAppointments, this does not make aiProgressNoDateUWP visible; the later code
        /// only hides it.
        /// </summary>
        void LoadAppointmentsNoDate()
        {
            LoadAppointmentsFromServiceNoDate();
        }

        /// <summary>
        /// Every branch, the fallback included, calls LoadAppointments, so the selected label
        /// matters only later, when LoadAppointmentsFromService and RefreshView read the picker
        /// again. SelectedItem must not be null here, because Equals is called on it.
        /// </summary>
        private void OnUpdate()
        {
            if (pkSeePartBySelecction.SelectedItem.Equals(App.translations.GetString("title_partos_today")))
                LoadAppointments();
            else if (pkSeePartBySelecction.SelectedItem.Equals(App.translations.GetString("title_partos_7")))
                LoadAppointments();
            else if (pkSeePartBySelecction.SelectedItem.Equals(App.translations.GetString("title_partos_30")))
                LoadAppointments();
            else if (pkSeePartBySelecction.SelectedItem.Equals(App.translations.GetString("title_mostrar_all")))
                LoadAppointments();
            else
                LoadAppointments();
        }

        /// <summary>
        /// The button and the pull-to-refresh paths differ only in the App.isAppointmentsDueTo
        /// value they set before reloading: false for the button and true for a refresh.
        /// </summary>
        void LoadAppointmentsButton(object sender, EventArgs e)
        {
            App.isAppointmentsDueTo = false;
            OnUpdate();
        }

        void LoadAppointmentsRefresh(object sender, EventArgs e)
        {
            App.isAppointmentsDueTo = true;
            OnUpdate();
        }

        /// <summary>
        /// The same false/true pairing is applied to the undated list's button and pull-to-refresh.
        /// </summary>
        void LoadAppointmentsNoDateButton(object sender, EventArgs e)
        {
            App.isAppointmentsDueTo = false;
            LoadAppointmentsNoDate();
        }

        void LoadAppointmentsNoDateRefresh(object sender, EventArgs e)
        {
            App.isAppointmentsDueTo = true;
            LoadAppointmentsNoDate();
        }

        /// <summary>
        /// Hides the list until the reload renders it again. BeginRefresh raises Refreshing, so the
        /// new window is fetched through LoadAppointmentsRefresh, and SaveOption then persists the
        /// choice.
        /// </summary>
        void cbMethodAppointments_SelectedIndexChanged(object sender, EventArgs e)
        {
            lstAppointments.IsVisible = false;
            lstAppointments.BeginRefresh();
            SaveOption("appointments");
            LoadReminders();
        }

        /// <summary>
        /// Does the same for the undated list, without the reminders step.
        /// </summary>
        void cbMethodAppointmentsNoDate_SelectedIndexChanged(object sender, EventArgs e)
        {
            lstAppointmentsNoDate.IsVisible = false;
            lstAppointmentsNoDate.BeginRefresh();
            SaveOption("appointmentsNodate");
        }

        /// <summary>
        /// Fetches the dated pending orders for the current user. The picker label sets the
        /// request's days: today 0, 7 days 7, 30 days 30, all 365, anything else 0. A null
        /// App.prefs.userDO or picker selection throws here and ends in the catch, which logs the
        /// error, shows a toast with the message and hides the spinner.
        /// </summary>
        void LoadAppointmentsFromService()
        {
            // IsBusy is cleared by the last callback, by the request-error callback or by the
            // catch block.
            this.IsBusy = true;

            try
            {
                RequestAppointmentsPending requestAppointmentsPending = new RequestAppointmentsPending();
                requestAppointmentsPending.idUser = App.prefs.userDO.idUser;
                requestAppointmentsPending.language = App.translations.GetLanguageSelected();

                if (pkSeePartBySelecction.SelectedItem.Equals(App.translations.GetString("title_partos_today")))
                    requestAppointmentsPending.days = 0;
                else if (pkSeePartBySelecction.SelectedItem.Equals(App.translations.GetString("title_partos_7")))
                    requestAppointmentsPending.days = 7;
                else if (pkSeePartBySelecction.SelectedItem.Equals(App.translations.GetString("title_partos_30")))
                    requestAppointmentsPending.days = 30;
                else if (pkSeePartBySelecction.SelectedItem.Equals(App.translations.GetString("title_mostrar_all")))
                    requestAppointmentsPending.days = 365;
                else
                    requestAppointmentsPending.days = 0;


                // After the key come the web call and four callbacks: the first stores the
                // received list in App.prefs, the next two clear the cache and show msg_failed or
                // msg_error_request, and the last clears IsBusy and renders if a list is cached.
                AppCall<AppointmentsPendingPage>.Service(this, "GET_APPOINTMENTS_PENDING",

                    ws => ws.SetAppointmentPendingAsync(requestAppointmentsPending),

                    (appointmentsPendingPage) =>
                    {
                        // The cache written here is what RefreshView, RefreshList and
                        // SetSearchAppointment read afterwards.
                        App.prefs.appointmentsList = appointmentsPendingPage.appointments;
                    },

                    () =>
                    {
                        App.prefs.appointmentsList = null;
                        DisplayMessageAppointments(GetResourceString("msg_failed"));
                    },

                    () =>
                    {
                        App.prefs.appointmentsList = null;
                        this.IsBusy = false;
                        DisplayMessageAppointments(GetResourceString("msg_error_request"));
                    },

                    () =>
                    {
                        this.IsBusy = false;
                        // A null cache leads to the msg_error_repeat toast instead of a render.
                        // This happens when the response had no list or when an earlier callback
                        // cleared the cache.
                        if (App.prefs.appointmentsList != null)
                        {
                            RefreshView();
                        } else
                        {
                            DisplayMessageAppointments(GetResourceString("msg_error_repeat"));
                        }
                    }
                );
            }
            catch (Exception ex)
            {
                this.IsBusy = false;
                App.LogError("LoadAppointmentsFromService", ex);
                DisplayMessageAppointments(App.translations.GetString("msg_error_repeat") + "\n" + ex.Message);
                aiProgressUWP.IsVisible = false;
                aiProgressUWP.IsRunning = false;
            }
            finally
            {
                // finally runs whether the setup succeeded or threw, so this path ends the
                // pull-to-refresh indicator either way.
                lstAppointments.EndRefresh();
            }
        }

        /// <summary>
        /// Fetches the undated orders. A null selection or the first label asks for 6, the other
        /// labels for 12 and 22, and an unmatched label leaves number at the value the request
        /// object was created with. It uses the same service key as the dated fetch.
        /// </summary>
        void LoadAppointmentsFromServiceNoDate()
        {
            this.IsBusy = true;

            try
            {
                RequestAppointmentsNoDate requestAppointments = new RequestAppointmentsNoDate();
                requestAppointments.idUser = App.prefs.userDO.idUser;
                requestAppointments.language = App.translations.GetLanguageSelected();

                if (pkSeePartBySelecctionNoDate.SelectedItem == null || pkSeePartBySelecctionNoDate.SelectedItem.Equals(App.translations.GetString("title_partos_mostrar_6")))
                    requestAppointments.number = 6;
                else if (pkSeePartBySelecctionNoDate.SelectedItem.Equals(App.translations.GetString("title_partos_mostrar_12")))
                    requestAppointments.number = 12;
                else if (pkSeePartBySelecctionNoDate.SelectedItem.Equals(App.translations.GetString("title_partos_mostrar_22")))
                    requestAppointments.number = 22;

                AppCall<AppointmentsNoDatePage>.Service(this, "GET_APPOINTMENTS_PENDING",

                    ws => ws.GetAppointmentsNoDateAsync(requestAppointments),

                    (AppointmentsNoDatePage) =>
                    {
                        // The cached undated list is read later by RefreshViewAppointmentNoDate,
                        // RefreshListNodate and SetSearchAppointmentNoDate.
                        App.prefs.appointmentsNoDateList = AppointmentsNoDatePage.appointments;
                    },

                    () =>
                    {
                        App.prefs.appointmentsNoDateList = null;
                        DisplayMessageAppointmentsNoDate(GetResourceString("msg_failed"));
                    },

                    () =>
                    {
                        App.prefs.appointmentsNoDateList = null;
                        this.IsBusy = false;
                        DisplayMessageAppointmentsNoDate(GetResourceString("msg_error_request"));
                    },

                    () =>
                    {
                        this.IsBusy = false;
                        if (App.prefs.appointmentsNoDateList != null)
                        {
                            // RefreshViewAppointmentNoDate already hides the spinner on its
                            // non-empty path; these lines hide it on every path that reaches a
                            // cached list.
                            RefreshViewAppointmentNoDate();
                            aiProgressNoDateUWP.IsVisible = false;
                            aiProgressNoDateUWP.IsRunning = false;
                        } else
                        {
                            DisplayMessageAppointmentsNoDate(GetResourceString("msg_error_repeat"));
                        }
                    }
                );
            }
            catch (Exception ex)
            {
                this.IsBusy = false;
                App.LogError("LoadAppointmentsFromServiceNoDate", ex);
                DisplayMessageAppointmentsNoDate(App.translations.GetString("msg_error_repeat") + "\n" + ex.Message);
                aiProgressNoDateUWP.IsVisible = false;
                aiProgressNoDateUWP.IsRunning = false;
            }
            finally
            {
                lstAppointmentsNoDate.EndRefresh();
            }
        }

        /// <summary>
        /// Shared path for empty results and errors: the list is unbound and hidden, the spinner
        /// stops, and the message appears as a toast through the IToast implementation registered
        /// with DependencyService.
        /// </summary>
        void DisplayMessageAppointments(string message)
        {
            lstAppointments.ItemsSource = null;
            lstAppointments.IsVisible = false;
            aiProgressUWP.IsVisible = false;
            aiProgressUWP.IsRunning = false;

            DependencyService.Get<IToast>().Create(message);
        }

        void DisplayMessageAppointmentsNoDate(string message)
        {
            lstAppointmentsNoDate.ItemsSource = null;
            lstAppointmentsNoDate.IsVisible = false;
            aiProgressNoDateUWP.IsVisible = false;
            aiProgressNoDateUWP.IsRunning = false;

            DependencyService.Get<IToast>().Create(message);
        }

        /// <summary>
        /// Binds the cached dated list to the view using the picker's window: today passes 0, 7
        /// days 7, 30 days 30, all 365 and any other label 0 to RefreshList. The empty check covers
        /// the full cache, not the filtered result. Example: with three cached orders all dated
        /// tomorrow and today selected, RefreshList(0) returns none, and an empty list is shown
        /// without the msg_empty_list toast.
        /// </summary>
        void RefreshView()
        {
            if (pkSeePartBySelecction.SelectedItem.Equals(App.translations.GetString("title_partos_today"))) {

                List<AppointmentPendingDO> appointments = (List<AppointmentPendingDO>) App.prefs.appointmentsList;

                if (appointments != null && appointments.Count > 0)
                {
                    appointments = RefreshList(0);

                    CollectionListItems dataOrders = new CollectionListItems(appointments);
                    // CollectionListItems wraps the filtered orders for binding, and EndRefresh
                    // stops the pull-to-refresh indicator once they are shown.
                    lstAppointments.ItemsSource = dataOrders;
                    lstAppointments.IsVisible = true;
                    lstAppointments.EndRefresh();

                    aiProgressUWP.IsVisible = false;
                    aiProgressUWP.IsRunning = false;
                } else
                {
                    DisplayMessageAppointments(App.translations.GetString("msg_empty_list"));
                }

            } else if (pkSeePartBySelecction.SelectedItem.Equals(App.translations.GetString("title_partos_7"))) {

                List<AppointmentPendingDO> appointments = (List<AppointmentPendingDO>)App.prefs.appointmentsList;

                if (appointments != null && appointments.Count > 0)
                {
                    appointments = RefreshList(7);

                    CollectionListItems dataOrders = new CollectionListItems(appointments);
                    lstAppointments.ItemsSource = dataOrders;
                    lstAppointments.IsVisible = true;
                    lstAppointments.EndRefresh();

                    aiProgressUWP.IsVisible = false;
                    aiProgressUWP.IsRunning = false;
                } else
                {
                    DisplayMessageAppointments(App.translations.GetString("msg_empty_list"));
                }

            } else if (pkSeePartBySelecction.SelectedItem.Equals(App.translations.GetString("title_partos_30"))) {

                List<AppointmentPendingDO> appointments = (List<AppointmentPendingDO>)App.prefs.appointmentsList;

                if (appointments != null && appointments.Count > 0)
                {
                    appointments = RefreshList(30);

                    CollectionListItems dataOrders = new CollectionListItems(appointments);
                    lstAppointments.ItemsSource = dataOrders;
                    lstAppointments.IsVisible = true;
                    lstAppointments.EndRefresh();

                    aiProgressUWP.IsVisible = false;
                    aiProgressUWP.IsRunning = false;
                } else
                {
                    DisplayMessageAppointments(App.translations.GetString("msg_empty_list"));
                }

            } else if (pkSeePartBySelecction.SelectedItem.Equals(App.translations.GetString("title_mostrar_all"))) {

                List<AppointmentPendingDO> appointments = (List<AppointmentPendingDO>)App.prefs.appointmentsList;

                if (appointments != null && appointments.Count > 0)
                {
                    appointments = RefreshList(365);

                    CollectionListItems dataOrders = new CollectionListItems(appointments);
                    lstAppointments.ItemsSource = dataOrders;
                    lstAppointments.IsVisible = true;
                    lstAppointments.EndRefresh();

                    aiProgressUWP.IsVisible = false;
                    aiProgressUWP.IsRunning = false;
                } else
                {
                    DisplayMessageAppointments(App.translations.GetString("msg_empty_list"));
                }

            } else
            {
                List<AppointmentPendingDO> appointments = (List<AppointmentPendingDO>)App.prefs.appointmentsList;

                if (appointments != null && appointments.Count > 0)
                {
                    appointments = RefreshList(0);

                    CollectionListItems dataOrders = new CollectionListItems(appointments);
                    lstAppointments.ItemsSource = dataOrders;
                    lstAppointments.IsVisible = true;
                    lstAppointments.EndRefresh();

                    aiProgressUWP.IsVisible = false;
                    aiProgressUWP.IsRunning = false;
                } else
                {
                    DisplayMessageAppointments(App.translations.GetString("msg_empty_list"));
                }

            }
            // Runs after every branch, the empty-message ones included, so the suggestions are
            // always rebuilt from the same cache.
            SetSearchAppointment();
        }

        /// <summary>
        /// Renders the undated cache by count. A null selection or the 6 label passes 5, the 12
        /// label 10, the 22 label 20 and any other label 5 to RefreshListNodate, which returns
        /// max+1 entries, so 6, 11 and 21 rows. Exceptions are logged and shown as the empty-list
        /// toast.
        /// </summary>
        void RefreshViewAppointmentNoDate()
        {

            try { 
                if (pkSeePartBySelecctionNoDate.SelectedItem == null || pkSeePartBySelecctionNoDate.SelectedItem.Equals(App.translations.GetString("title_partos_mostrar_6")))
                {

                    List<AppointmentPendingNoDateDO> appointments = (List<AppointmentPendingNoDateDO>)App.prefs.appointmentsNoDateList;

                    if (appointments != null && appointments.Count > 0)
                    {
                        // With 8 cached orders this binds entries 0 to 5, six rows in all.
                        appointments = RefreshListNodate(5);

                        CollectionListItemsNoDate dataOrders = new CollectionListItemsNoDate(appointments);
                        lstAppointmentsNoDate.ItemsSource = dataOrders;
                        lstAppointmentsNoDate.IsVisible = true;
                        lstAppointmentsNoDate.EndRefresh();

                        aiProgressNoDateUWP.IsVisible = false;
                        aiProgressNoDateUWP.IsRunning = false;
                    }
                    else
                    {
                        DisplayMessageAppointmentsNoDate(App.translations.GetString("msg_empty_list"));
                    }

                }
                else if (pkSeePartBySelecctionNoDate.SelectedItem.Equals(App.translations.GetString("title_partos_mostrar_12")))
                {

                    List<AppointmentPendingNoDateDO> appointments = (List<AppointmentPendingNoDateDO>)App.prefs.appointmentsNoDateList;

                    if (appointments != null && appointments.Count > 0)
                    {
                        appointments = RefreshListNodate(10);

                        CollectionListItemsNoDate dataOrders = new CollectionListItemsNoDate(appointments);
                        lstAppointmentsNoDate.ItemsSource = dataOrders;
                        lstAppointmentsNoDate.IsVisible = true;
                        lstAppointmentsNoDate.EndRefresh();

                        aiProgressNoDateUWP.IsVisible = false;
                        aiProgressNoDateUWP.IsRunning = false;
                    }
                    else
                    {
                        DisplayMessageAppointmentsNoDate(App.translations.GetString("msg_empty_list"));
                    }

                }
                else if (pkSeePartBySelecctionNoDate.SelectedItem.Equals(App.translations.GetString("title_partos_mostrar_22")))
                {

                    List<AppointmentPendingNoDateDO> appointments = (List<AppointmentPendingNoDateDO>)App.prefs.appointmentsNoDateList;

                    if (appointments != null && appointments.Count > 0)
                    {
                        appointments = RefreshListNodate(20);

                        CollectionListItemsNoDate dataOrders = new CollectionListItemsNoDate(appointments);
                        lstAppointmentsNoDate.ItemsSource = dataOrders;
                        lstAppointmentsNoDate.IsVisible = true;
                        lstAppointmentsNoDate.EndRefresh();

                        aiProgressNoDateUWP.IsVisible = false;
                        aiProgressNoDateUWP.IsRunning = false;
                    }
                    else
                    {
                        DisplayMessageAppointmentsNoDate(App.translations.GetString("msg_empty_list"));
                    }

                }
                else
                {
                    List<AppointmentPendingNoDateDO> appointments = (List<AppointmentPendingNoDateDO>)App.prefs.appointmentsNoDateList;

                    if (appointments != null && appointments.Count > 0)
                    {
                        appointments = RefreshListNodate(5);

                        CollectionListItemsNoDate dataOrders = new CollectionListItemsNoDate(appointments);
                        lstAppointmentsNoDate.ItemsSource = dataOrders;
                        lstAppointmentsNoDate.IsVisible = true;
                        lstAppointmentsNoDate.EndRefresh();

                        aiProgressNoDateUWP.IsVisible = false;
                        aiProgressNoDateUWP.IsRunning = false;
                    }
                    else
                    {
                        DisplayMessageAppointmentsNoDate(App.translations.GetString("msg_empty_list"));
                    }

                }

                // Suggestions are rebuilt only when no exception was thrown above.
                SetSearchAppointmentNoDate();
            } catch (Exception e)
            {
                App.LogError("RefreshViewAppointmentNoDate", e);
                DisplayMessageAppointmentsNoDate(App.translations.GetString("msg_empty_list"));
            }
        }

        /// <summary>
        /// Filters the cached dated list into one window and sorts it by orderNumber. The cache
        /// must not be null, because the loops do not check it; both callers verify this first. In
        /// every window an item is skipped when dateOrder is null or when dateOrder or bestHour
        /// fails DateTime.TryParse, even in windows whose test never reads bestHour.
        /// </summary>
        List<AppointmentPendingDO> RefreshList(int days)
        {
            List<AppointmentPendingDO> appointments = new List<AppointmentPendingDO>();

            List<AppointmentPendingDO> appointmentList = (List<AppointmentPendingDO>)App.prefs.appointmentsList;

            // now is captured once so that every comparison in a call uses the same instant; date7
            // and date30 are the window ends passed to isData7 and isData30.
            DateTime now = DateTime.Now;
            DateTime date7 = DateTime.Now.AddDays(7);
            DateTime date30 = DateTime.Now.AddDays(30);

            bool today;
            bool within7;
            bool within30;

            if (days == 0)
            {
                foreach (AppointmentPendingDO item in appointmentList)
                {
                    if (item.dateOrder == null)
                        continue;

                    DateTime parsedDate3;
                    DateTime parsedDate4;
                    // Keeps items dated today whose bestHour is still later than now. A time-only
                    // bestHour such as "11:00" parses onto the current date, so at 10:00 it is
                    // kept and "09:30" is dropped.
                    if (DateTime.TryParse(item.dateOrder, out parsedDate3) && DateTime.TryParse(item.bestHour, out parsedDate4))
                    {
                        today = isToday(now, parsedDate3);
                        if (today && parsedDate4 > now)
                            appointments.Add(item);
                    }
                }
            }
            else if (days == 7)
            {
                // Keeps dates strictly after today and strictly before the day 7 days ahead: on
                // the 10th this keeps days 11 to 16 and drops the 10th and the 17th.
                foreach (AppointmentPendingDO item in appointmentList)
                {
                    if (item.dateOrder == null)
                        continue;

                    DateTime parsedDate5;
                    DateTime parsedDate6;
                    if (DateTime.TryParse(item.dateOrder, out parsedDate5) && DateTime.TryParse(item.bestHour, out parsedDate6))
                    {
                        within7 = isData7(date7, now, parsedDate5);
                        if (within7)
                            appointments.Add(item);
                    }

                }
            }
            else if (days == 30)
            {

                // On 10 January the end is 9 February, so orders dated 11 January to 8 February
                // are kept.
                foreach (AppointmentPendingDO item in appointmentList)
                {
                    if (item.dateOrder == null)
                        continue;

                    DateTime parsedDate7;
                    DateTime parsedDate8;
                    if (DateTime.TryParse(item.dateOrder, out parsedDate7) && DateTime.TryParse(item.bestHour, out parsedDate8))
                    {
                        within30 = isData30(date30, now, parsedDate7);
                        if (within30)
                            appointments.Add(item);
                    }

                }
            }
            else
            {
                // 365 keeps every item whose two strings parse, with no date test. Any other
                // value, such as the 45 used for suggestions, falls back to the 30-day test.
                foreach (AppointmentPendingDO item in appointmentList)
                {
                    if (item.dateOrder == null)
                        continue;

                    DateTime parsedDate9;
                    DateTime parsedDate10;
                    if (DateTime.TryParse(item.dateOrder, out parsedDate9) && DateTime.TryParse(item.bestHour, out parsedDate10))
                    {
                        within30 = days == 365 || isData30(date30, now, parsedDate9);
                        if (within30)
                            appointments.Add(item);
                    }
                }
            }

            // Sorting uses the default comparer of orderNumber's type, and LINQ OrderBy keeps
            // equal keys in their cached order.
            appointments = appointments.OrderBy(t => t.orderNumber).ToList();

            return appointments;
        }

        /// <summary>
        /// Returns true when both arguments fall on the same calendar day. The times given to
        /// dtStart and dtEnd are dropped by .Date, so only year, month and day decide.
        /// </summary>
        private bool isToday(DateTime start, DateTime end)
        {
            try
            {
                DateTime dtStart = new DateTime(start.Year, start.Month, start.Day, 0, 0, 0);
                DateTime dtEnd = new DateTime(end.Year, end.Month, end.Day, 23, 59, 59);

                return dtStart.Date == dtEnd.Date;
            }

            catch (Exception ex)
            {
                App.LogError("isToday", ex);
            }

            return false;
        }

        /// <summary>
        /// Returns true when date's day falls strictly after now's day and strictly before end's
        /// day. Times of day play no part, because only .Date is compared.
        /// </summary>
        private bool isData7(DateTime end, DateTime now, DateTime date)
        {
            try
            {
                DateTime dtStart = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);
                DateTime dtEnd = new DateTime(end.Year, end.Month, end.Day, 23, 59, 59);

                return now.Date < date.Date && date.Date < end.Date;
            }

            catch (Exception ex)
            {
                App.LogError("isData7", ex);
            }

            return false;
        }

        /// <summary>
        /// Applies the same day-level test as isData7; the window width comes only from the end
        /// argument, which RefreshList passes as date30.
        /// </summary>
        private bool isData30(DateTime end, DateTime now, DateTime date)
        {
            try
            {
                DateTime dtStart = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);
                DateTime dtEnd = new DateTime(end.Year, end.Month, end.Day, 23, 59, 59);

                return now.Date < date.Date && date.Date < end.Date;
            }

            catch (Exception ex)
            {
                App.LogError("isData30", ex);
            }

            return false;
        }

        /// <summary>
        /// Saves the current picker choice as an index string. "appointments" writes "0" to "3" to
        /// showAppointments, and any other type writes "0" to "2" to showAppointmentsNoDate, with
        /// "0" for unmatched labels. Once these values are non-empty, the SetSearch methods fill
        /// their suggestions. SelectedItem must not be null, because Equals is called on it.
        /// </summary>
        private void SaveOption(string type)
        {
            if (type.Equals("appointments"))
            {
                if (pkSeePartBySelecction.SelectedItem.Equals(App.translations.GetString("title_partos_today")))
                    App.prefs.showAppointments = "0";
                else if (pkSeePartBySelecction.SelectedItem.Equals(App.translations.GetString("title_partos_7")))
                    App.prefs.showAppointments = "1";
                else if (pkSeePartBySelecction.SelectedItem.Equals(App.translations.GetString("title_partos_30")))
                    App.prefs.showAppointments = "2";
                else if (pkSeePartBySelecction.SelectedItem.Equals(App.translations.GetString("title_mostrar_all")))
                    App.prefs.showAppointments = "3";
                else
                    App.prefs.showAppointments = "0";
            } else
            {
                if (pkSeePartBySelecctionNoDate.SelectedItem.Equals(App.translations.GetString("title_partos_mostrar_6")))
                    App.prefs.showAppointmentsNoDate = "0";
                else if (pkSeePartBySelecctionNoDate.SelectedItem.Equals(App.translations.GetString("title_partos_mostrar_12")))
                    App.prefs.showAppointmentsNoDate = "1";
                else if (pkSeePartBySelecctionNoDate.SelectedItem.Equals(App.translations.GetString("title_partos_mostrar_22")))
                    App.prefs.showAppointmentsNoDate = "2";
                else
                    App.prefs.showAppointmentsNoDate = "0";
            }
        }

        /// <summary>
        /// Returns the first max+1 entries of the cached undated list in cached order, because i
        /// runs from 0 through max inclusive. With max 5 and 3 cached it stops after index 2 and
        /// returns all 3; a null cache gives an empty list.
        /// </summary>
        List<AppointmentPendingNoDateDO> RefreshListNodate(int max)
        {
            List<AppointmentPendingNoDateDO> appointments = new List<AppointmentPendingNoDateDO>();

            List<AppointmentPendingNoDateDO> appointmentList = (List<AppointmentPendingNoDateDO>)App.prefs.appointmentsNoDateList;

            if (appointmentList != null)
            {
                for (int i = 0; i <= max; i++)
                {
                    // Leaving the loop once i reaches Count keeps the index inside the list when
                    // fewer than max+1 orders are cached.
                    if (appointmentList.Count > i)
                    {
                        appointments.Add(appointmentList[i]);
                    } else
                        break;
                }
            }

            return appointments;
        }

        /// <summary>
        /// Clicked handler for btGoAppointmentsFinish, attached in GoToAppointmentPending; it
        /// pushes the finished-orders page onto the navigation stack.
        /// </summary>
        public void GoToAppointmentsTerminate(object sender, EventArgs e)
        {
            Navigation.PushAsync(new PageAppointmentsTerminate());
        }

    }
}
