/*
 * Shows one appointment as a scrolling message list and keeps it in sync with the server. The
 * constructor wires the controls and two timers. OnAppearing loads per-provider options, rebuilds
 * the list through LoadPageDataAsync and FillAppointment, and may start DownloadPending in the
 * background. DownloadPending checks the CancelDownload token with HaveControl between steps, so
 * the 12-second prompt in MaxTimeCloudTimer_Elapsed can stop it. The static Appointment is read
 * and replaced across all these methods, and isCheckinDoIt uses its details to decide whether a
 * check-in is currently open.
 */
using DLToolkit.Forms.Controls;
using es.talsaro.pgamobile.v2.core;
using es.talsaro.pgamobile.v2.core.dto;
using es.talsaro.pgamobile.v2.dataaccess;
using es.talsaro.pgamobile.v2.interfaces;
using es.talsaro.utils.app;
using es.talsaro.utils.debug;
using dranonix;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace es.talsaro.pgamobile.v2.ui
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageAppointment : ContentPage, IDisposable
    {
        /// <summary>
        /// Static, so every page instance shares one value: each constructor overwrites it, and
        /// DownloadPending replaces it whenever synchronization returns a newer version.
        /// </summary>
        internal static DTOAppointment Appointment { set; get; }
        private ObservableCollection<DTOAppointmentDetail> ocListDTOAppointmentDetail;
        /// <summary>
        /// True only while SynchronizeAppointmentAsync runs inside DownloadPending; the inner
        /// finally resets it even when that step returns early or throws.
        /// </summary>
        internal static bool UpdatingFromAPI { private set; get; }
        private Appointments appointments;
        private string nameFile = null;
        private string filePath = null;
        private bool option_ActiveGroupAppointment;
        private bool option_DranonixDoNotSendCompany;
        private bool option_DranonixDoNotSendPolicy;
        private bool option_DranonixDoNotSendNotice;
        private bool option_DranonixDoNotSendSinister;
        private bool option_DranonixDoNotSendContactInfo;
        private bool option_ForceCheckin;
        private bool option_ActivateBudget;
        private bool option_PageDashboardClassic;
        private DTOProvider dtoprovider;
        /// <summary>
        /// Both tokens are keyed by the data storage path plus a name. OnAppearing renews
        /// CancelDownload and passes it to DownloadPending, and MaxTimeCloudTimer_Elapsed removes
        /// its control when the user declines to continue.
        /// </summary>
        private CancelToken CancelDownload = new CancelToken(DependencyService.Get<IFileHelper>().getDataStoragePath(), "DOWNLOAD");
        private CancelToken CancelMultipleSendFromGallery = new CancelToken(DependencyService.Get<IFileHelper>().getDataStoragePath(), "MULTIPLE_SEND");
        private bool existsNewMessage;
        private List<ToolbarItem> listToolbarItems;
        private WebServiceWebManager ws;
        private Users users;
        private DTOUser dtou;
        /// <summary>
        /// Reset to false on every call to LoadPageDataAsync.
        /// </summary>
        private bool ForceOnLineWhenDoRefreshing { get; set; }
        private bool messageAddContinue;
        private SemaphoreSlim _sNotifications = new SemaphoreSlim(1);
        private bool createEventRefreshingList;
        private bool messageRequireAttention;
        private bool long_click;
        /// <summary>
        /// CloudTimer repeats every second to blink the cloud label; MaxTimeCloudTimer fires once,
        /// 12 seconds after a download starts.
        /// </summary>
        private System.Timers.Timer CloudTimer;
        private System.Timers.Timer MaxTimeCloudTimer;
        /// <summary>
        /// When true, OnAppearing skips the update check and the notification-count reset once,
        /// then clears the flag.
        /// </summary>
        private bool IsReturned;
        private bool disposedValue;

        public PageAppointment(DTOAppointment idtoa)
        {
            InitializeComponent();
            // Cells come from the CreateAppointmentCell factory rather than a XAML template.
            lvMessagesAppointment.ItemTemplate = new DataTemplate(CreateAppointmentCell);
            // Assigned before Title, because Title reads AddressShort from it.
            Appointment = idtoa;
            Title = Appointment.AddressShort;
            this.existsNewMessage = false;
            this.appointments = new Appointments();
            this.ws = new WebServiceWebManager();
            this.users = new Users(null);
            this.ocListDTOAppointmentDetail = new ObservableCollection<DTOAppointmentDetail>();
            // Bound once here. FillAppointment clears and refills this same collection, so the
            // list updates without being rebound.
            this.lvMessagesAppointment.ItemsSource = this.ocListDTOAppointmentDetail;
            this.eData.Focused += EData_Focused;
            this.eData.Completed += SendDataText;
            this.btInjure.Clicked += TiInjured_Clicked;
            this.tiDataInsured.Clicked += TiDataInsured_Clicked;
            this.btPhoto.Clicked += BtPhoto_Clicked;
            this.btLocation.Clicked += BtLocation_Clicked;
            this.tiPhone.Clicked += TiPhone_Clicked;
            this.btDrawing.Clicked += BtDrawing_Clicked;
            this.tiVehicle.Clicked += BtVehicle_Clicked;
            this.btAppointmentChange.Clicked += BtAppointmentChange_Clicked;
            this.btCheckin.Clicked += BtCheckin_Clicked;
            this.btScale.Clicked += BtScale_Clicked;
            this.btCloseAppointment.Clicked += BtCloseAppointment_Clicked;
            this.tiShare.Clicked += TiShare_Clicked;
            this.lvMessagesAppointment.ItemSelected += LvMessagesAppointment_ItemSelected;
            this.lvMessagesAppointment.ItemTapped += LvMessagesAppointment_ItemTapped;
            this.tiDelete.Clicked += TiDelete_Clicked;
            this.tiReject.Clicked += TiReject_Clicked;
            // Long-press handlers are attached only on Android. Each button resolves its own
            // instance of the named effect.
            if (Device.RuntimePlatform == Device.Android)
            {
                var effect = Effect.Resolve("Talsaro.LongPressedEffect");
                ((IEffectLongPressed)effect).OnLongPressedClick =
                    new EventTask(async () =>
                    {
                        // long_click is true only while this AttachedShow call runs, and it is
                        // reset as soon as the call returns.
                        long_click = true;
                        AttachedShow(null, null);
                        long_click = false;
                    });
                this.btattached.Effects.Add(effect);
                var effectSendText = Effect.Resolve("Talsaro.LongPressedEffect");
                ((IEffectLongPressed)effectSendText).OnLongPressedClick =
                    new EventTask(async () =>
                    {
                        await SendText(true);
                    });
                this.btSendText.Effects.Add(effectSendText);
            }
            // Starts false; LoadAdditionalDataAsync later loads the stored value before the list
            // is filled.
            this.option_ActiveGroupAppointment = false;
            messageAddContinue = false;
            // Runs again in OnAppearing once the options are loaded.
            CheckToolbarItem();
            // Platform Large label size plus 7 points.
            lbCloud.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)) + 7;
            CloudTimer = new System.Timers.Timer(1000);
            CloudTimer.Elapsed += CloudTimer_Elapsed;
            CloudTimer.AutoReset = true;
            MaxTimeCloudTimer = new System.Timers.Timer(12000);
            MaxTimeCloudTimer.Elapsed += MaxTimeCloudTimer_Elapsed;
            MaxTimeCloudTimer.AutoReset = false;
        }

        /// <summary>
        /// Elapsed fires off the UI thread, so the alert is marshalled to the main thread.
        /// Answering "No" removes control from CancelDownload, and a DownloadPending run that uses
        /// that token returns at its next HaveControl check.
        /// </summary>
        private void MaxTimeCloudTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (!await DisplayAlert("Atención", "¿Desea continuar actualizando la información de esta cita?", "Si", "No"))
                {
                    await CancelDownload.RemoveControl();
                }
            });
        }

        private void CloudTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Toggling once per second makes the cloud icon blink.
            Device.BeginInvokeOnMainThread(() =>
            {
                lbCloud.IsVisible = !lbCloud.IsVisible;
            });
        }

        /// <summary>
        /// Does nothing without internet. With no token given, it creates its own and quits if
        /// control cannot be taken. Every early return still passes through the outer finally,
        /// which stops the timers, hides the cloud icon and marks the token finished.
        /// </summary>
        protected async Task DownloadPending(CancelToken c = null, bool force = false)
        {
            if (core.Utils.doIHaveInternet())
            {
                DTOAppointment new_version = null;
                // The timers and label are started on the main thread, while the rest of the
                // method keeps running on the calling context.
                Device.BeginInvokeOnMainThread(() =>
                {
                    lbCloud.IsVisible = true;
                    MaxTimeCloudTimer.Start();
                    CloudTimer.Start();
                });
                try
                {
                    if (c == null)
                    {
                        c = new CancelToken(DependencyService.Get<IFileHelper>().getDataStoragePath(), "DOWNLOAD");
                        if (!await c.TakeControl())
                        {
                            return;
                        }
                    }

                    FetchAndFill ffhelper = new FetchAndFill();

                    UpdatingFromAPI = true;
                    try
                    {
                        Device.BeginInvokeOnMainThread(() => { LockUnlockAttachedButtons(); });
                        if (!(await c.HaveControl()))
                        {
                            return;
                        }
                        // A null result leaves Appointment untouched, skips the database updates
                        // and prevents the refill in the finally block.
                        var d = await ffhelper.SynchronizeAppointmentAsync(Appointment, force, c);
                        new_version = d;
                        if (new_version != null)
                        {
                            Appointment = new_version;
                            await appointments.UpdateLastUpdateAppointment(Appointment);
                            await appointments.deleteNotificationsCountAsync(Appointment);
                        }
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            LockUnlockAttachedButtons();
                            // Stopping the 12-second timer here means the prompt can interrupt
                            // only the synchronization phase, not the image downloads below.
                            MaxTimeCloudTimer.Stop();
                        });
                        if (!(await c.HaveControl()))
                        {
                            return;
                        }
                    }
                    finally
                    {
                        UpdatingFromAPI = false;
                    }

                    // Images not yet stored locally are fetched one at a time, with a control
                    // check before each. A failed image is caught and ignored so the remaining
                    // images are still tried.
                    var detailsWithNoImage = Appointment.Detail.Where(reg => reg.Type == EAppointmentDetailType.Image && reg.LocalCopy == false).ToList();
                    if (detailsWithNoImage.Count() > 0)
                    {
                        foreach (var d in detailsWithNoImage)
                        {
                            if (!(await c.HaveControl()))
                            {
                                return;
                            }
                            try
                            {
                                await ffhelper.DownloadImageFromAPIAsync(d);
                            }
                            catch (Exception ex)
                            {

                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Logged and rethrown; OnAppearing discards the task returned by
                    // DownloadPending, so it never awaits this exception.
                    await Log.WriteAsync(ETypeLog.Error, GetType().Name, "[DownloadPending] " + ex.Message, true);
                    throw;
                }
                finally
                {
                    // The list is rebuilt only when a new version arrived, but the scroll and the
                    // hiding of the icon happen in every case.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        CloudTimer.Stop();
                        if (new_version != null)
                        {
                            await FillAppointment();
                        }
                        ScrollToEndPosition();
                        lbCloud.IsVisible = false;
                    });
                    // Awaited right away, without waiting for the main-thread block above to run.
                    await c.MarkAsFinished();
                }
            }
        }

        /// <summary>
        /// async void override. The page is locked first, and UnlockItems(false) in the finally
        /// runs even when loading throws. Options must load before CheckToolbarItem and
        /// LoadPageDataAsync, because FillAppointment reads option_ActiveGroupAppointment.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            LockItems();
            try
            {
                await LoadAdditionalDataAsync();
                CheckToolbarItem();
                await LoadPageDataAsync();
                ScrollToEndPosition();
                await SubscribeEvents();

                if (!IsReturned)
                {
                    // The update check runs only for in-progress appointments that have a provider
                    // UID.
                    if (Appointment.LocalStatus == EAppointmentState.InProgress && !string.IsNullOrWhiteSpace(Appointment.UIDProvider))
                    {
                        EDownloadOption r = await appointments.IsRequiredDoUpdateAppointment(Appointment);

                        if (r != EDownloadOption.No)
                        {
                            // Yes downloads without asking and No skips. AskUser shows a prompt
                            // and saves the answer, so later appearances stop asking. For example,
                            // with AskUser and a Required result, the "data changed" message
                            // appears, and answering "Si" sets the global setting to Yes.
                            bool do_download = App.AutoCheckAppointmentsOnLine == EAutoCheckOnlineState.Yes;
                            if (!do_download)
                            {
                                string message;
                                if (r == EDownloadOption.Required)
                                {
                                    message = "Los datos de esta cita han cambiado ¿desea actualizar la información?";
                                }
                                else
                                {
                                    message = "¿Desea comprobar si existen cambios en sus citas asignadas?";
                                }
                                if (App.AutoCheckAppointmentsOnLine == EAutoCheckOnlineState.AskUser)
                                {
                                    if (await DisplayAlert("Atención", message, "Si", "No"))
                                    {
                                        do_download = true;
                                        App.AutoCheckAppointmentsOnLine = EAutoCheckOnlineState.Yes;
                                    }
                                    else
                                    {
                                        App.AutoCheckAppointmentsOnLine = EAutoCheckOnlineState.No;
                                    }

                                }
                            }
                            if (do_download)
                            {
                                // The shared token is renewed before taking control again, since
                                // an earlier run may have removed or finished it. The download is
                                // started without awaiting, so the page unlocks while it runs.
                                CancelDownload.Renew();
                                if (await CancelDownload.TakeControl())
                                {
                                    _ = DownloadPending(CancelDownload, true);
                                }
                            }
                        }
                    }
                    // Runs on every appearance that is not a return, whether or not a download
                    // started.
                    await appointments.deleteNotificationsCountAsync(Appointment);
                }
                IsReturned = false;
            }
            finally
            {
                UnlockItems(false);
            }
        }

        /// <summary>
        /// Per-provider options are read with keys formed as the option constant, an underscore and
        /// Appointment.UIDProvider. Group, dashboard and budget options come from properties
        /// instead. Options is disposed before Providers uses the same connection, and both finish
        /// before the connection's using block ends.
        /// </summary>
        private async Task LoadAdditionalDataAsync()
        {
            try
            {
                dtou = await users.getUserLocalAsync(true);
                using (DataBase database = appointments.createDataBaseConnection(false))
                {
                    using (Options options = new Options(database))
                    {
                        // ValueBool of each fetched option becomes the flag.
                        option_ForceCheckin = (await options.getOptionAsync(Options.FORCE_CHECKIN + "_" + Appointment.UIDProvider, "")).ValueBool;
                        option_ActiveGroupAppointment = options.ActiveGroupAppointment;

                        option_DranonixDoNotSendCompany = (await options.getOptionAsync(Options.DRANONIXDONOTSENDCOMPANY + "_" + Appointment.UIDProvider, "")).ValueBool;
                        option_DranonixDoNotSendPolicy = (await options.getOptionAsync(Options.DRANONIXDONOTSENDPOLICY + "_" + Appointment.UIDProvider, "")).ValueBool;
                        option_DranonixDoNotSendNotice = (await options.getOptionAsync(Options.DRANONIXDONOTSENDNOTICE + "_" + Appointment.UIDProvider, "")).ValueBool;
                        option_DranonixDoNotSendSinister = (await options.getOptionAsync(Options.DRANONIXDONOTSENDSINISTER + "_" + Appointment.UIDProvider, "")).ValueBool;
                        option_DranonixDoNotSendContactInfo = (await options.getOptionAsync(Options.DRANONIXDONOTSENDCONTACTINFO + "_" + Appointment.UIDProvider, "")).ValueBool;

                        option_PageDashboardClassic = options.OldPageDashboard;
                        option_ActivateBudget = options.BudgetActivate;
                    }
                    Providers providers = new Providers(database);
                    dtoprovider = await providers.getByUID(Appointment.UIDProvider);
                }
            }
            catch (Exception)
            {
                // Rethrows the exception unchanged.
                throw;
            }

        }

        private async Task LoadPageDataAsync(bool incomingMessageNotification = false)
        {
            try
            {
                ForceOnLineWhenDoRefreshing = false;
                // Delivery status update and grabbing are skipped when Detail is null;
                // FillAppointment still runs.
                if (Appointment.Detail != null)
                {
                    await appointments.UpdateDeliveryStatus(Appointment);
                    // With internet, grabbed messages are saved and sent in the background;
                    // offline they are only saved.
                    EGrabType grabType = (core.Utils.doIHaveInternet() ? EGrabType.SaveAndTrySendInBackground : EGrabType.JustSave);
                    await appointments.grabNotGrabedMessages(Appointment, grabType);
                }
                await FillAppointment();

                Device.BeginInvokeOnMainThread(() => { ScrollToEndPosition(); });
            }
            catch (Exception ex)
            {
                await Log.WriteAsync(ETypeLog.Error, GetType().Name, "[LoadPageDataAsync] " + ex.Message, true);
                throw;
            }
        }

        /// <summary>
        /// Rebuilds the visible list in a fixed order: header, urgent reminder, one row per injured
        /// party, then the appointment's details. The synthetic rows take the appointment start
        /// time as their TemporaryMark.
        /// </summary>
        private async Task FillAppointment()
        {
            ocListDTOAppointmentDetail.Clear();
            DTOAppointmentDetail dtoadOpen = new DTOAppointmentDetail()
            {
                Direction = EAppointmentDetailDirection.In,
                ObjectValue = await getDescriptionExtend(),
                TemporaryMark = Appointment.FromDateTime.Ticks,
                Type = EAppointmentDetailType.Header
            };
            ocListDTOAppointmentDetail.Add(dtoadOpen);

            // Only an UrgentClaim value of 1 adds the reminder row; any other value adds nothing.
            switch (Appointment.UrgentClaim)
            {
                case 1:
                    {
                        DTOAppointmentDetail d = new DTOAppointmentDetail()
                        {
                            Direction = EAppointmentDetailDirection.In,
                            ObjectValue = "Recordatorio: Este es un parte URGENTE",
                            TemporaryMark = Appointment.FromDateTime.Ticks,
                            Type = EAppointmentDetailType.Text
                        };
                        ocListDTOAppointmentDetail.Add(d);
                        break;
                    }
            }
            // A fresh Appointments instance fetches the third parties, not the page's field.
            Appointments aps = new Appointments();
            var resp = await aps.getThirdsAsync(Appointment);
            if (resp.Count > 0)
            {
                foreach (var r in resp)
                {
                    // Trim removes only outer blanks. For example, name "X" with empty address and
                    // phones gives "Perjudicado: X", but empty fields between filled ones still
                    // leave double spaces.
                    DTOAppointmentDetail d = new DTOAppointmentDetail()
                    {
                        Direction = EAppointmentDetailDirection.In,
                        ObjectValue = ("Perjudicado: " + r.Name + " " + r.Address + " " + r.Phone1 + " " + r.Phone2 + " " + r.Phone3).Trim(),
                        TemporaryMark = Appointment.FromDateTime.Ticks,
                        Type = EAppointmentDetailType.Text
                    };
                    ocListDTOAppointmentDetail.Add(d);
                }
            }
            // A null Detail is treated as empty. With grouping on, only Budget entries are shown;
            // otherwise every entry is.
            foreach (DTOAppointmentDetail dtoad in Appointment.Detail ?? Enumerable.Empty<DTOAppointmentDetail>())
            {
                if (!option_ActiveGroupAppointment)
                {
                    ocListDTOAppointmentDetail.Add(dtoad);
                    continue;
                }
                switch (dtoad.Type)
                {
                    case EAppointmentDetailType.Budget:
                        {
                            ocListDTOAppointmentDetail.Add(dtoad);
                            break;
                        }
                }
            }

        }

        /// <summary>
        /// Compares the latest sent close with the latest sent check-in, ordered by TemporaryMark.
        /// For example, a check-in at 5 and a close at 3 give true, a check-in at 3 and a close at
        /// 5 give false, and equal marks count as checked in.
        /// </summary>
        private bool isCheckinDoIt()
        {
            DTOAppointmentDetail dtoadc = Appointment.Detail.Where(reg => reg.Type == EAppointmentDetailType.CloseAppointment && reg.DeliveryStatus == EDeliveryStatus.Sent).OrderBy(reg => reg.TemporaryMark).LastOrDefault();
            DTOAppointmentDetail dtoadi = Appointment.Detail.Where(reg => reg.Type == EAppointmentDetailType.CheckIn && reg.DeliveryStatus == EDeliveryStatus.Sent).OrderBy(reg => reg.TemporaryMark).LastOrDefault();

            // No sent close: true exactly when any sent check-in exists.
            if (dtoadc == null) return dtoadi != null;
            if (dtoadi == null) return false;
            return dtoadi.TemporaryMark >= dtoadc.TemporaryMark;
        }
    }
}
