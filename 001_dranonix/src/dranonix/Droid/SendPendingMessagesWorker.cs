using System;
using System.Threading.Tasks;
using Android.Content;
using AndroidX.Core.App;
using AndroidX.Work;
using AndroidOS = Android.OS;
using es.talsaro.utils.app;
using es.talsaro.pgamobile.v2.core;
using AndroidApp = Android.App;
using es.talsaro.pgamobile.v2.Droid.dependency;

namespace dranonix.Droid
{
    /// <summary>
    /// WorkManager worker that sends stored messages once per run. It always reports success, so
    /// failures never cause a WorkManager retry.
    /// </summary>
    public class SendPendingMessagesWorker : Worker
    {
        private CancelToken cancelToken;
        AndroidX.Core.App.NotificationCompat.Builder StatusNotificationBuilder;
        AndroidApp.NotificationManager StatusNotificationManager;


        public SendPendingMessagesWorker(Context context, WorkerParameters workerParams) : base(context, workerParams)
        {
            FileHelper fHelper = new FileHelper();
            cancelToken = new CancelToken(fHelper.getDataStoragePath(), "SEND_PENDING_JOBS");
            // The channel must exist before DoWork posts to it. Creating an existing channel again
            // does not duplicate it.
            CreateNotificationChannel();
        }

        public override ListenableWorker.Result DoWork()
        {
            Intent notificationIntent = new Intent(ApplicationContext, typeof(MainActivity));
            AndroidApp.PendingIntent pendingIntent = AndroidApp.PendingIntent.GetActivity(ApplicationContext, 0, notificationIntent, AndroidApp.PendingIntentFlags.Immutable);

            var notification_builder = new NotificationCompat.Builder(ApplicationContext, "es.talsaro.pgamobile.x2.Android.Status")
                .SetContentTitle("Estado")
                .SetContentText("")
                .SetSmallIcon(Resource.Drawable.icon1)
                .SetPriority(NotificationCompat.PriorityLow)
                .SetContentIntent(pendingIntent)
                .SetOngoing(true);

            // DoWork runs on a WorkManager background thread, and Wait keeps this synchronous
            // Worker alive until the send ends.
            Task.Run( async () =>
            {               

                Appointments ahelper = new Appointments();
                cancelToken.Renew();
                if( await cancelToken.TakeControl() )
                {
                    try{
                        if (await ahelper.ExistsStoredMessagesToSendV2())
                        {
                            await ahelper.sendStoredMessagesAsync(cancelToken);
                            TasksLauncher.UpdateListTask(TasksLauncher.TASK_SYNC_ALL_PENDING);

                            AndroidApp.NotificationManager NotificationManager = ApplicationContext.GetSystemService(Context.NotificationService) as AndroidApp.NotificationManager;
                            notification_builder.SetContentText(TasksLauncher.GetTaskLogs());
                            // Posted only when messages were actually sent; the text is the task
                            // log.
                            NotificationManager.Notify(TasksLauncher.JOB_TASK_LAUNCHER_NOTIFICATION_ID, notification_builder.Build());
                        }
                    }
                    catch
                    {
                    }
                }
            }).Wait();

            

            return ListenableWorker.Result.InvokeSuccess();
        }

        void CreateNotificationChannel()
        {

            // Notification channels exist only from API 26.
            if (AndroidOS.Build.VERSION.SdkInt < AndroidOS.BuildVersionCodes.O)
            {
                // Notification channels are not supported because the OS is too old
                return;
            }
            string name = "es.talsaro.pgamobile.x2.Android.Status";
            string description = "PGAMobile Status";
            AndroidApp.NotificationChannel channel = new AndroidApp.NotificationChannel("es.talsaro.pgamobile.x2.Android.Status", name, AndroidApp.NotificationImportance.Low)
            {
                Description = description
            };
            AndroidApp.NotificationManager manager = ApplicationContext.GetSystemService(
                Context.NotificationService) as AndroidApp.NotificationManager;
            manager.CreateNotificationChannel(channel);
        }
    }
}
