using System;
using Android.App;
using Android.Content;
using Android.Media;
using AndroidX.Core.App;
using es.talsaro.pgamobile.v2.core;
using es.talsaro.pgamobile.v2.core.dto;
using es.talsaro.pgamobile.v2.dataaccess;
using Firebase.Messaging;
using Xamarin.Forms;

namespace dranonix.Droid
{
    /// <summary>
    /// Handles FCM data messages. The keys id_remote, uid_provider, message and type are required.
    /// A missing key throws KeyNotFoundException, and non-numeric id_remote or type throws
    /// FormatException.
    /// </summary>
    [Service(Exported = true), IntentFilter(new [] { "com.google.firebase.MESSAGING_EVENT" })]
    public class FirebaseMessaging : FirebaseMessagingService
    {
        internal static readonly int NOTIFICATION_ID = 1000;

        // Per-instance counter shown as the notification number; it is raised after each notify.
        int _count = 0;
        public override void OnCreate()
        {
            base.OnCreate();
            // Lets shared code raise a plain notification through "sendFBNotification" while this
            // service instance exists.
            MessagingCenter.Subscribe<DTONotificationStatus>(this, "sendFBNotification", sender => {
                DTONotificationStatus dtonotification = sender;
                NotificationCompat.Builder notificationBuilder = new NotificationCompat.Builder(this, "es.talsaro.pgamobile.x2.Android")
                           .SetSound(RingtoneManager.GetDefaultUri(RingtoneType.Notification))
                           .SetAutoCancel(true)
                           .SetContentTitle("Notificación de PGAMobile")
                           .SetNumber(_count)
                           .SetSmallIcon(Resource.Drawable.icon1)
                           .SetContentText(dtonotification.Message);

                // Shares NOTIFICATION_ID with createNotification, so each notification replaces
                // the previous one.
                NotificationManagerCompat.From(this).Notify(NOTIFICATION_ID, notificationBuilder.Build());
                _count++;
            });
        }

        public override void OnMessageReceived(RemoteMessage message)
        {
            base.OnMessageReceived(message);
            handleNotification(message);
        }

        void handleNotification(RemoteMessage message)
        {
            DTOPushParameters  dtoPushParameters = new DTOPushParameters(){IDRemote = Convert.ToInt32(message.Data["id_remote"]),
                                                                        UIDprovider = message.Data["uid_provider"],
                                                                        Message = message.Data["message"],
                                                                        Type = (ENotificationType) Convert.ToInt32(message.Data["type"]),
                                                                        ShowNotification =true};

            // Only new and deleted appointments trigger a sync, and for those the notification is
            // replaced by the sync run.
            dtoPushParameters.DoSynchronization = dtoPushParameters.Type == ENotificationType.NewAppointment ||
                                                    dtoPushParameters.Type == ENotificationType.NOTIFICATION_DELETE_APPOINTMENT;

            // MessagingCenter delivers synchronously, so subscribers see ShowNotification still
            // true here.
            MessagingCenter.Send(dtoPushParameters, "proxyNotification");

            if (dtoPushParameters.DoSynchronization)
            {

                if (dtoPushParameters.Type == ENotificationType.NewAppointment ||
                    dtoPushParameters.Type == ENotificationType.NOTIFICATION_DELETE_APPOINTMENT)
                {
                    dtoPushParameters.ShowNotification = false;

                    TasksLauncher tL = new TasksLauncher();
                    tL.LaunchSync();
                }
            }

            if (dtoPushParameters.ShowNotification)
            {
                createNotification(dtoPushParameters);
            }
        }
        // Tapping opens MainActivity with type, idremote and uidprovider extras. The parent stack
        // makes Back return through MainActivity's parents. The Immutable flag is required when
        // targeting Android 12 or later.
        void createNotification(DTOPushParameters p)
        {

            var intent = new Intent(this, typeof(MainActivity));
            intent.PutExtra("type", (int)p.Type);
            intent.PutExtra("idremote", p.IDRemote);
            intent.PutExtra("uidprovider", p.UIDprovider);

            AndroidX.Core.App.TaskStackBuilder stackBuilder = AndroidX.Core.App.TaskStackBuilder.Create(this);
            stackBuilder.AddParentStack(Java.Lang.Class.FromType(typeof(MainActivity)));
            stackBuilder.AddNextIntent(intent);

            const int pendingIntentId = 0;
            PendingIntent resultPendingIntent = stackBuilder.GetPendingIntent(pendingIntentId, (int)(PendingIntentFlags.Immutable | PendingIntentFlags.UpdateCurrent));

            var notificationBuilder = new NotificationCompat.Builder(this, "es.talsaro.pgamobile.x2.Android")
                      .SetSound(RingtoneManager.GetDefaultUri(RingtoneType.Notification))
                      .SetAutoCancel(true)
                      .SetContentIntent(resultPendingIntent)
                      .SetContentTitle(string.IsNullOrWhiteSpace(p.Subject)?"Notificación de PGAMobile":p.Subject)
                      .SetNumber(_count)
                      .SetSmallIcon(Resource.Drawable.icon1)
                      .SetContentText(p.Message);

            NotificationManagerCompat.From(this).Notify(NOTIFICATION_ID, notificationBuilder.Build());
            _count++;
        }

        // Token upload is best effort; failures are ignored and the base method is still called.
        public async override void OnNewToken(string p0)
        {
            try
            {
                FirebaseHandler fHandler = new FirebaseHandler();
                await fHandler.updateToken(p0);
            }
            catch
            {

            }

            base.OnNewToken(p0);
        }

    }

}
