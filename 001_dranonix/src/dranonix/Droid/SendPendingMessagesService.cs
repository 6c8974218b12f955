/*
 * A started Android service that sends locally stored pending messages in the background and then
 * posts a low-priority, ongoing status notification that shows the task log. OnCreate builds a
 * file-backed cancel token named SEND_PENDING_JOBS and creates the status channel, which must
 * exist before the notification is posted on API 26 and later. Each start command renews the token
 * and carries on only when TakeControl succeeds. The service asks the system to restart it after
 * it is killed.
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
    class SendPendingMessagesService : Service
    {
        /// <summary>
        /// Created once in OnCreate and shared by every start command; it is also handed to
        /// sendStoredMessagesAsync.
        /// </summary>
        CancelToken cancelToken;
        SendPendingMessagesServiceBinder Binder { get; set; }
        public override IBinder OnBind(Intent intent)
        {
            Binder = new SendPendingMessagesServiceBinder(this);
            return Binder;
        }

        public override bool OnUnbind(Intent intent)
        {
            return base.OnUnbind(intent);
        }

        public override void OnCreate()
        {
            base.OnCreate();
            FileHelper hf = new FileHelper();
            // Built from the data storage path and the name SEND_PENDING_JOBS, while
            // SyncJobService and SyncService use SYNC, so this token is separate from theirs.
            cancelToken = new CancelToken(hf.getDataStoragePath(), "SEND_PENDING_JOBS");
            CreateNotificationChannel();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            // Tapping the notification opens MainActivity through an immutable pending intent with
            // request code 0.
            Intent intentForBackgroundServiceTask = new Intent(this, typeof(MainActivity));
            PendingIntent pendingIntentForBackgroundServiceTask = PendingIntent.GetActivity(this, 0, intentForBackgroundServiceTask, PendingIntentFlags.Immutable);

            // Targets the status channel made in CreateNotificationChannel and starts with empty
            // text. It is ongoing, so the user cannot swipe it away.
            NotificationCompat.Builder notification_builder =
             new NotificationCompat.Builder(this, "es.talsaro.pgamobile.x2.Android.Status")
                .SetContentTitle("Estado")
                .SetContentText("")
                .SetSmallIcon(Resource.Drawable.icon)
                .SetPriority(NotificationCompat.PriorityLow)
                .SetContentIntent(pendingIntentForBackgroundServiceTask)
                .SetOngoing(true);

            // The builder is captured here, and its text is filled in only after the send.
            Task.Run(async () =>
            {
                cancelToken.Renew();
                // When control is not taken, nothing is sent and no notification is posted.
                if (await cancelToken.TakeControl())
                {
                    Appointments ahelper = new Appointments();
                    // The send is skipped when no stored messages exist, but the task list and
                    // notification are still updated.
                    if (await ahelper.ExistsStoredMessagesToSendV2())
                    {
                        await ahelper.sendStoredMessagesAsync(cancelToken);
                    }

                    // TASK_SYNC_ALL_PENDING is passed to UpdateListTask before the task logs are
                    // read into the notification text.
                    TasksLauncher.UpdateListTask(TasksLauncher.TASK_SYNC_ALL_PENDING);
                    NotificationManager mNotificationManager = (NotificationManager)GetSystemService(Context.NotificationService);
                    notification_builder.SetContentText(TasksLauncher.GetTaskLogs());
                    // Posting under the launcher's shared notification id replaces any status
                    // notification already shown with that id, including the one SyncJobService
                    // posts.
                    mNotificationManager.Notify(TasksLauncher.JOB_TASK_LAUNCHER_NOTIFICATION_ID, notification_builder.Build());
                }
            });

            // Sticky: the system may recreate the service after killing it and call OnStartCommand
            // again with a null intent.
            return StartCommandResult.Sticky;
        }

        void CreateNotificationChannel()
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
            {
                // Notification channels are new in API 26 (and not a part of the
                // support library). There is no need to create a notification
                // channel on older versions of Android.
                return;
            }

            // The channel id matches the one the status builder uses, and low importance means it
            // shows without sound.
            var name = "es.talsaro.pgamobile.x2.Android.Status";
            var description = "PGAMobile Status";
            var channel = new NotificationChannel("es.talsaro.pgamobile.x2.Android.Status", name, NotificationImportance.Low)
            {
                Description = description
            };

            var notificationManager = (NotificationManager)GetSystemService(Context.NotificationService);
            notificationManager.CreateNotificationChannel(channel);
        }

    }
}
