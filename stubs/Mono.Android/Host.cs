// Stand-in for the Android system itself: the main thread, the activity stack, services, broadcasts, permissions,
// other apps' activities (gallery, chooser, browser) and the device settings (environment variables DEVICE_*).
// A device program drives the app through these public hooks.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;

namespace Android.Host
{
    internal static class Settings
    {
        /// <summary>The device setting DEVICE_NAME, or the fallback when it is unset or empty.</summary>
        public static string Get(string name, string fallback)
        {
            string v = System.Environment.GetEnvironmentVariable("DEVICE_" + name);
            return string.IsNullOrEmpty(v) ? fallback : v;
        }
    }

    /// <summary>The app's main (UI) thread: one thread running queued actions, with its SynchronizationContext.</summary>
    public static class MainThread
    {
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static readonly Thread thread;
        static int pending;

        /// <summary>Exceptions that escaped an action on the main thread (an app crash on a phone).</summary>
        public static event EventHandler<Exception> UnhandledException;
        internal static event Action AfterEach;

        static MainThread()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new MainContext());
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try { action(); } catch (Exception e) { Report(e); }
                try { AfterEach?.Invoke(); } catch (Exception e) { Report(e); }
                Interlocked.Decrement(ref pending);
            }
        }

        internal static void Report(Exception e)
        {
            Console.Error.WriteLine("FATAL EXCEPTION: main\n" + e);
            UnhandledException?.Invoke(null, e);
        }

        public static bool IsMainThread => Thread.CurrentThread == thread;

        public static void Post(Action action)
        {
            Interlocked.Increment(ref pending);
            queue.Add(action);
        }

        public static void PostDelayed(Action action, TimeSpan delay)
        {
            Timer timer = null;
            timer = new Timer(_ => { timer.Dispose(); Post(action); }, null, Timeout.Infinite, Timeout.Infinite);
            timer.Change(delay, Timeout.InfiniteTimeSpan);
        }

        /// <summary>Runs the action on the main thread and waits for it; exceptions come back to the caller.</summary>
        public static void Invoke(Action action) => Invoke<object>(() => { action(); return null; });

        public static T Invoke<T>(Func<T> func)
        {
            if (IsMainThread) return func();
            T result = default;
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try { result = func(); }
                    catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            error?.Throw();
            return result;
        }

        /// <summary>Waits until nothing is queued or running on the main thread; false on timeout.</summary>
        public static bool WaitIdle(TimeSpan timeout)
        {
            var until = DateTime.UtcNow + timeout;
            while (Volatile.Read(ref pending) > 0)
            {
                if (DateTime.UtcNow > until) return false;
                Thread.Sleep(5);
            }
            return true;
        }

        sealed class MainContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => MainThread.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
        }
    }

    /// <summary>An activity of another app started by the app (gallery pick, chooser, browser), waiting for its answer.</summary>
    public sealed class ActivityRequest
    {
        internal ActivityRequest(Intent intent, Activity caller, int? requestCode) { Intent = intent; Caller = caller; RequestCode = requestCode; }
        public Intent Intent { get; }
        /// <summary>The intent offered, inside a chooser.</summary>
        public Intent Target => Intent.Action == Intent.ActionChooser ? (Intent)Intent.Extras?.Get(Intent.ExtraIntent) ?? Intent : Intent;
        public Activity Caller { get; }
        public int? RequestCode { get; }
        public bool ExpectsResult => RequestCode != null;
        public bool IsAnswered { get; private set; }

        /// <summary>Closes the other app, returning the result to the caller's OnActivityResult.</summary>
        public void Answer(Result result, Intent data)
        {
            lock (this) { if (IsAnswered) return; IsAnswered = true; }
            Phone.Remove(this);
            if (RequestCode is int code && Caller != null)
                MainThread.Post(() => Caller.PerformActivityResult(code, result, data));
        }

        /// <summary>Answers a pick with files (Ok), or cancels it when there are none.</summary>
        public void AnswerFiles(params string[] paths)
        {
            if (paths == null || paths.Length == 0) { Answer(Result.Canceled, null); return; }
            var data = new Intent();
            var uris = paths.Select(p => Android.Net.Uri.FromFile(new Java.IO.File(p))).ToList();
            if (Target.GetBooleanExtra(Intent.ExtraAllowMultiple, false))
            {
                data.ClipData = new ClipData("images", new[] { "image/*" }, new ClipData.Item(uris[0]));
                foreach (var u in uris.Skip(1)) data.ClipData.AddItem(new ClipData.Item(u));
            }
            else data.Data = uris[0];
            Answer(Result.Ok, data);
        }

        public override string ToString() => Target + (Target.GetStringExtra(Intent.ExtraSubject) is string s ? " subject: " + s : "")
            + (Target.Extras?.Get(Intent.ExtraStream) is Java.Util.ArrayList f ? " files: " + f.Size() : "") + (Intent != Target ? " (chooser)" : "") + (ExpectsResult ? " for result " + RequestCode : "");
    }

    /// <summary>A runtime permission dialog.</summary>
    public sealed class PermissionRequest
    {
        internal PermissionRequest(Activity activity, string[] permissions, int requestCode) { Activity = activity; Permissions = permissions; RequestCode = requestCode; }
        public Activity Activity { get; }
        public string[] Permissions { get; }
        public int RequestCode { get; }
        public bool IsAnswered { get; private set; }
        /// <summary>The dialog covers the activity on screen: it is paused while the dialog shows and resumed after.</summary>
        internal bool Covers { get; set; }

        /// <summary>Grants or denies all the permissions asked; the activity gets OnRequestPermissionsResult (then OnResume).</summary>
        public void Answer(bool grant)
        {
            lock (this) { if (IsAnswered) return; IsAnswered = true; }
            if (grant) Phone.Grant(Permissions);
            Phone.Remove(this);
            var results = Permissions.Select(p => Phone.IsGranted(p) ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied).ToArray();
            MainThread.Post(() => Activity.OnRequestPermissionsResult(RequestCode, Permissions, results));
            MainThread.Post(() => { if (Covers && Phone.InForeground && Activity == Phone.CurrentActivity) Activity.PerformResume(); });
        }

        public override string ToString() => string.Join(", ", Permissions);
    }

    /// <summary>The phone: what Android does for the app.</summary>
    public static class Phone
    {
        internal const string FileProviderRoot = "/root/";
        static readonly object gate = new object();
        static Android.App.Application application;
        static Type launcher;
        static readonly List<Activity> activities = new List<Activity>();
        static readonly Dictionary<Type, Service> services = new Dictionary<Type, Service>();
        static readonly HashSet<Service> started = new HashSet<Service>();
        static readonly Dictionary<Service, IBinder> binders = new Dictionary<Service, IBinder>();
        static readonly Dictionary<IServiceConnection, (Service Service, Intent Intent)> connections = new Dictionary<IServiceConnection, (Service, Intent)>();
        static readonly List<ActivityRequest> requests = new List<ActivityRequest>();
        static readonly List<PermissionRequest> permissionRequests = new List<PermissionRequest>();
        static readonly HashSet<string> granted = new HashSet<string>();
        static readonly List<Android.Widget.Toast> toasts = new List<Android.Widget.Toast>();
        static int startId;

        /// <summary>Permissions the user must grant at run time; every other permission is granted at install.</summary>
        static readonly string[] dangerous =
        {
            Manifest.Permission.Camera, Manifest.Permission.RecordAudio, Manifest.Permission.AccessFineLocation,
            Manifest.Permission.AccessCoarseLocation, Manifest.Permission.ReadExternalStorage, Manifest.Permission.WriteExternalStorage
        };

        public static Android.App.Application Application { get { lock (gate) return application ??= new Android.App.Application(); } }

        /// <summary>DEVICE_PACKAGE, else the name of the launched app's assembly.</summary>
        public static string PackageName => Settings.Get("PACKAGE", launcher?.Assembly.GetName().Name.ToLowerInvariant() ?? "app");

        /// <summary>The storage folder: DEVICE_STORAGE, else the folder "sdcard" beside the program.</summary>
        public static string StorageRoot
        {
            get
            {
                string dir = Path.GetFullPath(Settings.Get("STORAGE", Path.Combine(AppContext.BaseDirectory, "sdcard")));
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        public static Android.App.NotificationManager NotificationManager { get; } = new Android.App.NotificationManager();

        internal static Java.Lang.Object GetSystemService(string name) => name switch
        {
            Context.NotificationService => NotificationManager,
            Context.ConnectivityService => new Android.Net.ConnectivityManager(),
            Context.TelephonyService => new Android.Telephony.TelephonyManager(),
            Context.WifiService => new Android.Net.Wifi.WifiManager(),
            _ => null
        };

        /// <summary>Classes of the loaded app assemblies (the manifest is built from their attributes).</summary>
        public static IEnumerable<Type> AppTypes() =>
            AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic && !IsFramework(a)).SelectMany(a =>
            {
                try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
            });

        internal static bool IsFramework(Assembly a)
        {
            string n = a.GetName().Name;
            return n.StartsWith("System") || n.StartsWith("Microsoft") || n == "mscorlib" || n == "netstandard";
        }

        // ---- activities

        public static IReadOnlyList<Activity> Activities { get { lock (gate) return activities.ToList(); } }
        public static Activity CurrentActivity { get { lock (gate) return activities.LastOrDefault(); } }
        /// <summary>True while an activity of the app is on screen.</summary>
        public static bool InForeground { get; private set; }

        /// <summary>The class marked [Activity(MainLauncher = true)] in the assembly.</summary>
        public static Type FindMainLauncher(Assembly assembly) =>
            assembly.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);

        /// <summary>Starts the activity as the launcher does (OnCreate, OnStart, OnResume) and returns it.</summary>
        public static Activity Launch(Type activityType, Intent intent = null)
        {
            launcher ??= activityType;
            intent ??= new Intent(Application, activityType).SetAction(Intent.ActionMain).AddFlags(ActivityFlags.NewTask);
            return MainThread.Invoke(() => StartActivityNow(activityType, intent));
        }

        internal static void StartActivity(Intent intent, Context from, int? requestCode)
        {
            var type = intent.Component?.Type;
            if (type != null && typeof(Activity).IsAssignableFrom(type))
            {
                MainThread.Post(() => StartActivityNow(type, intent));
                return;
            }
            var request = new ActivityRequest(intent, from as Activity, requestCode);
            lock (gate) requests.Add(request);
            ActivityRequested?.Invoke(null, request);
            string gallery = Settings.Get("GALLERY", null);
            string action = request.Target.Action;
            if (gallery != null && request.ExpectsResult && (action == Intent.ActionGetContent || action == Intent.ActionPick))
            {
                var files = gallery.Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries);
                MainThread.Post(() => request.AnswerFiles(request.Target.GetBooleanExtra(Intent.ExtraAllowMultiple, false) ? files : files.Take(1).ToArray()));
            }
        }

        static Activity StartActivityNow(Type type, Intent intent)
        {
            if ((intent.Flags & ActivityFlags.ClearTask) != 0)
                foreach (var old in Activities.AsEnumerable().Reverse())
                {
                    if (InForeground && old == CurrentActivity) { old.PerformPause(); old.PerformStop(); InForeground = false; }
                    lock (gate) activities.Remove(old);
                    old.PerformDestroy();
                }
            var previous = CurrentActivity;
            if (InForeground) previous?.PerformPause();
            var activity = (Activity)Activator.CreateInstance(type, true);
            activity.Intent = intent;
            lock (gate) activities.Add(activity);
            activity.PerformCreate(null);
            activity.PerformStart();
            activity.PerformResume();
            if (InForeground) previous?.PerformStop();
            InForeground = true;
            return activity;
        }

        internal static void Finish(Activity activity) => MainThread.Post(() =>
        {
            bool current = activity == CurrentActivity;
            lock (gate) if (!activities.Remove(activity)) return;
            if (current && InForeground)
            {
                activity.PerformPause();
                var next = CurrentActivity;
                next?.PerformRestart(); next?.PerformStart(); next?.PerformResume();
                InForeground = next != null;
                activity.PerformStop();
            }
            activity.PerformDestroy();
        });

        /// <summary>The home button: the current activity gets OnPause and OnStop.</summary>
        public static void Sleep() => MainThread.Invoke(() =>
        {
            if (!InForeground) return;
            InForeground = false;
            CurrentActivity?.PerformPause();
            CurrentActivity?.PerformStop();
        });

        /// <summary>Back to the app: OnRestart, OnStart, OnResume; the launcher activity again when none is left.</summary>
        public static void Wake()
        {
            if (CurrentActivity == null) { if (launcher != null) Launch(launcher); return; }
            MainThread.Invoke(() =>
            {
                if (InForeground) return;
                var a = CurrentActivity;
                a.PerformRestart(); a.PerformStart(); a.PerformResume();
                InForeground = true;
            });
        }

        /// <summary>The back button.</summary>
        public static void Back() => MainThread.Invoke(() => { if (InForeground) CurrentActivity?.OnBackPressed(); });

        /// <summary>Activities of other apps the app started and that are not answered yet.</summary>
        public static IReadOnlyList<ActivityRequest> PendingRequests { get { lock (gate) return requests.ToList(); } }
        public static event EventHandler<ActivityRequest> ActivityRequested;
        internal static void Remove(ActivityRequest r) { lock (gate) requests.Remove(r); }

        // ---- permissions

        public static bool IsGranted(string permission) { lock (gate) return !dangerous.Contains(permission) || granted.Contains(permission); }
        public static void Grant(params string[] permissions) { lock (gate) granted.UnionWith(permissions); }
        public static void Revoke(params string[] permissions) { lock (gate) granted.ExceptWith(permissions); }

        public static IReadOnlyList<PermissionRequest> PendingPermissionRequests { get { lock (gate) return permissionRequests.ToList(); } }
        public static event EventHandler<PermissionRequest> PermissionsRequested;
        internal static void Remove(PermissionRequest r) { lock (gate) permissionRequests.Remove(r); }

        /// <summary>DEVICE_PERMISSIONS: "grant" (default) or "deny" answers at once; "ask" leaves the dialog to the device.</summary>
        internal static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            var request = new PermissionRequest(activity, permissions, requestCode);
            MainThread.Post(() => { if (InForeground && activity == CurrentActivity) { request.Covers = true; activity.PerformPause(); } });
            lock (gate) permissionRequests.Add(request);
            PermissionsRequested?.Invoke(null, request);
            switch (Settings.Get("PERMISSIONS", "grant").ToLowerInvariant())
            {
                case "grant": MainThread.Post(() => request.Answer(true)); break;
                case "deny": MainThread.Post(() => request.Answer(false)); break;
            }
        }

        // ---- services

        public static IReadOnlyList<Service> Services { get { lock (gate) return services.Values.ToList(); } }

        static Type ServiceType(Intent intent) =>
            intent.Component?.Type is Type t && typeof(Service).IsAssignableFrom(t) ? t : throw new ArgumentException("Service Intent must be explicit: " + intent);

        static Service EnsureService(Type type)
        {
            Service s;
            lock (gate)
            {
                if (services.TryGetValue(type, out s)) return s;
                s = (Service)Activator.CreateInstance(type, true);
                services[type] = s;
            }
            s.OnCreate();
            return s;
        }

        internal static ComponentName StartService(Intent intent)
        {
            var type = ServiceType(intent);
            MainThread.Post(() =>
            {
                var s = EnsureService(type);
                lock (gate) started.Add(s);
                s.OnStartCommand(intent, 0, Interlocked.Increment(ref startId));
            });
            return intent.Component;
        }

        internal static bool StopService(Intent intent)
        {
            var type = ServiceType(intent);
            lock (gate) if (!services.ContainsKey(type)) return false;
            MainThread.Post(() =>
            {
                Service s;
                lock (gate)
                {
                    if (!services.TryGetValue(type, out s)) return;
                    started.Remove(s);
                    if (connections.Values.Any(c => c.Service == s)) return;
                }
                Destroy(s);
            });
            return true;
        }

        internal static bool BindService(Intent intent, IServiceConnection conn, Bind flags)
        {
            var type = ServiceType(intent);
            lock (gate) if ((flags & Bind.AutoCreate) == 0 && !services.ContainsKey(type)) return false;
            MainThread.Post(() =>
            {
                var s = EnsureService(type);
                IBinder binder;
                lock (gate) { connections[conn] = (s, intent); binders.TryGetValue(s, out binder); }
                if (binder == null) { binder = s.OnBind(intent); lock (gate) binders[s] = binder; }
                if (binder != null) conn.OnServiceConnected(intent.Component, binder);
            });
            return true;
        }

        internal static void UnbindService(IServiceConnection conn) => MainThread.Post(() =>
        {
            (Service Service, Intent Intent) c;
            bool last;
            lock (gate)
            {
                if (!connections.Remove(conn, out c)) return;
                last = !connections.Values.Any(x => x.Service == c.Service);
            }
            if (!last) return;
            c.Service.OnUnbind(c.Intent);
            lock (gate) { binders.Remove(c.Service); if (started.Contains(c.Service)) return; }
            Destroy(c.Service);
        });

        static void Destroy(Service s)
        {
            lock (gate) { services.Remove(s.GetType()); binders.Remove(s); started.Remove(s); }
            s.OnDestroy();
        }

        // ---- broadcasts and push messages

        /// <summary>Delivers the broadcast to each enabled [BroadcastReceiver] whose [IntentFilter] has its action; returns how many.</summary>
        public static int SendBroadcast(Intent intent)
        {
            var receivers = AppTypes().Where(t => typeof(BroadcastReceiver).IsAssignableFrom(t) && !t.IsAbstract
                && t.GetCustomAttribute<BroadcastReceiverAttribute>()?.Enabled == true
                && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action))).ToList();
            foreach (var t in receivers)
                MainThread.Post(() => ((BroadcastReceiver)Activator.CreateInstance(t, true)).OnReceive(Application, intent));
            return receivers.Count;
        }

        static Firebase.Messaging.FirebaseMessagingService MessagingService()
        {
            var type = AppTypes().FirstOrDefault(t => typeof(Firebase.Messaging.FirebaseMessagingService).IsAssignableFrom(t) && !t.IsAbstract
                && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains("com.google.firebase.MESSAGING_EVENT")));
            return type == null ? null : (Firebase.Messaging.FirebaseMessagingService)MainThread.Invoke(() => EnsureService(type));
        }

        /// <summary>A Firebase data message: OnMessageReceived of the app's messaging service, on a background thread.</summary>
        public static Task DeliverPush(IDictionary<string, string> data)
        {
            var s = MessagingService();
            return s == null ? Task.CompletedTask : Task.Run(() => s.OnMessageReceived(new Firebase.Messaging.RemoteMessage(data)));
        }

        /// <summary>A new Firebase token: OnNewToken of the app's messaging service.</summary>
        public static Task DeliverNewToken(string token)
        {
            var s = MessagingService();
            return s == null ? Task.CompletedTask : Task.Run(() => s.OnNewToken(token));
        }

        // ---- notifications and toasts

        /// <summary>A tap on the notification: auto-cancel, then its content intent.</summary>
        public static void Tap(Notification notification)
        {
            if (notification.AutoCancel) NotificationManager.Cancel(notification.Id);
            notification.ContentIntent?.Send();
        }

        public static IReadOnlyList<Android.Widget.Toast> Toasts { get { lock (gate) return toasts.ToList(); } }
        public static event EventHandler<Android.Widget.Toast> ToastShown;
        internal static void ShowToast(Android.Widget.Toast t) { lock (gate) toasts.Add(t); ToastShown?.Invoke(null, t); }
    }
}
