/*
 * Hosts three appointment lists (with a date, without an agreed date, and finished), each in its
 * own tab. The constructor wires their item templates and event handlers. Every time the page
 * appears, OnAppearing runs a fixed sequence: read options, evaluate offline mode, bind the lists
 * once, decide whether a sync is forced, fetch the lists, and subscribe to MessagingCenter
 * messages. It then sends the stored messages of the appointment last opened in PageAppointment,
 * warns about lapsed work orders, sends locations, and shows the good-practice prompt and a
 * changelog banner. Persistent settings are read and written through short-lived Options blocks,
 * and the isRefreshingLists flag is checked before each fetch.
 */
using es.talsaro.utils;
using es.talsaro.utils.app;
using es.talsaro.utils.debug;
using es.talsaro.pgamobile.v2.core;
using es.talsaro.pgamobile.v2.core.dto;
using es.talsaro.pgamobile.v2.interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using System.Diagnostics;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Geolocator;

namespace es.talsaro.pgamobile.v2.ui
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageDashboard2 : TabbedPage
    {
        /// <summary>
        /// Used as the source name for the log entries OnAppearing writes.
        /// </summary>
        private const string TAG = nameof(PageDashboard2);

        /// <summary>
        /// Static, so it is shared by every instance of this page. OnAppearing fills it from
        /// PageAppointment.Appointment and resets it to null once the background send finishes.
        /// </summary>
        internal static DTOAppointment AppointmentToSendMessages { get; set; }

        /// <summary>
        /// Used for remote lookups, sending stored messages, checking for pending messages and
        /// sending locations.
        /// </summary>
        Appointments appointments;
        /// <summary>
        /// Supplies the active provider endpoints whose location is sent on non-Android platforms.
        /// </summary>
        Providers providers;
        Issues issues;

        /// <summary>
        /// These three collections are bound to the three list views once, in RunStartupFunctions,
        /// so later changes go through them rather than through new ItemsSource values.
        /// ocIDTOAppointments is also scanned for lapsed appointments.
        /// </summary>
        private ObservableCollection<DTOAppointment> ocIDTOAppointments { get; set; } = new ObservableCollection<DTOAppointment>();
        private ObservableCollection<DTOAppointment> ocIDTOAppointmentsNoAgreed { get; set; } = new ObservableCollection<DTOAppointment>();
        private ObservableCollection<DTOAppointment> ocIDTOAppointmentsFinished { get; set; } = new ObservableCollection<DTOAppointment>();
        private List<DTOAppointment> fetchDTOAppointmentList { get; set; }

        private List<DTOAppointment> IDTOAppointmentsFinished { get; set; } = new List<DTOAppointment>();

        private DTOFetchAndFillStats Stats { get; } = new DTOFetchAndFillStats();
        private List<DTOIssue> listDTOIssueNotResolve;

        /// <summary>
        /// Starts true in the constructor and is set false after the first OnAppearing, so
        /// RunStartupFunctions runs only once even though OnAppearing runs on every appearance.
        /// </summary>
        bool isfirstBoot;

        /// <summary>
        /// Token named under the data storage path; OnAppearing renews it and proceeds with the
        /// send only when TakeControl returns true.
        /// </summary>
        CancelToken CancelSendPending = new CancelToken(DependencyService.Get<IFileHelper>().getDataStoragePath(), "SEND_PENDING_JOBS");
        CancelToken CancelSync = new CancelToken(DependencyService.Get<IFileHelper>().getDataStoragePath(), "SYNC");

        /// <summary>
        /// Checked before each FetchLists call in OnAppearing so a second fetch is not started
        /// while one is marked as running.
        /// </summary>
        bool isRefreshingLists;
        bool sampleAppointment;
        private bool disposedValue;

        public PageDashboard2()
        {
            InitializeComponent();
            // Each template gets root set to this page, so item views built from it can reach the
            // page.
            lvAppointments.ItemTemplate = new DataTemplate(new AppointmentsTemplate { root = this }.LoadDataTemplate);
            lvAppointmentsNoDate.ItemTemplate = new DataTemplate(new AppointmentsNoDateTemplate { root = this }.LoadDataTemplate);
            lvAppointmentsFinished.ItemTemplate = new DataTemplate(new AppointmentsFinishedTemplate { root = this }.LoadDataTemplate);

            appointments = new Appointments();
            providers = new Providers();

            listDTOIssueNotResolve = new List<DTOIssue>();
            issues = new Issues(null);
            isfirstBoot = true;

            // Set before the SelectedIndexChanged handler is attached below, so this initial
            // choice does not fire that handler.
            pkSeePartByDateFinished.SelectedIndex = 0;

            btRefreshAppointments.Clicked += BtRefreshAppointments_Clicked;
            btRefreshAppointmentsNoDate.Clicked += BtRefreshAppointmentsNoDate_Clicked;
            btCancelRefreshAppointments.Clicked += BtCancelRefreshAppointments_Clicked;
            btCancelRefreshAppointmentsNoDate.Clicked += BtCancelRefreshAppointmentsNoDate_Clicked;
            lvAppointments.ItemTapped += GoAppointment;
            lvAppointmentsNoDate.ItemTapped += GoAppointment;
            lvAppointmentsFinished.ItemTapped += GoAppointment;

            sbSearchAppointment.TextChanged += SbSearchAppointment_TextChanged;
            sbSearchAppointmentNoDate.TextChanged += SbSearchAppointmentNoDate_TextChanged;
            sbSearchAppointmentFinished.TextChanged += SbSearchAppointmentFinished_TextChanged;
            pkSeePartByDateFinished.SelectedIndexChanged += PkSeePartByDateFinished_SelectedIndexChanged;
            tiAbout.Clicked += TiAbout_Clicked;
            tiHelp.Clicked += TiHelp_Clicked;
            tiSettings.Clicked += TiSettings_Clicked;
            tiGoodPractice.Clicked += TiGoodPractice_Clicked;
            tiUser.Clicked += TiUser_Clicked;
            tiNewAppointment.Clicked += TiNewAppointment_Clicked;
            // Both hidden send buttons share one handler, which hides both progress banners
            // together.
            btSendHidden1.Clicked += BtSendHidden1_Clicked;
            btSendHidden2.Clicked += BtSendHidden1_Clicked;
            // The finished list reloads every time its tab page appears, not only on a button
            // press.
            cpAppointmentFinished.Appearing += BtRefreshAppointmentsFinished_Clicked;
            btChangelogHidden1.Clicked += BtChangelogHidden1_Clicked;
        }

        private void BtChangelogHidden1_Clicked(object sender, EventArgs e) => slChangelog1.IsVisible = false;

        /// <summary>
        /// Only hides the two send banners on the main thread; it does not touch CancelSendPending,
        /// so a running send continues.
        /// </summary>
        private void BtSendHidden1_Clicked(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                slSendData1.IsVisible = false;
                slSendData2.IsVisible = false;
            });
        }

        private void TiGoodPractice_Clicked(object sender, EventArgs e) => Navigation.PushAsync(new PageGoodPractices());

        /// <summary>
        /// Returns early when PromptGoodPracticeGuideView is true. Otherwise it asks only once the
        /// stored next-prompt date has passed, and declining moves that date seven days ahead.
        /// </summary>
        private async Task CheckBestPractices()
        {
            DateTime? MaxDate;
            using (Options o = new Options())
            {
                if (o.PromptGoodPracticeGuideView)
                    return;
                MaxDate = o.NextGoodPracticeGuideViewPrompt;
            }

            // With a null MaxDate the lifted comparison is false, so no prompt is shown.
            if (MaxDate < DateTime.Now)
            {
                if (await DisplayAlert("Pregunta", "¿Desea leer la guia de buenas practicas con la aplicación?", "Si", "Recuerdamelo en 7 dias"))
                {
                    Navigation.PushAsync(new PageGoodPractices());
                    await Log.WriteAsync(ETypeLog.Event, GetType().Name, "The user has chosen to reading good practicies", true);
                }
                else
                {
                    using (Options o = new Options())
                    {
                        o.NextGoodPracticeGuideViewPrompt = DateTime.Now.AddDays(7);
                    }
                    await DisplayAlert("Información", "La guia de buenas practicas es una lectura recomendable ya que puede ayudarle a solucionar problemas comunes de uso. Puede acceder en cualquier momento seleccionando Guia de buenas prácticas", "Aceptar");
                    await Log.WriteAsync(ETypeLog.Event, GetType().Name, "The user has chosen to delay the reading of good practices for 7 days", true);
                }
            }
        }

        /// <summary>
        /// Both cancel buttons run the same buttonCancelRefreshClick routine.
        /// </summary>
        private async void BtCancelRefreshAppointmentsNoDate_Clicked(object sender, EventArgs e)
        {
            await buttonCancelRefreshClick();
        }

        private async void BtCancelRefreshAppointments_Clicked(object sender, EventArgs e)
        {
            await buttonCancelRefreshClick();
        }

        /// <summary>
        /// Any exception in the sequence ends it at that step and shows an error alert with the
        /// exception text; the finally block always logs the elapsed seconds.
        /// </summary>
        protected override async void OnAppearing()
        {
            Stopwatch swch = new Stopwatch();

            try
            {
                swch.Start();

                // Runs before the lists load so DTOAppointment.ShowInternalCode is already set
                // when items render.
                LoadOptions();
                await Utils.EvaluateModeOffLine(this);

                if (isfirstBoot)
                {
                    RunStartupFunctions();
                    isfirstBoot = false;
                }

                bool force_auto_sync = false;
                bool SameLevel = false;
                using (Options o = new Options())
                {
                    if (!o.NotPerformAutomaticSync)
                    {
                        // Forces a sync when 30 minutes have passed since the last one. Example:
                        // last sync 10:00, now 10:31 gives 10:30 < 10:31, so the sync is forced
                        // and the timestamp moves to 10:31. The next forced sync then comes no
                        // earlier than 11:01.
                        force_auto_sync = o.LastAutomaticSync.AddMinutes(30) < DateTime.Now;
                        if (force_auto_sync) o.LastAutomaticSync = DateTime.Now;
                    }
                    // When this flag is set, the user is asked whether to sync. A yes forces the
                    // sync even if automatic sync is disabled. The flag is cleared below whatever
                    // the answer, so the question comes once per time the flag is set.
                    SameLevel = o.PromptDoManualSync;
                }
                if (SameLevel)
                {
                    if (await DisplayAlert("Atención", "Sus citas disponibles han cambiado ¿desea continuar para actualizar su información?", "Si", "No, lo haré más tarde"))
                        force_auto_sync = true;
                    else
                    {
                        await DisplayAlert("Atención", "Recuerde utilizar la función de sicronización lo mas pronto posible", "Lo recordaré");
                        await Log.WriteAsync(ETypeLog.Warning, TAG, "The user is told that they have new appointments to download and they reply that they do not want to synchronize", true);
                    }
                    using (Options o = new Options())
                        o.PromptDoManualSync = false;
                }

                // A forced sync uses UpgradeFromAPIsAndForceLoad; otherwise UpgradeFromAPIsAndLoad
                // is used.
                if (!isRefreshingLists) await FetchLists(force_auto_sync ? FetchType.UpgradeFromAPIsAndForceLoad : FetchType.UpgradeFromAPIsAndLoad);

                // Subscribed after the first fetch; SubscribeNotificationMessages comes later still, so a push
                // notification cannot trigger a fetch before the initial one has been issued.
                SubscribeAlertAndPopupMessages();

                // A non-null value starts a send of that appointment's stored messages; a null
                // value leads only to a check for pending messages.
                AppointmentToSendMessages = PageAppointment.Appointment;

                if (AppointmentToSendMessages != null)
                {
                    // Renewed before TakeControl; when control is not obtained the send is skipped
                    // for this appearance.
                    CancelSendPending.Renew();

                    if (await CancelSendPending.TakeControl())
                    {
                        // Re-read from the remote source by IDRemote and UIDProvider, then
                        // attached to the token as its parameter for the duration of the send.
                        AppointmentToSendMessages = await appointments.getByIdRemote(AppointmentToSendMessages.IDRemote, AppointmentToSendMessages.UIDProvider);
                        CancelSendPending.Parameter = AppointmentToSendMessages;

                        // StartNew with an async lambda returns a Task<Task>; awaiting it waits
                        // only until the lambda reaches its first await. OnAppearing therefore
                        // continues while the messages are still being sent.
                        await Task.Factory.StartNew(async () =>
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                pbSendData1.Progress = 0;
                                pbSendData2.Progress = 0;
                                slSendData1.IsVisible = true;
                                slSendData2.IsVisible = true;
                            });

                            try
                            {
                                // Exceptions from the send are swallowed. The finally block always
                                // sets both bars to 1 and hides both banners on the main thread.
                                await appointments.sendStoredMessagesAsync(CancelSendPending, new ProgressBar[] { pbSendData1, pbSendData2 });
                            }
                            catch { }
                            finally
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    pbSendData1.Progress = 1;
                                    pbSendData2.Progress = 1;
                                    slSendData1.IsVisible = false;
                                    slSendData2.IsVisible = false;
                                });
                            }

                            // Cleared after the send so the same appointment is not sent again
                            // unless PageAppointment.Appointment supplies one on a later
                            // appearance.
                            CancelSendPending.Parameter = null;
                            AppointmentToSendMessages = null;

                            // Refetches after sending, reusing the fetch type chosen earlier, so
                            // the lists reflect the sent messages.
                            if (!isRefreshingLists)
                                await FetchLists(force_auto_sync ? FetchType.UpgradeFromAPIsAndForceLoad : FetchType.UpgradeFromAPIsAndLoad);
                        });
                    }
                }
                else
                {
                    if (await appointments.ExistsStoredMessagesToSendV2())
                    {
                        await DisplayAlert("Atención", "Existen mensajes pendientes de envio, por favor realice una sincronización manual", "Aceptar");
                    }
                }

                using (Options o = new Options())
                {
                    // Throttled to once per 120 minutes. Example: last warning 08:00, now 10:01
                    // gives 10:00 < 10:01, so the check runs. The timestamp is updated only when a
                    // popup is actually sent.
                    if (o.LastShowWarningWorkorderLapsed.AddMinutes(120) < DateTime.Now)
                    {
                        // Lapsed means the appointment starts before today's midnight, i.e. on any
                        // earlier day.
                        if (ocIDTOAppointments.Where(reg => reg.FromDateTime < DateTime.Today).Count() >= 1)
                        {
                            // Delivered through MessagingCenter to the showPopUp subscription
                            // registered earlier in this method.
                            MessagingCenter.Send(new DTOPopUp
                            {
                                Text = "Existen partes pendientes de revisión, seleccione \"Partes caducados\" y realice las acciones oportunas (finalizar, cambiar fecha de cita o ponerse en contacto con el proveedor de servicios)",
                                Duration = 10000
                            }, "showPopUp");
                            o.LastShowWarningWorkorderLapsed = DateTime.Now;
                        }
                    }
                }

                SubscribeNotificationMessages();

                // On every platform except Android, a background task sends the location to each
                // active provider endpoint; only the task's start is awaited.
                if (Device.RuntimePlatform != Device.Android)
                {
                    await Task.Factory.StartNew(async () =>
                    {
                        foreach (DTOProvider provider in await providers.getActiveEndpointsLocal())
                        {
                            await appointments.SendLocationToProvider(provider.Uid);
                        }
                    });
                }

                await CheckBestPractices();

                int LastChangelogVersion;
                using (Options options = new Options())
                {
                    LastChangelogVersion = options.CurrentChangelogVersion;
                }

                // Changelog entries newer than the version stored in the options.
                List<DTOChangeLog> changes = DTOChangeLog.GetChangesFromVersion(LastChangelogVersion);

                if (changes.Count > 0)
                {
                    // Lets the method wait until the main-thread block has filled and shown the
                    // banner before it records the changelog version.
                    TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        string changeText = "";
                        foreach (DTOChangeLog change in changes)
                        {
                            changeText += change.Description + Environment.NewLine;
                        }
                        lbChangelogText1.Text = changeText.TrimEnd();
                        slChangelog1.IsVisible = true;
                        tcs.SetResult(true);
                    });

                    await tcs.Task;

                    using (Options options = new Options())
                    {
                        // Stores the fixed value 6 as the current changelog version, not a value
                        // taken from the listed changes.
                        options.CurrentChangelogVersion = 6;
                    }
                }
            }
            catch (Exception exc)
            {
                // The alert shows the exception's message; the method then moves to the finally
                // block.
                await DisplayAlert("Mensaje de error", "Ha ocurrido un problema durante la carga del listado de partes: " + exc.Message + ". Inténtelo de nuevo", "Cerrar");
            }
            finally
            {
                swch.Stop();

                await Log.WriteAsync(ETypeLog.Event, TAG, "PageDashboard2.OnAppearing() need " + swch.Elapsed.TotalSeconds.ToString() + " seconds to finalize", true);
            }
        }

        /// <summary>
        /// Removes the three subscriptions made by SubscribeAlertAndPopupMessages and SubscribeNotificationMessages;
        /// MessagingCenter keys them on this page and the message name.
        /// </summary>
        private void UnSubscribeEvents()
        {
            // Removes the three subscriptions; MessagingCenter keys each one on this page and the
            // message name.
            MessagingCenter.Unsubscribe<DTODisplayMessage>(this, "showDisplayAlert");
            MessagingCenter.Unsubscribe<DTOPushParameters>(this, "receiveNotification");
            MessagingCenter.Unsubscribe<DTOPopUp>(this, "showPopUp");
        }

        /// <summary>
        /// Display alerts are shown on the main thread. Popups become a plain alert on iOS and an
        /// animated popup page pushed through PopupNavigation on other platforms.
        /// </summary>
        private void SubscribeAlertAndPopupMessages()
        {
            MessagingCenter.Subscribe<DTODisplayMessage>(this, "showDisplayAlert", (m) =>
            {
                DTODisplayMessage dm = m;
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The alert's task is not awaited, so the handler returns at once.
                    DisplayAlert(dm.Tittle, dm.Message, "Salir");
                });
            });

            MessagingCenter.Subscribe<DTOPopUp>(this, "showPopUp", (p) =>
            {
                DTOPopUp popup = p;

                if (Device.RuntimePlatform.Equals(Device.iOS))
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await DisplayAlert("Información", popup.Text, "Aceptar");
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        PopupAnimationPage page = new PopupAnimationPage(popup);
                        await PopupNavigation.Instance.PushAsync(page, true);
                    });
                }
            });
        }

        /// <summary>
        /// Only new-appointment, designated-appointment and new-message notifications trigger a
        /// reload. This fetch runs on the main thread and does not check isRefreshingLists.
        /// </summary>
        private void SubscribeNotificationMessages()
        {
            MessagingCenter.Subscribe<DTOPushParameters>(this, "receiveNotification", async (DTOPushParameters sender) =>
            {
                DTOPushParameters msg = sender;
                if (msg != null)
                {
                    if (msg.Type == ENotificationType.NewAppointment
                        || msg.Type == ENotificationType.DesignatedAppointment
                        || msg.Type == ENotificationType.NewMessage)
                    {
                        if (msg.Type == ENotificationType.NewAppointment || msg.Type == ENotificationType.DesignatedAppointment)
                        {
                            // For appointment notifications, DoSynchronization is set to false on
                            // the received message object itself before the reload.
                            msg.DoSynchronization = false;
                        }

                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await FetchLists(FetchType.UpgradeFromAPIsAndLoad);
                        });
                    }
                }
            });
        }

        /// <summary>
        /// ShowInternalCode is static on DTOAppointment, so this setting applies to every
        /// appointment, not just this page's lists.
        /// </summary>
        private void LoadOptions()
        {
            using (Options options = new Options())
            {
                DTOAppointment.ShowInternalCode = options.SeeNoticeNumber;
                sampleAppointment = options.CreatedSample;
            }
        }

        /// <summary>
        /// Picks the initial filter and binds the list sources. Example:
        /// ShowTodayWorkordersByDefault true selects index 1, otherwise index 0 is selected.
        /// </summary>
        private void RunStartupFunctions()
        {
            bool loadall = false;
            using (Options options = new Options()) { loadall = options.ShowTodayWorkordersByDefault; }

            if (loadall) pkSeePartBySelecction.SelectedIndex = 1;
            else pkSeePartBySelecction.SelectedIndex = 0;
            // Attached after the index is set, so the startup choice does not fire the handler.
            pkSeePartBySelecction.SelectedIndexChanged += PkSeePartBySelecction_SelectedIndexChanged;

            // The ItemsSource values are assigned on the main thread because they change bound UI
            // controls.
            Device.BeginInvokeOnMainThread(() =>
            {
                lvAppointments.ItemsSource = ocIDTOAppointments;
                lvAppointmentsNoDate.ItemsSource = ocIDTOAppointmentsNoAgreed;
                lvAppointmentsFinished.ItemsSource = ocIDTOAppointmentsFinished;
            });
        }
    }
}
