/*
 * A started and bindable Android service that, on each start command, reads the locally stored
 * active providers and sends the location to each of them in turn. The sending runs on a
 * background task, and binding returns a binder that wraps this service. Unbind and destroy only
 * log before handing off to the base class.
 */
using System;
using System.Collections.Generic;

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
using System.Threading.Tasks;

namespace dranonix.Droid
{
    [Service]
    class SendLocationService : Service
    {
        SendLocationServiceBinder Binder { get; set; }
        public override void OnCreate()
        {
            base.OnCreate();
        }

        public override IBinder OnBind(Intent intent)
        {
            // A new binder is made on every bind and replaces the one stored before.
            Binder = new SendLocationServiceBinder(this);
            return Binder;
        }


        public override bool OnUnbind(Intent intent)
        {
            Console.WriteLine("OnUnbind() Method called");
            return base.OnUnbind(intent);
        }

        public override void OnDestroy()
        {
            Console.WriteLine("OnDestroy() Method called");
            base.OnDestroy();
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            // The work runs off the calling thread; OnStartCommand returns without waiting for it
            // to finish.
            Task.Factory.StartNew(async () =>
            {
                Providers providersHelper = new Providers();
                Appointments ahelper = new Appointments();

                List<DTOProvider> providers = await providersHelper.getActiveEndpointsLocal();
                foreach (DTOProvider provider in providers)
                {
                    // A failure for one provider is swallowed, so the loop goes on to the next
                    // provider.
                    try
                    {
                        await ahelper.SendLocationToProvider(provider.Uid);
                    }
                    catch (Exception)
                    {
                    }
                }
            });

            // NotSticky: if the process is killed, the system does not recreate the service to
            // rerun the send.
            return StartCommandResult.NotSticky;
        }
    }
}
