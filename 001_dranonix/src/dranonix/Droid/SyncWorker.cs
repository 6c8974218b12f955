/*
 * WorkManager worker that runs one synchronisation pass. The constructor ensures the primary
 * channel exists and builds a CancelToken from the data storage path and the name SYNC. DoWork
 * blocks on an async task that takes the token's control, runs FetchAndFill.SynchronizeAsync
 * without sending pending messages, and raises an alert when new or unassigned appointments were
 * found. It then records the run in TasksLauncher and refreshes the status notification. DoWork
 * reports success once the task completes, including when control was not taken.
 */
using System.Threading.Tasks;

using AndroidX.Work;
using AndroidX.Core.App;
using Android.Content;
using Android.App;
using Android.OS;

using es.talsaro.pgamobile.v2.core.dto;
using es.talsaro.pgamobile.v2.core;
using es.talsaro.utils.app;
using es.talsaro.pgamobile.v2.Droid.dependency;

namespace dranonix.Droid
{
    internal class SyncWorker : Worker
    {
        /// <summary>
        /// A new token is built for each worker instance, since WorkManager constructs the worker
        /// per run.
        /// </summary>
        CancelToken cancelToken = null;
        public SyncWorker(Context context, WorkerParameters workerParams) : base(context, workerParams) 
        {
            CreateNotificationChannel();
            FileHelper fileHelper = new FileHelper();
            cancelToken = new CancelToken(fileHelper.getDataStoragePath(), "SYNC");
        }
        /// <summary>
        /// Reassigned each time an appointment alert is raised; they hold nothing between runs.
        /// </summary>
        NotificationCompat.Builder StatusNotificationBuilder;
        NotificationManager StatusNotificationManager;

        public override ListenableWorker.Result DoWork()
        {
            var intent = new Intent(ApplicationContext, typeof(MainActivity));

            var pendingIntent = PendingIntent.GetActivity(ApplicationContext, 0, intent, PendingIntentFlags.Immutable);

            // The status notification goes to STATUS_CHANNEL_ID, which this class does not create;
            // MainActivity and SendPendingMessagesJobService create it.
            var notification_builder = new NotificationCompat.Builder(ApplicationContext, MainActivity.STATUS_CHANNEL_ID)
                                    .SetContentTitle("Estado")
                                    .SetContentText("")
                                    .SetSmallIcon(Resource.Drawable.icon)
                                    .SetPriority((int)NotificationPriority.Low)
                                    .SetContentIntent(pendingIntent)
                                    .SetOngoing(true);

            // Wait keeps DoWork from returning until the sync ends, because a Worker's work counts
            // as done when DoWork returns. An exception inside surfaces from Wait as an
            // AggregateException and escapes DoWork instead of reaching InvokeSuccess.
            Task.Run(async () =>
            {
                cancelToken.Renew();
                bool taken = await cancelToken.TakeControl();

                if (taken)
                {
                    // Performing the sync

                    var fetchAndFill = new FetchAndFill();
                    var stats = new DTOFetchAndFillStats();

                    // SendPendingMessages is false, so this pass sends nothing; the send-pending
                    // requests in TasksLauncher handle sending.
                    await fetchAndFill.SynchronizeAsync(
                            new DTOFetchAndFillOptions() { Cancellation = cancelToken, NotFetchCompleteSync = true, SendPendingMessages = false },
                            stats);

                    // Either counter above zero triggers the alert. For example, NewAppointments 0
                    // with UnassignedAppointments 2 still notifies.
                    if (stats.NewAppointments > 0 || stats.UnassignedAppointments > 0)
                    {
                        StatusNotificationBuilder = new NotificationCompat.Builder(ApplicationContext, MainActivity.PRIMARY_CHANNEL_ID)
                            .SetContentTitle("Notificación de PGAMobile")
                            .SetContentText("Revise PGAMobile, sus citas han cambiado")
                            .SetAutoCancel(true)
                            .SetSmallIcon(Resource.Drawable.icon);

                        var notification = StatusNotificationBuilder.Build();
                        StatusNotificationManager = ApplicationContext.GetSystemService(Service.NotificationService) as NotificationManager;
                        // Posting under FirebaseMessaging.NOTIFICATION_ID replaces any
                        // notification already shown with that ID instead of stacking a second
                        // one.
                        StatusNotificationManager.Notify(FirebaseMessaging.NOTIFICATION_ID, notification);
                    }

                    TasksLauncher.UpdateListTask(TasksLauncher.TASK_SYNC);

                    var notificationManager = ApplicationContext.GetSystemService(Context.NotificationService) as NotificationManager;
                    notification_builder.SetContentText(TasksLauncher.GetTaskLogs());
                    // Same ID as SendPendingMessagesJobService, so the latest run of either
                    // updates the one status notification.
                    notificationManager.Notify(TasksLauncher.JOB_TASK_LAUNCHER_NOTIFICATION_ID, notification_builder.Build());
                }

            })
            .Wait();

            return ListenableWorker.Result.InvokeSuccess();
        }

        private void CreateNotificationChannel()
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
            {
                return;
            }

            var name = MainActivity.PRIMARY_CHANNEL_ID;
            var description = "PGAMobile Status";
            // Default importance, matching MainActivity's primary channel, which uses the same ID.
            var channel = new NotificationChannel(MainActivity.PRIMARY_CHANNEL_ID, name, NotificationImportance.Default)
            {
                Description = description
            };
            var notificationManager = (NotificationManager)ApplicationContext.GetSystemService(Service.NotificationService);
            notificationManager.CreateNotificationChannel(channel);
        }
    }
}
