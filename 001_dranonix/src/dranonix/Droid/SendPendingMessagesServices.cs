using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using es.talsaro.pgamobile.v2.core;
using es.talsaro.pgamobile.v2.dataaccess;
using es.talsaro.pgamobile.v2.dataaccess.dao;
using es.talsaro.pgamobile.v2.Droid.dependency;
using es.talsaro.utils.app;
using Xamarin.Forms;

namespace dranonix.Droid
{
    /// <summary>
    /// Started service that sends stored messages like the worker and also raises "TasksUpdated" so
    /// listeners can refresh. It uses the same "SEND_PENDING_JOBS" key as the worker.
    /// </summary>
    internal class SendPendingMessagesService : Service
    {
        IBinder binder;

        public override IBinder OnBind(Intent intent)
        {
            binder = new SendPendingMessagesServiceBinder(this);
            return binder;
        }


        [return: GeneratedEnum]
        public override StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId)
        {
            Task.Run(async () => {

                FileHelper fHelper = new FileHelper();
                CancelToken cancelToken = new CancelToken(fHelper.getDataStoragePath(), "SEND_PENDING_JOBS");
                Appointments ahelper = new Appointments();
                try
                {                    
                    cancelToken.Renew();
                    if ( await cancelToken.TakeControl() )
                    {
                        if ( await ahelper.ExistsStoredMessagesToSendV2() )
                        {
                            await ahelper.sendStoredMessagesAsync(cancelToken);
                            TasksLauncher.UpdateListTask(TasksLauncher.TASK_SYNC_ALL_PENDING);
                            MessagingCenter.Send(es.talsaro.utils.dataaccess.EmptyArgs.instance, "TasksUpdated");
                        }
                    }
                }
                catch (System.Net.WebException)
                {
                }
            });



            // Sticky lets the system restart the service after it is killed.
            return StartCommandResult.Sticky;
        }

    }

    internal class SendPendingMessagesServiceBinder : Binder
    {
        SendPendingMessagesService Service { get; set; }

        public SendPendingMessagesServiceBinder(SendPendingMessagesService service)
        {
            this.Service = service;
        }
    }
}
