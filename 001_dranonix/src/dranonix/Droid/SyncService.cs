/*
 * A started Android service that cannot be bound and that, on each start command, runs the same
 * appointment sync as SyncJobService, posting an alert when new appointments arrive. Its cancel
 * token is built from the data storage path and the name SYNC, as in the job service, and the sync
 * runs only when TakeControl succeeds. OnCreate creates the alert channel before any notification
 * can be posted. On destroy, control is released if the token does not report finished.
 */
using System;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using AndroidX.Core.App;
using AndroidX.Core.Content;
using es.talsaro.pgamobile.v2.core;
using es.talsaro.pgamobile.v2.core.dto;
using es.talsaro.pgamobile.v2.Droid.dependency;
using es.talsaro.utils.app;

namespace dranonix.Droid
{
    [Service]
    class SyncService : Service
    {
        CancelToken cancelToken;

        NotificationCompat.Builder StatusNotificationBuilder;
        NotificationManager StatusNotificationManager;

        public override IBinder OnBind(Intent intent)
        {
            // Returning null means clients cannot bind; the service can only be started.
            return null;
        }


        public override void OnCreate()
        {
            base.OnCreate();
            FileHelper hf = new FileHelper();
            cancelToken = new CancelToken(hf.getDataStoragePath(), "SYNC");

            CreateNotificationStatusChannel();
        }
        /// <summary>
        /// The sync runs on a background task so the main thread is not blocked while it runs.
        /// </summary>
        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            Task.Run(async () =>
            {
                cancelToken.Renew();
                // When control is not taken, this start command does nothing.
                if (await cancelToken.TakeControl())
                {
                    FetchAndFill helper = new FetchAndFill();

                    DTOFetchAndFillStats stats = new DTOFetchAndFillStats();

                    // Same options as SyncJobService, so pending messages are not sent here.
                    await helper.SynchronizeAsync(new DTOFetchAndFillOptions { Cancellation = cancelToken, NotFetchCompleteSync = true, SendPendingMessages = false }, stats);
                    // Example: NewAppointments of 1 or more posts the alert, while 0 posts
                    // nothing; this service has no status notification.
                    if (stats.NewAppointments > 0)
                    {
                        StatusNotificationBuilder = new NotificationCompat.Builder(this, "es.talsaro.pgamobile.x2.Android")
                            .SetContentTitle("Revise el estado de PGA Mobile")
                            .SetContentText("Tiene nuevas citas")
                            .SetAutoCancel(true)
                            .SetSmallIcon(Resource.Drawable.icon);

                        Notification notification = StatusNotificationBuilder.Build();
                        StatusNotificationManager = GetSystemService(NotificationService) as NotificationManager;
                        // Fixed id 1: a later alert replaces an earlier one still shown. Its title
                        // and text differ from the job service's alert.
                        StatusNotificationManager.Notify(1, notification);
                    }
                }
            });

            // NotSticky: the system does not recreate the service after killing it, so the sync
            // does not rerun by itself.
            return StartCommandResult.NotSticky;
        }

        public override void OnDestroy()
        {
            // Control is released only when the sync has not finished. The release is not awaited,
            // so OnDestroy returns at once.
            if (!cancelToken.Finished)
            {
                Task.Run(async () =>
                {
                    await cancelToken.RemoveControl();
                });
            }

            base.OnDestroy();
        }

        void CreateNotificationStatusChannel()
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
            {
                // Notification channels are new in API 26 (and not a part of the
                // support library). There is no need to create a notification
                // channel on older versions of Android.
                return;
            }

            // Same id and importance as the SyncJobService channel, so both alerts go to one
            // channel.
            var name = "es.talsaro.pgamobile.x2.Android";
            var description = "PGAMobile Status";
            var channel = new NotificationChannel("es.talsaro.pgamobile.x2.Android", name, NotificationImportance.Default)
            {
                Description = description
            };

            var notificationManager = (NotificationManager)GetSystemService(NotificationService);
            notificationManager.CreateNotificationChannel(channel);
        }
    }
}
