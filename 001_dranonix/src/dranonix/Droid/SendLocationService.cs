using Android.App;
using Android.OS;
using Android.Content;
using System;
using Android.Runtime;
using System.Threading.Tasks;

namespace dranonix.Droid
{
    /// <summary>
    /// Started service that sends stored locations once per start command and ignores network
    /// errors.
    /// </summary>
    class SendLocationService : Service
    {
        SendLocationServiceBinder binder;

        public override void OnCreate()
        {
            base.OnCreate();
        }

        public override IBinder OnBind(Intent intent)
        {
            binder = new SendLocationServiceBinder(this);
            return binder;   
        }
        
        [return: GeneratedEnum]
        public override StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId)
        {

            Task.Run(async () =>
            {

                try { 
                    TasksLauncher TaskL = new TasksLauncher();
                    await TaskL.SendLocationsAsync();
                }
                catch (System.Net.WebException)
                {
                }
            }).Wait();

            // NotSticky means the system does not restart it after it is killed; the next start
            // command sends again.
            return StartCommandResult.NotSticky;
        }
    }


    class SendLocationServiceBinder : Binder
    {
        private SendLocationService service;

        public SendLocationServiceBinder(SendLocationService s)
        {
            this.service = s;
        }
    }
}
