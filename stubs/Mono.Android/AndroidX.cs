// Stand-in for the AndroidX libraries (AppCompat, Core, Work): notification builders, task stacks, file
// provider Uris, and a WorkManager that keeps its requests and runs them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Host;

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Activity { }
}

namespace AndroidX.Core.App
{
    public class NotificationCompat
    {
        public const int PriorityMin = -2, PriorityLow = -1, PriorityDefault = 0, PriorityHigh = 1, PriorityMax = 2;

        public class Builder : Java.Lang.Object
        {
            readonly Notification n = new Notification();
            readonly Context context;
            public Builder(Context context, string channelId) { this.context = context; n.ChannelId = channelId; }

            public Builder SetContentTitle(string title) { n.ContentTitle = title; return this; }
            public Builder SetContentText(string text) { n.ContentText = text; return this; }
            public Builder SetSmallIcon(int icon) { n.SmallIcon = icon; return this; }
            public Builder SetPriority(int priority) { n.Priority = priority; return this; }
            public Builder SetContentIntent(PendingIntent intent) { n.ContentIntent = intent; return this; }
            public Builder SetOngoing(bool ongoing) { n.Ongoing = ongoing; return this; }
            public Builder SetAutoCancel(bool autoCancel) { n.AutoCancel = autoCancel; return this; }
            public Builder SetSound(Android.Net.Uri sound) { n.Sound = sound; return this; }
            public Builder SetNumber(int number) { n.Number = number; return this; }

            /// <summary>A new notification with the values set so far; the builder can go on.</summary>
            public Notification Build() => new Notification
            {
                ChannelId = n.ChannelId, ContentTitle = n.ContentTitle, ContentText = n.ContentText, SmallIcon = n.SmallIcon,
                Priority = n.Priority, ContentIntent = n.ContentIntent, Ongoing = n.Ongoing, AutoCancel = n.AutoCancel,
                Sound = n.Sound, Number = n.Number
            };
        }
    }

    public class NotificationManagerCompat : Java.Lang.Object
    {
        public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat();
        public void Notify(int id, Notification notification) => Phone.NotificationManager.Notify(id, notification);
        public void Cancel(int id) => Phone.NotificationManager.Cancel(id);
    }

    public class TaskStackBuilder : Java.Lang.Object
    {
        readonly Context context;
        readonly List<Intent> intents = new List<Intent>();
        TaskStackBuilder(Context context) { this.context = context; }
        public static TaskStackBuilder Create(Context context) => new TaskStackBuilder(context);
        /// <summary>No parent activities are declared, so this adds none.</summary>
        public TaskStackBuilder AddParentStack(Java.Lang.Class sourceActivityClass) => this;
        public TaskStackBuilder AddNextIntent(Intent nextIntent) { intents.Add(nextIntent); return this; }
        /// <summary>Starting it replaces the app's task, as a task stack does.</summary>
        public PendingIntent GetPendingIntent(int requestCode, int flags) =>
            PendingIntent.GetActivity(context, requestCode, intents.Last().AddFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask | ActivityFlags.TaskOnHome), flags);
    }
}

namespace AndroidX.Core.Content
{
    public class FileProvider : Java.Lang.Object
    {
        /// <summary>content://AUTHORITY/root/PATH, which the content resolver reads back as the file.</summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file) =>
            Android.Net.Uri.Parse("content://" + authority + Phone.FileProviderRoot.TrimEnd('/') + string.Join("/", file.AbsolutePath.Split('/').Select(Uri.EscapeDataString)));
    }
}

namespace AndroidX.Work
{
    public class WorkerParameters : Java.Lang.Object
    {
        internal WorkerParameters(WorkRequest request) { Id = request.Id; Tags = request.Tags; }
        public Guid Id { get; }
        public ICollection<string> Tags { get; }
    }

    public abstract class ListenableWorker : Java.Lang.Object
    {
        protected ListenableWorker(Context appContext, WorkerParameters workerParams) { ApplicationContext = appContext; Parameters = workerParams; }
        public Context ApplicationContext { get; }
        internal WorkerParameters Parameters { get; }
        internal abstract Result Run();

