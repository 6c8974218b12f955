/*
 * Drives a tabbed dashboard that loads the operator's appointments, both dated and undated. It
 * shows them in two filterable lists and as pins on a map, and opens the detail, creation,
 * settings, about and issues pages. The constructor reads the user, builds the query operator from
 * it and starts a load; OnAppearing and the refresh button start further loads, and the
 * IsLoadingAppointments flag lets only one run at a time. Each load fetches both lists off the UI
 * thread, swaps in locally stored copies whose status is 100 or more, and sorts the dated list.
 * Then, on the main thread, it rebuilds the map and both lists, which read the status filter from
 * CrossPlatform.GetLastFilterValue and narrow further by each tab's own search bar.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using es.talsaro.utils;
using System.Threading.Tasks;
using es.talsaro.pgamobile.v2.core.dao;
using es.talsaro.pgamobile.v2.core.dto;
using es.talsaro.pgamobile.v2.ui.extras;
using es.talsaro.pgamobile.v2.utils;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms.Maps;

namespace es.talsaro.pgamobile.v2.ui
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageDashboard : TabbedPage, IDisposable
    {
        /// <summary>
        /// Query parameters for the loads; InitDTO fills them from MyUser, so it must run before
        /// GetAppointments reads DocumentOperatorID.
        /// </summary>
        DTOAppointmentOperator MyAppointmentOperator;
        MasterDAO DAOAppoinment = new MasterDAO();
        /// <summary>
        /// Read once in the constructor; supplies the operator ID, form ID and position used by
        /// loads, new appointments and the issues page.
        /// </summary>
        DTOUserData MyUser;
        /// <summary>
        /// Dated appointments, null until the first load succeeds; assigned on the worker thread,
        /// then read on the main thread by the map, the list and the tap handler.
        /// </summary>
        List<DTOAppointment> MyAppointments;
        /// <summary>
        /// Undated appointments; ShowListForRedAppointments removes dated entries from this very
        /// list object.
        /// </summary>
        List<DTOAppointment> MyAppointmentsNoDate;
        /// <summary>
        /// Set and cleared on the main thread; while it is set, GetAppointments returns at once, so
        /// an extra request is dropped, not queued.
        /// </summary>
        bool IsLoadingAppointments;

        public PageDashboard()
        {
            InitializeComponent();
            SetListTemplates();
            // MyUser must be read before SetInitContent, because InitDTO copies its IDs into
            // MyAppointmentOperator and SetBehavior then starts the first load with them.
            MyUser = ApplicationSettings.GetUserConfig();
            SetInitContent();
        }

        private void GetAppointments()
        {
            if (IsLoadingAppointments)
                return;
            IsLoadingAppointments = true;
            // Hides both lists and refresh buttons and runs both spinners until the load ends.
            ChangeAppointmentScreenStatus("IsActive", true);
            // Each list gets its own DAO, and the same two instances are later handed to
            // ProcessCallProcessPendingAppointmentsAndEvidences.
            var DAOAppointment = new MasterDAO();
            var DAOAppointment1 = new MasterDAO();

            // The fetch runs on a thread-pool task so the blocking .Result reads below do not
            // freeze the UI; every control change is sent back with BeginInvokeOnMainThread.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // Both tasks are obtained before either .Result blocks, so the two fetches may
                    // overlap.
                    var task = DAOAppointment.GetListAppointments(MyAppointmentOperator.DocumentOperatorID);
                    var task1 = DAOAppointment1.GetListAppointmentsNoDate(MyAppointmentOperator.DocumentOperatorID);

                    // If the second fetch faults after this line, MyAppointments already holds the
                    // new dated list while MyAppointmentsNoDate keeps the old one.
                    MyAppointments = task.Result;
                    MyAppointmentsNoDate = task1.Result;
                    // Local copies must be merged before sorting, because MarkUnsynchronized moves
                    // every matched item to the end of its list.
                    MarkUnsynchronized();
                    SortListsByOrder();
                    // The map pins are rebuilt from the merged lists inside the main-thread block below.

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Cleared before the UI rebuild, so an exception in the rebuild cannot
                        // leave later loads blocked.
                        IsLoadingAppointments = false;
                        try
                        {
                            // The map is drawn before the lists because the list step trims dated
                            // entries out of MyAppointmentsNoDate, so the map still sees the
                            // untrimmed undated list.
                            ShowInMap();
                            ShowListForRedAppointments();
                            // Lists and buttons are made visible, then the spinners are stopped;
                            // IsActive false also sets the lists and buttons visible again.
                            ChangeAppointmentScreenStatus("IsVisible", true);
                            ChangeAppointmentScreenStatus("IsActive", false);
                            // Removes any row highlight left from an earlier tap.
                            lstAppointments.SelectedItem = null;
                            lstAppointmentsNoDate.SelectedItem = null;
                            // A "1" marks a return from the appointment detail page; it is reset
                            // to "0" before the extend-time countdown is shown, so the countdown
                            // appears once per return.
                            if (ApplicationSettings.GetFromAppointmentDetail().Equals("1"))
                            {
                                ApplicationSettings.SetFromAppointmentDetail("0");
                                int numberShow = ApplicationSettings.GetNumberShow();
                                PageStartCountDown.ShowExtendTime(numberShow);

                            }
                            // Runs once per DAO on the main thread, after the lists are on screen.
                            CrossPlatform.ProcessCallProcessPendingAppointmentsAndEvidences(DAOAppointment);
                            CrossPlatform.ProcessCallProcessPendingAppointmentsAndEvidences(DAOAppointment1);

                        }
                        catch (Exception ex)
                        {
                            // Rebuild errors are only logged; the loading flag is already cleared.
                            ApplicationSettings.LogMessage(ex.Message + ex.StackTrace);
                        }
                    });

                }
                catch (Exception ex)
                {
                    // Fetch, merge and sort errors land here, including a null
                    // DocumentIssueDateTime hit by the sort; the lists and buttons reappear
                    // without being rebuilt.
                    ApplicationSettings.LogMessage(ex.Message + ex.StackTrace);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        IsLoadingAppointments = false;
                        ChangeAppointmentScreenStatus("IsVisible", true);
                        ChangeAppointmentScreenStatus("IsActive", false);
                    });
                }

            });
        }

        /// <summary>
        /// Rebuilds all pins from copies of both lists, so filtering here never changes the fields.
        /// Only appointments with IssueLatitude above zero get a pin or can center the map.
        /// </summary>
        private void ShowInMap()
        {
            mapLocations.Pins.Clear();

            // Zero or less means no status filter; a positive value, such as 1, keeps only
            // appointments whose InternalIssueStatus equals it.
            int item = CrossPlatform.GetLastFilterValue();
            var app = new List<DTOAppointment>();
            var appWithoutDate = new List<DTOAppointment>();


            if (MyAppointments != null)
                app.AddRange(MyAppointments);

            if (MyAppointmentsNoDate != null)
                appWithoutDate.AddRange(MyAppointmentsNoDate);

            if (item > 0)
            {
                if (app != null)
                    app = app.FindAll(dto => dto.InternalIssueStatus == item);

                if (appWithoutDate != null)
                    appWithoutDate = appWithoutDate.FindAll(dto => dto.InternalIssueStatus == item);
            }

            if (app != null)
            {
                // Centering prefers the first dated appointment issued today that has a position,
                // then the first dated one with any position; the span is 0.2 degrees each way.
                DTOAppointment appLastPosition = app.Find(dto => dto.DocumentIssueDateTime != null && dto.DocumentIssueDateTime.HasValue &&
                                   dto.DocumentIssueDateTime.Value.Date == DateTime.Today && dto.IssueLatitude > 0);

                if (appLastPosition != null)
                {
                    float latitude = appLastPosition.IssueLatitude;
                    float longitude = appLastPosition.IssueLongitude;
                    MapSpan span = new MapSpan(new Position(latitude, longitude), 0.2, 0.2);
                    mapLocations.MoveToRegion(span);
                }
                else {
                    DTOAppointment appWithPosition = app.Find(dto => dto.IssueLatitude > 0);
                    if (appWithPosition != null)
                    {
                        float latitude = appWithPosition.IssueLatitude;
                        float longitude = appWithPosition.IssueLongitude;
                        MapSpan span = new MapSpan(new Position(latitude, longitude), 0.2, 0.2);
                        mapLocations.MoveToRegion(span);
                    }

                }

                foreach (DTOAppointment appointment in app)
                {
                    if (appointment.IssueLatitude > 0)
                    {
                        var position = new Position(appointment.IssueLatitude, appointment.IssueLongitude);
                        var pin = new Pin
                        {
                            Position = position,
                            Label = appointment.AddressComplete,
                            Address = appointment.DocumentIssueDateTimeShort,
                            
                        };
                        // Status 0 gives Place, 1 gives Generic, and any other value, such as 100
                        // on a merged local copy, gives SavedPin.
                        if (appointment.InternalIssueStatus == 0)
                            pin.Type = PinType.Place;
                        else if (appointment.InternalIssueStatus == 1)
                            pin.Type = PinType.Generic;
                        else
                            pin.Type = PinType.SavedPin;

                        // PinClicked shows the pin's Label (the address) and its Address (the
                        // short date) in an alert.
                        pin.Clicked += PinClicked;
                        mapLocations.Pins.Add(pin);
                    }
                }
            }

            if (appWithoutDate != null)
            {
                // Runs after the dated centering, so when any undated appointment has a position
                // the map ends up centered on it instead.
                DTOAppointment appWithPosition = appWithoutDate.Find(dto => dto.IssueLatitude > 0);
                if ( appWithPosition!=null)
                {
                    
                    float latitude = appWithPosition.IssueLatitude;
                    float longitude = appWithPosition.IssueLongitude;
                    MapSpan span = new MapSpan(new Position(latitude, longitude), 0.2, 0.2);
                    mapLocations.MoveToRegion(span);
                }

                
                foreach (DTOAppointment appointment in appWithoutDate)
                {
                    if (appointment.IssueLatitude > 0)
                    {
                        var position = new Position(appointment.IssueLatitude, appointment.IssueLongitude);
                        var pin = new Pin
                        {
                            Position = position,
                            Label = appointment.AddressComplete,
                            Address = appointment.DocumentIssueDateTimeShort,
                        };

                        if (appointment.InternalIssueStatus == 0)
                            pin.Type = PinType.Place;
                        else if (appointment.InternalIssueStatus == 1)
                            pin.Type = PinType.Generic;
                        else
                            pin.Type = PinType.SavedPin;

                        pin.Clicked += PinClicked;
                        mapLocations.Pins.Add(pin);
                    }
                }
            } 
            mapLocations.MapType = MapType.Street;
        }

        private void PinClicked(object sender, EventArgs e)
        {
            var pin = (Pin)sender;
            // The pin's Address field carries the appointment's short date, which is why it
            // follows the "Cita: " prefix.
            string msg = pin.Label + "\n" + "Cita: " + pin.Address;
            DisplayAlert("Lugar de la cita",msg,"Cerrar");
        }

        /// <summary>
        /// Sorts dated appointments ascending by DocumentIssueDateTime; for example, 10:00, 09:00,
        /// 11:00 becomes 09:00, 10:00, 11:00. Every entry needs a date, because .Value on a null
        /// one throws. List.Sort is not stable, so equal times can swap. The undated list is never
        /// sorted.
        /// </summary>
        private void SortListsByOrder()
        {
            if(MyAppointments!=null)
                MyAppointments.Sort((p1, p2) => DateTime.Compare(p1.DocumentIssueDateTime.Value, p2.DocumentIssueDateTime.Value)); 
        }

        /// <summary>
        /// Merges stored copies into the fresh server lists. For each stored item whose DocumentID
        /// is on the server, the server item is removed and re-added at the end: the stored copy if
        /// its InternalIssueStatus is 100 or more, otherwise the server item itself. For example,
        /// server [A,B,C] with stored B at status 100 gives [A,C,B stored]; at status 2 it gives
        /// [A,C,B server]. Stored items missing from the server are ignored.
        /// </summary>
        private void MarkUnsynchronized()
        {
            string myAppointmentsText = ApplicationSettings.GetMyAppointments();
            var myAppointmentsJson = JSonTools.Deserialize<List<DTOAppointment>>(myAppointmentsText);

            string myAppointmentsNoDateText = ApplicationSettings.GetMyAppointmentsNoDate();
            var myAppointmentsNoDateJson = JSonTools.Deserialize<List<DTOAppointment>>(myAppointmentsNoDateText);

            // Skipped entirely when either the stored copy or the server list is null or empty.
            if (myAppointmentsJson != null && myAppointmentsJson.Count > 0 && MyAppointments!=null && MyAppointments.Count>0)
                for (int i = 0; i < myAppointmentsJson.Count; i++)
                {
                    DTOAppointment dtoLocalIssue = myAppointmentsJson[i];
                    // Find returns only the first match, so a DocumentID repeated in the server
                    // list has just one entry moved.
                    DTOAppointment dtoIssueFromPS = MyAppointments.Find(dto => dto.DocumentID == dtoLocalIssue.DocumentID);
                    if (dtoIssueFromPS != null)
                    {

                        MyAppointments.Remove(dtoIssueFromPS);
                        if (dtoLocalIssue.InternalIssueStatus >= 100)
                        {
                            MyAppointments.Add(dtoLocalIssue);
                        }
                        else
                        {
                            MyAppointments.Add(dtoIssueFromPS);
                        }
                    }
                }
            // Same merge for undated appointments; no sort follows, so moved items stay at the end
            // of this list.
            if (myAppointmentsNoDateJson != null && myAppointmentsNoDateJson.Count > 0 && MyAppointmentsNoDate != null && MyAppointmentsNoDate.Count > 0)
                for (int i = 0; i < myAppointmentsNoDateJson.Count; i++)
                {
                    DTOAppointment dtoLocalIssue = myAppointmentsNoDateJson[i];
                    DTOAppointment dtoIssueFromPS = MyAppointmentsNoDate.Find(dto => dto.DocumentID == dtoLocalIssue.DocumentID);
                    if (dtoIssueFromPS != null)
                    {
                        MyAppointmentsNoDate.Remove(dtoIssueFromPS);
                        if (dtoLocalIssue.InternalIssueStatus >= 100)
                        {
                            MyAppointmentsNoDate.Add(dtoLocalIssue);
                        }
                        else
                        {
                            MyAppointmentsNoDate.Add(dtoIssueFromPS);
                        }
                    }
                }
        }

        private void OnAppointmentsRefreshing(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Rebuilds both list views from the fields; it is declared async but has no await, so it
        /// runs synchronously on the caller's thread.
        /// </summary>
        private async void ShowListForRedAppointments()
        {
            lstAppointments.IsRefreshing = false;
            lstAppointmentsNoDate.IsRefreshing = false;

            // These are references, not copies: the RemoveAll below edits MyAppointmentsNoDate
            // itself, whereas the FindAll results are new lists.
            List<DTOAppointment> appointmentsWithDate = MyAppointments;
            List<DTOAppointment> appointmentsWithoutDate = MyAppointmentsNoDate;

            // Null fields become empty lists here without being assigned back to the fields.
            if (appointmentsWithoutDate == null)
                appointmentsWithoutDate = new List<DTOAppointment>();

            if (appointmentsWithDate == null)
                appointmentsWithDate = new List<DTOAppointment>();

            // Keeps only entries with no DocumentIssueDateTime, so the undated tab never shows a
            // dated appointment.
            appointmentsWithoutDate.RemoveAll(dto=>dto.DocumentIssueDateTime != null);

            // Same status filter rule as the map: values above zero keep only matching
            // InternalIssueStatus.
            int item = CrossPlatform.GetLastFilterValue();
            if (item > 0)
            {
                appointmentsWithDate = appointmentsWithDate.FindAll(dto => dto.InternalIssueStatus == item);
                appointmentsWithoutDate = appointmentsWithoutDate.FindAll(dto => dto.InternalIssueStatus == item);
            }

            // Each tab has its own search bar, and its text filters only its own list.
            var filter = sbSearchAppointment.Text;
            var filterNoDate = sbSearchAppointmentNoDate.Text;

            if ( string.IsNullOrEmpty(filter))
            {
                ShowListAppointments(appointmentsWithDate);
            }
            else
            {
                // Case-insensitive prefix match on Editing, address, contractor or email; for
                // example, "ma" matches "Main Street" but not "12 Main Street". Null fields never
                // match.
                List<DTOAppointment> myAux = appointmentsWithDate.FindAll(
                    (p) => (p.Editing != null && p.Editing.StartsWith(filter, StringComparison.OrdinalIgnoreCase))||
                    (p.AddressComplete != null && p.AddressComplete.StartsWith(filter, StringComparison.OrdinalIgnoreCase)) ||
                    (p.ContractorName != null && p.ContractorName.StartsWith(filter, StringComparison.OrdinalIgnoreCase)) ||
                    (p.Agree01Email != null && p.Agree01Email.StartsWith(filter, StringComparison.OrdinalIgnoreCase))
                  );
                ShowListAppointments(myAux);
            }


            if (string.IsNullOrEmpty(filterNoDate))
            {
                ShowListAppointmentsNoDate(appointmentsWithoutDate);
            }
            else
            {
                List<DTOAppointment> myAux = appointmentsWithoutDate.FindAll(
                    (p) => (p.Editing != null && p.Editing.StartsWith(filterNoDate, StringComparison.OrdinalIgnoreCase))||
                   (p.AddressComplete != null && p.AddressComplete.StartsWith(filterNoDate, StringComparison.OrdinalIgnoreCase)) ||
                    (p.ContractorName != null && p.ContractorName.StartsWith(filterNoDate, StringComparison.OrdinalIgnoreCase)) ||
                    (p.Agree01Email != null && p.Agree01Email.StartsWith(filterNoDate, StringComparison.OrdinalIgnoreCase))
                  );
                ShowListAppointmentsNoDate(myAux);
            }
            
        }

        private void btAppointmentsFinish_Clicked(object sender, EventArgs e)
        {

        }

        private void btOperators_Clicked(object sender, EventArgs e)
        {

        }

        private void btRefreshAppointments_Clicked(object sender, EventArgs e)
        {
            GetAppointments();
        }

        private void lstAppointments_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            DTOAppointment item = (DTOAppointment)e.Item;
            // Looked up by DocumentID in MyAppointments; if nothing matches, null is passed to the
            // detail page as is.
            DTOAppointment dto = MyAppointments.Find(delegate (DTOAppointment p) { return p.DocumentID == item.DocumentID; });
            PageAppointmentDetail PageDetail = new PageAppointmentDetail(MyUser, dto);
            App.Current.MainPage.Navigation.PushModalAsync(new MyNavigationPage(PageDetail), true);
        }

        private void lstAppointmentsNoDate_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            DTOAppointment item = (DTOAppointment)e.Item;
            // Same lookup against MyAppointmentsNoDate.
            DTOAppointment dto = MyAppointmentsNoDate.Find(delegate (DTOAppointment p) { return p.DocumentID == item.DocumentID; });
            PageAppointmentDetail PageDetail = new PageAppointmentDetail(MyUser, dto);
            App.Current.MainPage.Navigation.PushModalAsync(new MyNavigationPage(PageDetail), true);
        }

        private void PushPopupLoadingScreen()
        {
            string msg = "Localizando el dispositivo";
            // The push is not awaited, so the caller continues at once.
            PopupNavigation.Instance.PushAsync(
                new PageLoading(msg)
            );
        }

        private void sbSearchAppointment_Clicked(object sender, EventArgs e)
        {

        }

        private void sbSearchAppointment_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Every keystroke rebuilds both lists, not only the one whose search bar changed.
            ShowListForRedAppointments();
        }

        /// <summary>
        /// Only "IsActive" and "IsVisible" are recognised, and any other string changes nothing.
        /// "IsActive" true hides the lists and refresh buttons and runs both spinners, while false
        /// does the reverse. "IsVisible" sets the lists and buttons directly and leaves the
        /// spinners alone.
        /// </summary>
        private void ChangeAppointmentScreenStatus(string Property, bool value)
        {
            if (Property.Equals("IsActive"))
            {
                lstAppointments.IsVisible = !value;
                btRefreshAppointments.IsVisible = !value;
                aiProgressUWP.IsVisible = value;
                aiProgressUWP.IsActive = value;
                aiProgressUWP.IsRunning = value;
                lstAppointmentsNoDate.IsVisible = !value;
                btRefreshAppointmentsNoDate.IsVisible = !value;
                aiProgressNoDateUWP.IsVisible = value;
                aiProgressNoDateUWP.IsActive = value;
                aiProgressNoDateUWP.IsRunning = value;

            }
            else if (Property.Equals("IsVisible"))
            {
                btRefreshAppointments.IsVisible = value;
                lstAppointments.IsVisible = value;
                btRefreshAppointmentsNoDate.IsVisible = value;
                lstAppointmentsNoDate.IsVisible = value;
            }
        }

        /// <summary>
        /// Shows the dated list, counts pending GPS points and sets the cell template; a null
        /// argument leaves the list empty and the title and template unchanged.
        /// </summary>
        private void ShowListAppointments(List<DTOAppointment> appointments)
        {
            lstAppointments.Opacity = 1;
            // Nulling ItemsSource first makes the view take the new value even when the same list
            // object is assigned again.
            lstAppointments.ItemsSource = null;
            if (appointments != null)
            {
                lstAppointments.ItemsSource = appointments;
                // A point counts when its PendingSend is 1 and its appointment's
                // InternalIssueStatus is exactly 100; two such appointments with 2 and 1 pending
                // points give 3.
                int numPendings = 0;
                foreach (DTOAppointment temp in appointments)
                {
                    if (!string.IsNullOrEmpty(temp.GpsPointsForIssue))
                    {
                        var gpsPointsForIssue = (List<DTOGpsPointsForIssue>)JSonTools.Deserialize<List<DTOGpsPointsForIssue>>(temp.GpsPointsForIssue);
                        foreach (DTOGpsPointsForIssue x in gpsPointsForIssue)
                        {
                            if (temp.InternalIssueStatus == 100 && x.PendingSend == 1)
                                numPendings++;

                        }
                    }
                }
                // Only when this setting is "1" is the count stored and shown in the title, for
                // example "Inicio (3)"; a zero count shows plain "Inicio", and the title reads the
                // stored total back.
                if (ApplicationSettings.GetServerAditionalData().Equals("1"))
                {
                    ApplicationSettings.SetTotalPendings(numPendings);
                    if (numPendings > 0)
                        this.Title = "Inicio" + " (" + ApplicationSettings.GetTotalPendings() + ")";
                    else
                        this.Title = "Inicio";
                }

                // Each dated cell stacks the Editing text, then a row of address, contractor and
                // FAIcon glyph, then a gray date line.
                this.lstAppointments.ItemTemplate = new DataTemplate(() =>
                {
                    Label lblNumeroID = new Label
                    {
                        FontSize = 16,
                        FontAttributes = FontAttributes.Bold,
                        VerticalOptions = LayoutOptions.Start
                    };
                    lblNumeroID.SetBinding(Label.TextProperty, "Editing");

                    Label lbl = new Label
                    {
                        FontSize = 16,
                        FontAttributes = FontAttributes.Bold,
                        VerticalOptions = LayoutOptions.Start
                    };
                    lbl.SetBinding(Label.TextProperty, "AddressComplete");

                    Label lblContractor = new Label
                    {
                        FontAttributes = FontAttributes.Italic,
                        FontSize = 20,
                        VerticalOptions = LayoutOptions.Start
                    };
                    lblContractor.SetBinding(Label.TextProperty, "ContractorName");

                    Label imgBadge = new Label
                    {
                        Style = (Style)Application.Current.Resources["Label_fontawesome"]
                    };
                    imgBadge.SetBinding(Label.TextProperty, "FAIcon");

                    Label lblNormal = new Label
                    {
                        FontSize = 16,
                        VerticalOptions = LayoutOptions.Start
                    };
                    lblNormal.SetBinding(Label.TextProperty, "FormatDateAndMoreData");
                    lblNormal.TextColor = Color.Gray;

                    var sl = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children = { lbl, lblContractor, imgBadge }
                    };

                    var sl2 = new StackLayout
                    {
                        Children = { lblNumeroID,sl, lblNormal }
                    };

                    var vc = new ViewCell { View = sl2 };
                    if (Device.RuntimePlatform == Device.iOS) sl2.Margin = new Thickness(5); // 5 to left, top right bottom
                    return vc;
                });
            }

        }

        /// <summary>
        /// Same as ShowListAppointments for the undated list, but with no pending count and no
        /// Editing line; the address is indented 10 units on the left, and the date line gets 10
        /// units on both sides and 1 unit above and below.
        /// </summary>
        private void ShowListAppointmentsNoDate(List<DTOAppointment> appointments)
        {
            lstAppointmentsNoDate.Opacity = 1;
            lstAppointmentsNoDate.ItemsSource = null;
            if (appointments != null)
            {
                lstAppointmentsNoDate.ItemsSource = appointments;
                this.lstAppointmentsNoDate.ItemTemplate = new DataTemplate(() =>
                {
                    Label lbl = new Label
                    {
                        FontSize = 16,
                        FontAttributes = FontAttributes.Bold,
                        Margin = new Thickness(10, 0, 0, 0)

                    };
                    lbl.SetBinding(Label.TextProperty, "AddressComplete");

                    Label lblContractor = new Label
                    {
                        FontAttributes = FontAttributes.Italic,
                        FontSize = 20,
                        VerticalOptions = LayoutOptions.Start
                    };
                    lblContractor.SetBinding(Label.TextProperty, "ContractorName");

                    Label imgBadge = new Label
                    {
                        Style = (Style)Application.Current.Resources["Label_fontawesome"]
                    };
                    imgBadge.SetBinding(Label.TextProperty, "FAIcon");

                    Label lblNormal = new Label
                    {
                        FontSize = 16,
                        VerticalOptions = LayoutOptions.Start,
                        Margin = new Thickness(10,1)
                    };
                    lblNormal.SetBinding(Label.TextProperty, "FormatDateAndMoreData");
                    lblNormal.TextColor = Color.Gray;

                    var sl = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children = {lbl, lblContractor, imgBadge }
                    };

                    var sl2 = new StackLayout
                    {
                        Children = { sl, lblNormal }
                    };

                    var vc = new ViewCell { View = sl2 };
                    if (Device.RuntimePlatform == Device.iOS) sl2.Margin = new Thickness(5); // 5 to left, top right bottom
                    return vc;
                });
            }
        }

        /// <summary>
        /// Starts a new appointment at the tapped point. It fills Latitude and Longitude, cast from
        /// double to float, rather than the Issue fields used by OnNewAppointment, and pushes onto
        /// this page's own Navigation in a plain NavigationPage.
        /// </summary>
        private void mapLocations_MapClicked(object sender, MapClickedEventArgs e)
        {
            DTOAppointment app = new DTOAppointment();
            app.Latitude = (float)e.Position.Latitude;
            app.Longitude = (float)e.Position.Longitude;
            app.Altitude = 0;
            app.DocumentIssueDateTime = DateTime.Now;
            app.IssuingFormID = MyAppointmentOperator.IssuingFormID;

            Navigation.PushModalAsync(new NavigationPage(new PageNewAppointment(MyUser,app)));
        }

        /// <summary>
        /// Same creation flow, placed at the user's stored position in the IssueLatitude,
        /// IssueLongitude and IssueAltitude fields.
        /// </summary>
        private void OnNewAppointment(object sender, EventArgs e)
        {
            DTOAppointment app = new DTOAppointment();
            app.IssueLatitude = MyUser.Latitude;
            app.IssueLongitude = MyUser.Longitude;
            app.IssueAltitude = MyUser.Altitude;
            app.DocumentIssueDateTime = DateTime.Now;
            app.IssuingFormID = MyAppointmentOperator.IssuingFormID;
            
            Navigation.PushModalAsync(new NavigationPage(new PageNewAppointment(MyUser, app)));
        }

        private void SetInitContent()
        {
            // InitProperties must come before SetBehavior, because the load started there reads
            // MyAppointmentOperator.
            InitProperties();
            InitEvents();
            SetIOSIcons();
            SetBehavior();
        }

        private void InitProperties()
        {
            InitDTO();
        }

        private void InitEvents()
        {
        }

        private void InitDTO()
        {
            MyAppointmentOperator = new DTOAppointmentOperator();
            MyAppointmentOperator.Force = "";
            MyAppointmentOperator.PageSize = 0;
            MyAppointmentOperator.DocumentOperatorID = MyUser.DocumentOperatorID;
            // The IssuingFormID set here, taken from the user's DocumentTypeID, is the one that
            // new appointments copy.
            MyAppointmentOperator.IssuingFormID = MyUser.DocumentTypeID;
        }

        private void SetIOSIcons()
        {
             btGoAppointmentsFinish.Text = Constants.FA.fa_close;
        }

        private void SetBehavior()
        {
            // The popup push is not awaited, so the load starts right away.
            PushPopupLoadingScreen();
            GetAppointments();
        }

        /// <summary>
        /// Together with the constructor's SetBehavior call, the first display can push two loading
        /// popups; a load is not started while another is still running.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            PushPopupLoadingScreen();
            // Every appearance, including the first, asks for a new load, so data changed on other
            // pages is fetched again when this page shows.
            GetAppointments();
        }

        /// <summary>
        /// Pushes the About page without awaiting the push and completes tcs at once, so the task
        /// finishes once the push has started, not when About closes; a synchronous throw faults
        /// the task instead.
        /// </summary>
        private void Tap(System.Threading.Tasks.TaskCompletionSource<bool> tcs)
        {
            try
            {
                PageAbout PageAbout = new PageAbout();

                App.Current.MainPage.Navigation.PushModalAsync(new MyNavigationPage(PageAbout), true);

                tcs.SetResult(true);
            }
            catch (Exception ex)
            {
                tcs.SetException(ex);
            }
        }

        /// <summary>
        /// Turns Tap's result into an awaitable task, and a fault set by Tap is rethrown at the
        /// await.
        /// </summary>
        async Task WaitForTap ()
        {
            var tcs = new TaskCompletionSource<bool>();
            Tap(tcs);
            await tcs.Task;
        }

        private async void OnAbout(object sender, EventArgs e)
        {
            try
            {
                // The loading popup covers the About push and is popped once WaitForTap completes;
                // any failure, including one from the popups, is only logged.
                await PopupNavigation.Instance.PushAsync(new PageLoading());
                await WaitForTap();

                await PopupNavigation.Instance.PopAsync();
            }
            catch (Exception ex)
            {
                ApplicationSettings.LogMessage(ex.Message + ex.StackTrace);
            }

        }

        private void OnSettings(object sender, EventArgs e)
        {
            try
            {
                PushPopupLoadingScreen();
                PageSettingsForm PageSettings = new PageSettingsForm(MyUser);
                App.Current.MainPage.Navigation.PushModalAsync(new MyNavigationPage(PageSettings), true);
            }
            catch (Exception ex)
            {
                // On failure, every popup is removed, including the loading one just pushed,
                // before the error is logged.
                PopupNavigation.Instance.PopAllAsync();
                ApplicationSettings.LogMessage(ex.Message + ex.StackTrace);
            }
        }
        private void OnIssues(object sender, EventArgs e)
        {
            // The issues page gets a parameter object built only from MyUser, with Force set to
            // false.
            DTOParameterViewAppointment myDTOParameterViewAppointment = new DTOParameterViewAppointment();
            myDTOParameterViewAppointment.DocumentOperatorID = MyUser.DocumentOperatorID;
            myDTOParameterViewAppointment.DocumentOperatorName = MyUser.UserName;
            myDTOParameterViewAppointment.IssuingFormID = MyUser.DocumentTypeID;
            myDTOParameterViewAppointment.Latitude = MyUser.Latitude;
            myDTOParameterViewAppointment.Longitude = MyUser.Longitude;
            myDTOParameterViewAppointment.Force = false;

            PageIssues PageIssues = new PageIssues(myDTOParameterViewAppointment);
            App.Current.MainPage.Navigation.PushModalAsync(new MyNavigationPage(PageIssues), true);
        }
    }
}
