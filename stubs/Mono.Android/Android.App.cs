// Stand-in for the Android API (Android, Android.App, Android.App.Job, Android.Runtime): manifest attributes,
// activities, services, notifications and channels.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Host;
using Android.OS;

namespace Android
{
    public sealed class Manifest
    {
        public sealed class Permission
        {
            public const string Camera = "android.permission.CAMERA";
            public const string RecordAudio = "android.permission.RECORD_AUDIO";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string ReceiveBootCompleted = "android.permission.RECEIVE_BOOT_COMPLETED";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    public class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(Exception e) { Exception = e; }
        public Exception Exception { get; }
    }

    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Name { get; set; }
        public string Permission { get; set; }
        public bool Exported { get; set; }
        public bool Enabled { get; set; } = true;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public string Name { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
    }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class, AllowMultiple = true)]
    public sealed class MetaDataAttribute : Attribute
    {
        public MetaDataAttribute(string name) { Name = name; }
        public string Name { get; }
        public string Value { get; set; }
        public string Resource { get; set; }
    }

    public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }
    public enum StartCommandResult { StickyCompatibility = 0, Sticky = 1, NotSticky = 2, RedeliverIntent = 3 }
    [Flags]
    public enum StartCommandFlags { Redelivery = 1, Retry = 2 }
    public enum NotificationImportance { Unspecified = -1000, None = 0, Min = 1, Low = 2, Default = 3, High = 4, Max = 5 }
    public enum NotificationPriority { Min = -2, Low = -1, Default = 0, High = 1, Max = 2 }
    [Flags]
    public enum PendingIntentFlags { Immutable = 0x4000000, UpdateCurrent = 0x8000000, CancelCurrent = 0x10000000, NoCreate = 0x20000000, OneShot = 0x40000000 }

    public class Application : ContextWrapper
    {
        /// <summary>The application context of the running app.</summary>
        public static Context Context => Phone.Application;
    }

    public class Activity : ContextWrapper
    {
        public Intent Intent { get; set; }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }
        public virtual void OnBackPressed() => Finish();

        public virtual void Finish() => Phone.Finish(this);
        public virtual void StartActivityForResult(Intent intent, int requestCode) => Phone.StartActivity(intent, this, requestCode);
        public void RequestPermissions(string[] permissions, int requestCode) => Phone.RequestPermissions(this, permissions, requestCode);

        internal void PerformCreate(Bundle b) => OnCreate(b);
        internal void PerformStart() => OnStart();
        internal void PerformRestart() => OnRestart();
        internal void PerformResume() => OnResume();
        internal void PerformPause() => OnPause();
        internal void PerformStop() => OnStop();
        internal void PerformDestroy() => OnDestroy();
        internal void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
    }

    public abstract class Service : ContextWrapper
    {
        public virtual void OnCreate() { }
        public abstract IBinder OnBind(Intent intent);
        public virtual bool OnUnbind(Intent intent) => false;
        public virtual void OnDestroy() { }
        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;

        public void StartForeground(int id, Notification notification) => Phone.NotificationManager.StartForeground(this, id, notification);
        public void StopForeground(bool removeNotification) => Phone.NotificationManager.StopForeground(this, removeNotification);
        public void StopSelf() => Phone.StopService(new Intent(this, GetType()));
    }

    public class Notification : Java.Lang.Object
    {
        public int Id { get; internal set; }
        public string ChannelId { get; internal set; }
        public string ContentTitle { get; internal set; }
        public string ContentText { get; internal set; }
        public int SmallIcon { get; internal set; }
        public int Priority { get; internal set; }
        public int Number { get; internal set; }
        public bool Ongoing { get; internal set; }
        public bool AutoCancel { get; internal set; }
        public Android.Net.Uri Sound { get; internal set; }
        public PendingIntent ContentIntent { get; internal set; }
        public DateTime When { get; internal set; } = DateTime.Now;
        public override string ToString() => $"#{Id} [{ChannelId}] {ContentTitle}: {ContentText}";
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; Name = name; Importance = importance; }
        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public string Description { get; set; }
    }

    /// <summary>Keeps the channels and the posted notifications of the phone.</summary>
    public class NotificationManager : Java.Lang.Object
    {
        readonly object gate = new object();
        readonly Dictionary<string, NotificationChannel> channels = new Dictionary<string, NotificationChannel>();
        readonly List<Notification> posted = new List<Notification>();
        readonly Dictionary<Service, int> foreground = new Dictionary<Service, int>();

        /// <summary>Raised for each notification posted.</summary>
        public event EventHandler<Notification> Posted;

        public void CreateNotificationChannel(NotificationChannel channel) { lock (gate) if (!channels.ContainsKey(channel.Id)) channels[channel.Id] = channel; }
        public IList<NotificationChannel> NotificationChannels { get { lock (gate) return new List<NotificationChannel>(channels.Values); } }

        /// <summary>Active notifications, oldest first.</summary>
        public IList<Notification> ActiveNotifications { get { lock (gate) return new List<Notification>(posted); } }

        public void Notify(int id, Notification notification)
        {
            lock (gate)
            {
                if (notification.ChannelId != null && !channels.ContainsKey(notification.ChannelId) && Build.VERSION.SdkInt >= BuildVersionCodes.O)
                {
                    Console.Error.WriteLine($"Notification {id} dropped: no channel '{notification.ChannelId}'");
                    return;
                }
                notification.Id = id;
                notification.When = DateTime.Now;
                posted.RemoveAll(n => n.Id == id);
                posted.Add(notification);
            }
            Posted?.Invoke(this, notification);
        }

        public void Cancel(int id) { lock (gate) posted.RemoveAll(n => n.Id == id); }

        internal void StopForeground(Service service, bool remove)
        {
            int id;
            lock (gate) { if (!foreground.Remove(service, out id)) return; }
            if (remove) Cancel(id);
        }
        internal void StartForeground(Service service, int id, Notification n) { lock (gate) foreground[service] = id; Notify(id, n); }
    }

    public sealed class PendingIntent : Java.Lang.Object
    {
        PendingIntent(Context context, int requestCode, Intent intent, int flags) { Context = context; RequestCode = requestCode; Intent = intent; Flags = flags; }
        public Context Context { get; }
        public int RequestCode { get; }
        public Intent Intent { get; }
        public int Flags { get; }
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(context, requestCode, intent, (int)flags);
        internal static PendingIntent GetActivity(Context context, int requestCode, Intent intent, int flags) => new PendingIntent(context, requestCode, intent, flags);
        /// <summary>Performs the operation: starts the activity as a new task.</summary>
        public void Send() => Phone.StartActivity(Intent, Phone.Application, null);
    }
}

namespace Android.App.Job
{
    public class JobParameters : Java.Lang.Object
    {
        public JobParameters(int jobId) { JobId = jobId; }
        public int JobId { get; }
    }

    public abstract class JobService : Service
    {
        public override IBinder OnBind(Intent intent) => null;
        public abstract bool OnStartJob(JobParameters @params);
        public abstract bool OnStopJob(JobParameters @params);
        /// <summary>Raised when the job reports that it finished.</summary>
        public event EventHandler<bool> Finished;
        public void JobFinished(JobParameters @params, bool wantsReschedule) => Finished?.Invoke(this, wantsReschedule);
    }
}
