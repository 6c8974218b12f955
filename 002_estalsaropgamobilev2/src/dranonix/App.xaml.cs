/*
 * Xamarin.Forms application object that initialises the flow list control, subscribes to
 * push-notification messages, applies the keep-screen-on option and shows the initial page. The
 * "proxyNotification" subscriber receives push parameters, updates local appointment, provider or
 * broadcast data according to the notification type, and sets ShowNotification on that same
 * object. For some types it re-sends the object on "receiveNotification". The lifecycle overrides
 * maintain a static background flag and reset the auto-check state on every start and resume.
 */
using DLToolkit.Forms.Controls;
using es.talsaro.pgamobile.v2.core;
using es.talsaro.pgamobile.v2.core.dto;
using es.talsaro.pgamobile.v2.ui;
using System;
using es.talsaro.utils.debug;
using Xamarin.Essentials;
using Xamarin.Forms;
using es.talsaro.utils.dataaccess;

namespace dranonix
{
    public partial class App : Xamarin.Forms.Application
    {
        /// <summary>
        /// Starts true and is cleared at the end of the constructor, so it reads as background
        /// until the first page exists. OnSleep sets it and OnStart/OnResume clear it.
        /// </summary>
        public static bool IsInBackground { get; private set; } = true;
        /// <summary>
        /// Reset to AskUser on every start and resume.
        /// </summary>
        internal static EAutoCheckOnlineState AutoCheckAppointmentsOnLine { get; set; } = EAutoCheckOnlineState.AskUser;

        public static IDBConnector DBConnector = null;

        public App(DTOPushParameters push_paramters = null)
        {
            InitializeComponent();
            
            FlowListView.Init();

            MessagingCenter.Subscribe<DTOEmpty>(this, "refreshAppointmentsList", async (b) =>
            {

            });
            
            MessagingCenter.Subscribe<DTOPushParameters>(this, "proxyNotification", async (p) =>
            {
                var msg = p;

                // New messages, new notifications and designated appointments first add one to the
                // stored notification count for that provider and remote appointment. A failure is
                // only logged, and the type-specific handling below still runs.
                if ((msg.Type == ENotificationType.NewMessage) || (msg.Type == ENotificationType.NewNotification) || (msg.Type == ENotificationType.DesignatedAppointment))
                {
                    var x = new Appointments();                    
                    var _not = new DTONotification() { Type = msg.Type, IDRemote= msg.IDRemote, UIDPRovider = msg.UIDprovider, Count = 1};
                    try
                    {
                        await x.incrementNotificationsCountAsync(_not);
                    }
                    catch (Exception ex)
                    {
                        await Log.WriteAsync(ETypeLog.Error, GetType().Name, "Ha ocurrido un error al actualizar las notificaciones de la cita: " + ex.Message, true);
                    }
                }

                if ((msg.Type == ENotificationType.NewNotification) || (msg.Type == ENotificationType.DesignatedAppointment))
                {
                    // Flags the options so the user is prompted to sync manually. The Options
                    // instance is disposed as soon as the flag is set.
                    using (var o = new Options())
                    {
                        o.PromptDoManualSync = true;
                    }
                }

                // This chain decides ShowNotification for the push. Any type not matched here ends
                // with it false.
                if (msg.Type == ENotificationType.ProcessMessage)
                {
                    msg.ShowNotification = false;
                }
                else if (msg.Type == ENotificationType.NewProvider)
                {
                    msg.ShowNotification = true;

                    try
                    {
                        var p_dm = new Providers();
                        // Endpoints are refreshed first, then that provider's parameters are
                        // downloaded. An exception from either is logged and ShowNotification
                        // stays true.
                        await p_dm.downloadUpdateEndpoints(null);
                        var u_dm = new Users(null);
                        await u_dm.downloadParametersFromProviderAsync(msg.UIDprovider);
                    }
                    catch (Exception ex)
                    {
                        await Log.WriteAsync(ETypeLog.Error, "proxyNotification.NewProvider", ex.Message, true);
                    }
                }
                else if (msg.Type == ENotificationType.NewNotification)
                {
                    msg.ShowNotification = true;

                    MessagingCenter.Send(msg, "receiveNotification");
                }
                else if (msg.Type == ENotificationType.NewMessage)
                {
                    var _ba = new Appointments();
                    // The appointment is marked as needing an update before listeners on
                    // "receiveNotification" get the message. Those listeners see the object before
                    // ShowNotification is set true below.
                    await _ba.SetRequireUpdate(msg.UIDprovider, msg.IDRemote, true);

                    MessagingCenter.Send(msg, "receiveNotification");

                    msg.ShowNotification = true;
                }
                else if (msg.Type == ENotificationType.ClosedSession)
                {
                    msg.ShowNotification = true;
                    
                    // Replacing MainPage is a UI change, so it is marshalled to the main thread.
                    // The new init page is told to remove tokens.
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        MainPage = new Xamarin.Forms.NavigationPage(new PageInit() { PushParamters = PushParamters, RemoveTokens = true});
                    });
                }
                else if (msg.Type == ENotificationType.DesignatedAppointment)
                {
                    // Only positive remote ids are handled. An unassign-request detail is saved
                    // locally, and on failure the exception is swallowed, the notification is
                    // hidden and nothing is sent.
                    if (msg.IDRemote> 0)
                    {
                        var x = new Appointments();                        
                        try
                        {
                            await x.grabMessage(new DTOAppointment() { UIDProvider = msg.UIDprovider, IDRemote = msg.IDRemote }, new DTOAppointmentDetail() { Type = EAppointmentDetailType.RequestToUnassignAppointment }, EGrabType.JustSave);
                            msg.ShowNotification= true;
                            MessagingCenter.Send(msg, "receiveNotification");
                        }
                        catch
                        {
                            msg.ShowNotification = false;
                        }
                    }
                }
                else if (msg.Type == ENotificationType.BroadcastMessage)
                {
                    var bm = new BroadcastMessages();
                    // Stored as unread with the current local time.
                    await bm.add(new DTOBroadcastMessage() { Date = DateTime.Now, Read = false, Message = msg.Message });
                    msg.ShowNotification = true;
                }
                else
                {
                    msg.ShowNotification = false;
                }

            });

            using (var o = new Options())
            {
                // This only turns keep-screen-on on; it is never turned off here.
                if (o.KeepScreenOn)
                {
                    DeviceDisplay.KeepScreenOn = true;
                }
            }

            // The parameters reach only the first page and are then cleared, so later reads of
            // PushParamters, such as in the closed-session branch, get null unless it is set
            // again.
            PushParamters = push_paramters;
            MainPage = new Xamarin.Forms.NavigationPage(new PageInit()  { PushParamters = PushParamters});
            PushParamters = null;

            IsInBackground = false;
        }

        public DTOPushParameters PushParamters { get; set; }

        protected override void OnStart()
        {
            IsInBackground = false;
            AutoCheckAppointmentsOnLine = EAutoCheckOnlineState.AskUser;
        }

        protected override void OnSleep()
        {
            IsInBackground = true;
        }

        protected override void OnResume()
        {
            IsInBackground = false;
            AutoCheckAppointmentsOnLine = EAutoCheckOnlineState.AskUser;
        }
    }
}
