using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using AndroidX.Core.App;
using es.talsaro.pgamobile.v2.core;
using es.talsaro.pgamobile.v2.core.dto;
using es.talsaro.pgamobile.v2.dataaccess;
using es.talsaro.pgamobile.v2.Droid.dependency;
using es.talsaro.utils.app;
using Xamarin.Forms;

namespace dranonix.Droid
{
    /// <summary>
    /// Foreground service that runs one appointment sync per start command and shows a low-priority
    /// status notification.
    /// </summary>
    [Service]
    class SyncForegroundService : Service
    {
        public const int SYNC_FOREGROUND_NOTIFICATION_ID = 10000;

        /// <summary>
        /// From Android 8, a background start must use StartForegroundService, and the service must
        /// then call StartForeground promptly.
        /// </summary>
        public static void StartForegroundServiceCompat(Context context, Bundle args = null)
        {
            Intent intent = new Intent(context, typeof(SyncForegroundService));
            if (args != null)
            {
                intent.PutExtras(args);
            }

            if (Build.VERSION.SdkInt >= BuildVersionCodes.O) {
                context.StartForegroundService(intent);
            }
            else
            {
                context.StartService(intent);
            }
        }

        private CancelToken CancelToken { get; set; }

        public override void OnCreate()
        {
            base.OnCreate();
            FileHelper fHelper = new FileHelper();
            // Keyed "SYNC", separate from the "SEND_PENDING_JOBS" key used by the send-pending
            // jobs.
            CancelToken = new CancelToken(fHelper.getDataStoragePath(), "SYNC");            
        }

        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        [return: GeneratedEnum]
        public override StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId)
        {

            Intent notificationIntent = new Intent(this, typeof(MainActivity));
            PendingIntent pendingIntent = PendingIntent.GetActivity(this, 0, notificationIntent, PendingIntentFlags.Immutable);

            var notification_builder = new NotificationCompat.Builder(this, "es.talsaro.pgamobile.x2.Android.Status")
                .SetContentTitle("Estado")
                .SetContentText("Reposo")
                .SetSmallIcon(Resource.Drawable.icon1)
                .SetPriority(NotificationCompat.PriorityLow)
                .SetContentIntent(pendingIntent)
                .SetOngoing(true);

            // Called before any work so the StartForegroundService deadline is met.
            StartForeground(SYNC_FOREGROUND_NOTIFICATION_ID, notification_builder.Build());


            // The continuation runs StopForeground only after the sync ends.
            Task.Run(async () =>
            {
                CancelToken.Renew();
                // When TakeControl returns false, nothing is synced and the text stays "Reposo".
                if (await CancelToken.TakeControl())
                {

                    NotificationManager StatusNotificationManager = GetSystemService(Context.NotificationService) as NotificationManager;

                    notification_builder.SetContentText("Sincronizando");
                    StatusNotificationManager.Notify(SYNC_FOREGROUND_NOTIFICATION_ID, notification_builder.Build());

                    FetchAndFill fetchAndFill = new FetchAndFill();
                    DTOFetchAndFillStats stats = new DTOFetchAndFillStats();

                    // Pending messages are left to the send-pending jobs.
                    await fetchAndFill.SynchronizeAsync(new DTOFetchAndFillOptions() { Cancellation = CancelToken,
                                                                               NotFetchCompleteSync = true,
                                                                               SendPendingMessages = false
                                                                               }, stats);

                    // Only new or unassigned appointments raise a user notification, through
                    // whatever subscribes to "sendFBNotification".
                    if (stats.NewAppointments > 0 || stats.UnassignedAppointments > 0)
                    {
                        DTONotificationStatus notification = new DTONotificationStatus() {Message = "Revise PGAMobile, sus citas han cambiado" };
                        MessagingCenter.Send(notification, "sendFBNotification");
                    }

                    notification_builder.SetContentText("Reposo");
                    StatusNotificationManager.Notify(SYNC_FOREGROUND_NOTIFICATION_ID, notification_builder.Build());
                }

            }).ContinueWith(t => StopForeground(true));

            // Sticky lets the system restart the service with a null intent, and the intent is
            // never read.
            return StartCommandResult.Sticky;

        }

    }
}
