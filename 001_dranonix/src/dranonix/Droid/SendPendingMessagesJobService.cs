/*
 * JobScheduler service that sends stored messages in the background. OnCreate builds a CancelToken
 * from the data storage path and the name SEND_PENDING_JOBS, and ensures the status channel
 * exists. OnStartJob sends on a worker thread once the token's control is taken, then records the
 * run in TasksLauncher and refreshes the status notification. OnStopJob releases control when the
 * system stops the job before the token reports it has finished.
 */
using System;

using Android.App;
using Android.App.Job;
using Android.Content;
using Android.OS;
using Android.Util;
using AndroidX.Core.App;

using es.talsaro.pgamobile.v2.core;
using System.Threading.Tasks;
using es.talsaro.pgamobile.v2.core.dto;
using es.talsaro.utils.app;
using es.talsaro.pgamobile.v2.Droid.dependency;

namespace dranonix.Droid
{
    /// <summary>
    /// The fixed Java name lets the job be scheduled by component name. BIND_JOB_SERVICE limits
    /// binding to the system job scheduler.
    /// </summary>
    [Service(Name = "es.talsaro.pgamobile.x2.Android.SendPendingMessagesJobService",
         Permission = "android.permission.BIND_JOB_SERVICE")]
    class SendPendingMessagesJobService : JobService
    {
        /// <summary>
        /// Created in OnCreate and shared by the task started in OnStartJob and by OnStopJob.
        /// </summary>
        CancelToken cancelToken = null;
        public override void OnCreate()
        {
            base.OnCreate();

            FileHelper fileHelper = new FileHelper();
            cancelToken = new CancelToken(fileHelper.getDataStoragePath(), "SEND_PENDING_JOBS");
            // create the notification channel
            CreateNotificationChannel();
        }

        /// <summary>
        /// Returning true tells JobScheduler the work continues on another thread until JobFinished
        /// is called.
        /// </summary>
        public override bool OnStartJob(JobParameters @params)
        {

            var intent = new Intent(this, typeof(MainActivity));

            // Android 12 and later require a PendingIntent to declare its mutability; Immutable
            // satisfies that.
            var pendingIntent = PendingIntent.GetActivity(this, 0, intent, PendingIntentFlags.Immutable);

            var notification_builder = new NotificationCompat.Builder(this, MainActivity.STATUS_CHANNEL_ID)
                                    .SetContentTitle("Estado")
                                    .SetContentText("")
                                    .SetSmallIcon(Resource.Drawable.icon)
                                    .SetPriority((int)NotificationPriority.Low)
                                    .SetContentIntent(pendingIntent)
                                    .SetOngoing(true);

            Task.Run(async () =>
            {
                var ahelper = new Appointments();

                cancelToken.Renew();
                bool taken = await cancelToken.TakeControl();

                // When control is not taken, nothing is sent, recorded or notified, but the job is
                // still finished below.
                if (taken)
                {
                    try
                    {
                        if (await ahelper.ExistsStoredMessagesToSendV2())
                            await ahelper.sendStoredMessagesAsync(cancelToken);
                    }
                    catch { }

                    // The run is recorded even when sending threw, because the catch above
                    // swallows the error.
                    TasksLauncher.UpdateListTask(TasksLauncher.TASK_SYNC_ALL_PENDING);

                    var notificationManager = GetSystemService(NotificationService) as NotificationManager;
                    notification_builder.SetContentText(TasksLauncher.GetTaskLogs());
                    // Uses the notification ID shared with SyncWorker, so both update one ongoing
                    // status notification rather than adding new ones.
                    notificationManager.Notify(TasksLauncher.JOB_TASK_LAUNCHER_NOTIFICATION_ID, notification_builder.Build());
                }
                    
                // Passing false tells JobScheduler not to reschedule this run.
                JobFinished(@params, false);
            });

            return true;
        }

        /// <summary>
        /// Returns false, asking for no reschedule, once the token reports finished. Otherwise it
        /// releases control in the background and returns true so the system reschedules the job.
        /// </summary>
        public override bool OnStopJob(JobParameters @params)
        {
            if (cancelToken.Finished)
                return false;

            Task.Run(async () =>
            {
                await cancelToken.RemoveControl();
            });

            return true;
        }

        private void CreateNotificationChannel()
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
                return;

            string name = MainActivity.STATUS_CHANNEL_ID;
            string description = "PGAMobile Status";
            var channel = new NotificationChannel(MainActivity.STATUS_CHANNEL_ID, name, NotificationImportance.Low)
            {
                Description = description
            };
            var notificationManager = (NotificationManager)GetSystemService(Service.NotificationService);
            notificationManager.CreateNotificationChannel(channel);
        }
    }
}