        public class Result : Java.Lang.Object
        {
            Result(string name) { Name = name; }
            public string Name { get; }
            public static Result InvokeSuccess() => new Result("SUCCESS");
            public static Result InvokeFailure() => new Result("FAILURE");
            public static Result InvokeRetry() => new Result("RETRY");
            public override string ToString() => Name;
        }
    }

    public abstract class Worker : ListenableWorker
    {
        protected Worker(Context context, WorkerParameters workerParams) : base(context, workerParams) { }
        public abstract Result DoWork();
        internal override Result Run() => DoWork();
    }

    public enum WorkState { Enqueued, Running, Succeeded, Failed, Cancelled }

    public abstract class WorkRequest : Java.Lang.Object
    {
        internal WorkRequest(Type worker, ICollection<string> tags) { WorkerType = worker; Tags = tags; }
        public Guid Id { get; } = Guid.NewGuid();
        public Type WorkerType { get; }
        public ICollection<string> Tags { get; }
        public WorkState State { get; internal set; } = WorkState.Enqueued;
        public int RunCount { get; internal set; }
        public DateTime? LastRun { get; internal set; }
        /// <summary>The interval of a periodic request; null for a one-time request.</summary>
        public virtual TimeSpan? RepeatInterval => null;
        public override string ToString() => $"{WorkerType.Name} [{string.Join(",", Tags)}] {State}" + (RepeatInterval is TimeSpan t ? $" every {t}" : "");

        public abstract class Builder : Java.Lang.Object
        {
            internal readonly List<string> tags = new List<string>();
            internal Type worker;
            public Builder AddTag(string tag) { tags.Add(tag); return this; }
            public abstract WorkRequest Build();
        }
    }

    public sealed class OneTimeWorkRequest : WorkRequest
    {
        OneTimeWorkRequest(Type worker, ICollection<string> tags) : base(worker, tags) { }

        public new sealed class Builder : WorkRequest.Builder
        {
            public static Builder From<T>() where T : ListenableWorker => new Builder { worker = typeof(T) };
            public override WorkRequest Build() => new OneTimeWorkRequest(worker, tags.ToList());
        }
    }

    public sealed class PeriodicWorkRequest : WorkRequest
    {
        readonly TimeSpan interval;
        PeriodicWorkRequest(Type worker, ICollection<string> tags, TimeSpan interval) : base(worker, tags) { this.interval = interval; }
        public override TimeSpan? RepeatInterval => interval;

        public new sealed class Builder : WorkRequest.Builder
        {
            TimeSpan interval;
            /// <summary>Intervals under 15 minutes are raised to 15, as WorkManager does.</summary>
            public static Builder From<T>(TimeSpan repeatInterval) where T : ListenableWorker =>
                new Builder { worker = typeof(T), interval = repeatInterval < TimeSpan.FromMinutes(15) ? TimeSpan.FromMinutes(15) : repeatInterval };
            public override WorkRequest Build() => new PeriodicWorkRequest(worker, tags.ToList(), interval);
        }
    }

    public enum ExistingPeriodicWorkPolicy { Keep }

    /// <summary>
    /// Keeps the enqueued requests. Once Start() is called (the phone's scheduler), each request runs on a
    /// background thread: one-time at once, periodic at once and then every interval; cancelling stops it.
    /// RunAsync runs one request now.
    /// </summary>
    public class WorkManager : Java.Lang.Object
    {
        public static WorkManager Instance { get; } = new WorkManager();

        readonly object gate = new object();
        readonly List<WorkRequest> requests = new List<WorkRequest>();
        readonly Dictionary<WorkRequest, Timer> timers = new Dictionary<WorkRequest, Timer>();
        readonly Dictionary<string, WorkRequest> unique = new Dictionary<string, WorkRequest>();
        bool started;

