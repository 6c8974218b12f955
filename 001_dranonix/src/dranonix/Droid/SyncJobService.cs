/*
 * A scheduled job service that syncs appointments in the background each time a job starts. When
 * the sync reports new appointments it posts an alert, and it then posts a low-priority, ongoing
 * status notification showing the task log. Its cancel token uses the same storage path and name,
 * SYNC, as SyncService's, and the sync runs only when TakeControl succeeds. OnStopJob releases
 * control while the token does not report finished. OnCreate makes the default-importance alert
 * channel, while the status notification targets the status channel that
 * SendPendingMessagesService creates.
 */
using System;
using System.Threading.Tasks;

using Android.App;
using Android.App.Job;
using Android.Content;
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
    [Service(Name = "es.talsaro.pgamobile.x2.Android.SyncJobService", Permission = "android.permission.BIND_JOB_SERVICE")]
    class SyncJobService : JobService
    {
        /// <summary>
        /// Set only when new appointments are found, and replaced on each such run.
        /// </summary>
        NotificationCompat.Builder StatusNotificationBuilder;
        NotificationManager StatusNotificationManager;

        CancelToken cancelToken;
        public override void OnCreate()
        {
            base.OnCreate();

            CreateNotificationChannel();

            FileHelper hf = new FileHelper();
            // Same path and name as in SyncService.
            cancelToken = new CancelToken(hf.getDataStoragePath(), "SYNC");
        }

        public override bool OnStartJob(JobParameters @params)
        {
            Intent intentForBackgroundServiceTask = new Intent(this, typeof(MainActivity));
            PendingIntent pendingIntentForBackgroundServiceTask = PendingIntent.GetActivity(this, 0, intentForBackgroundServiceTask, PendingIntentFlags.Immutable);

            NotificationCompat.Builder notification_builder =
             new NotificationCompat.Builder(this, "es.talsaro.pgamobile.x2.Android.Status")
                .SetContentTitle("Estado")
                .SetContentText("")
                .SetSmallIcon(Resource.Drawable.icon)
                .SetPriority(NotificationCompat.PriorityLow)
                .SetContentIntent(pendingIntentForBackgroundServiceTask)
                .SetOngoing(true);

            // Runs off the calling thread, so OnStartJob can return at once; the finally block
            // reports the job done.
            Task.Run(async () =>
            {
                try
                {
                    cancelToken.Renew();
                    // When control is not taken nothing runs, but the job is still finished in the
                    // finally block.
                    if (await cancelToken.TakeControl())
                    {
                        try
                        {
                            FetchAndFill helper = new FetchAndFill();
                            DTOFetchAndFillStats stats = new DTOFetchAndFillStats();

                            // Pending messages are not sent here, and the token itself is passed
                            // as the options' Cancellation.
                            await helper.SynchronizeAsync(new DTOFetchAndFillOptions { Cancellation = cancelToken, NotFetchCompleteSync = true, SendPendingMessages = false }, stats);
                            // Example: NewAppointments of 3 posts the alert, while 0 goes straight
                            // to the status update.
                            if (stats.NewAppointments > 0)
                            {
                                StatusNotificationBuilder = new NotificationCompat.Builder(this, "es.talsaro.pgamobile.x2.Android")
                                    .SetContentTitle("Notificación de PGAMobile")
                                    .SetContentText("Revise PGAMobile, sus citas han cambiado")
                                    .SetAutoCancel(true)
                                    .SetSmallIcon(Resource.Drawable.icon);

                                Notification notification = StatusNotificationBuilder.Build();
                                StatusNotificationManager = GetSystemService(Context.NotificationService) as NotificationManager;
                                // Posted under FirebaseMessaging.NOTIFICATION_ID, so it replaces
                                // any notification shown with that id; auto-cancel dismisses it
                                // when tapped.
                                StatusNotificationManager.Notify(FirebaseMessaging.NOTIFICATION_ID, notification);
                            }

                            // Reached whether or not new appointments were found.
                            TasksLauncher.UpdateListTask(TasksLauncher.TASK_SYNC);
                            NotificationManager mNotificationManager = GetSystemService(Context.NotificationService) as NotificationManager;
                            notification_builder.SetContentText(TasksLauncher.GetTaskLogs());
                            mNotificationManager.Notify(TasksLauncher.JOB_TASK_LAUNCHER_NOTIFICATION_ID, notification_builder.Build());
                        }
                        catch (Exception)
                        {
                            // Any exception from the sync or the notifications is swallowed after
                            // control is released, and the outer finally still finishes the job.
                            await cancelToken.RemoveControl();
                        }
                    }
                }
                finally
                {
                    // Called with false, so no reschedule is asked for. This runs even when the
                    // sync throws.
                    JobFinished(@params, false);
                }
            });
            // True means the job keeps running after this returns, until JobFinished is called.
            return true;
        }

        public override bool OnStopJob(JobParameters @params)
        {
            // When the token reports finished, false tells the scheduler not to reschedule.
            if (cancelToken.Finished)
                return false;

            // Control is released on a background task that is not awaited, and true asks the
            // scheduler to reschedule the job.
            Task.Run(async () =>
            {
                await cancelToken.RemoveControl();
            });
            return true;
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

            // The alert channel that the new-appointments notification targets, at default
            // importance, separate from the low-importance status channel.
            var name = "es.talsaro.pgamobile.x2.Android";
            var description = "PGAMobile Status";
            var channel = new NotificationChannel("es.talsaro.pgamobile.x2.Android", name, NotificationImportance.Default)
            {
                Description = description
            };

            var notificationManager = (NotificationManager)GetSystemService(Context.NotificationService);
            notificationManager.CreateNotificationChannel(channel);
        }

    }
}