        public event EventHandler<WorkRequest> Enqueued;
        /// <summary>Raised after each run of a request, with its result.</summary>
        public event EventHandler<(WorkRequest Request, ListenableWorker.Result Result, Exception Error)> Ran;

        /// <summary>Requests that are enqueued or running (periodic ones stay until cancelled).</summary>
        public IList<WorkRequest> Requests { get { lock (gate) return requests.Where(r => r.State == WorkState.Enqueued || r.State == WorkState.Running).ToList(); } }

        public void Enqueue(WorkRequest request)
        {
            lock (gate) { requests.Add(request); if (started) Schedule(request, TimeSpan.Zero); }
            Enqueued?.Invoke(this, request);
        }

        /// <summary>Keep: while a request enqueued under the name is still enqueued or running, the new one is not added.</summary>
        public void EnqueueUniquePeriodicWork(string uniqueWorkName, ExistingPeriodicWorkPolicy existingPeriodicWorkPolicy, PeriodicWorkRequest request)
        {
            lock (gate)
            {
                if (unique.TryGetValue(uniqueWorkName, out var existing) && (existing.State == WorkState.Enqueued || existing.State == WorkState.Running)) return;
                unique[uniqueWorkName] = request;
            }
            Enqueue(request);
        }

        public void CancelAllWorkByTag(string tag) => Cancel(r => r.Tags.Contains(tag));
        public void CancelAllWork() => Cancel(r => true);

        void Cancel(Func<WorkRequest, bool> which)
        {
            lock (gate)
                foreach (var r in requests.Where(r => (r.State == WorkState.Enqueued || r.State == WorkState.Running) && which(r)))
                {
                    r.State = WorkState.Cancelled;
                    if (timers.Remove(r, out var t)) t.Dispose();
                }
        }

        /// <summary>Starts running the requests on their schedule.</summary>
        public void Start()
        {
            lock (gate)
            {
                if (started) return;
                started = true;
                foreach (var r in requests.Where(r => r.State == WorkState.Enqueued)) Schedule(r, TimeSpan.Zero);
            }
        }

        /// <summary>Stops the scheduler; requests stay enqueued.</summary>
        public void Stop()
        {
            lock (gate) { started = false; foreach (var t in timers.Values) t.Dispose(); timers.Clear(); }
        }

        void Schedule(WorkRequest r, TimeSpan due)
        {
            if (timers.Remove(r, out var old)) old.Dispose();
            timers[r] = new Timer(_ => { RunAsync(r).Wait(); }, null, due, Timeout.InfiniteTimeSpan);
        }

        /// <summary>Runs the request once now on a background thread, as WorkManager's executor does.</summary>
        public Task<ListenableWorker.Result> RunAsync(WorkRequest request) => Task.Run(() =>
        {
            lock (gate)
            {
                if (request.State != WorkState.Enqueued) return null;
                request.State = WorkState.Running;
            }
            ListenableWorker.Result result = null;
            Exception error = null;
            try
            {
                var worker = (ListenableWorker)Activator.CreateInstance(request.WorkerType, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic,
                    null, new object[] { Phone.Application, new WorkerParameters(request) }, null);
                result = worker.Run();
            }
            catch (Exception e)
            {
                error = e is System.Reflection.TargetInvocationException t ? t.InnerException : e;
                Console.Error.WriteLine($"WM-WorkerWrapper: {request.WorkerType.Name} failed: {error}");
            }
            lock (gate)
            {
                request.RunCount++;
                request.LastRun = DateTime.Now;
                if (request.State == WorkState.Running)
                {
                    if (request.RepeatInterval is TimeSpan every) { request.State = WorkState.Enqueued; if (started) Schedule(request, every); }
                    else
                    {
                        request.State = result?.Name == "SUCCESS" ? WorkState.Succeeded : WorkState.Failed;
                        if (timers.Remove(request, out var t)) t.Dispose();
                    }
                }
            }
            Ran?.Invoke(this, (request, result, error));
            return result;
        });
    }
}
