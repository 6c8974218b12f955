// Stand-in for the Android API (Android.Content, Android.Content.PM, Android.Net.Uri, Android.Database, Android.Provider):
// contexts, intents with extras, content resolver over files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Host;
using Android.OS;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";
        public const string ConnectivityService = "connectivity";
        public const string TelephonyService = "phone";
        public const string WifiService = "wifi";

        public virtual string PackageName => Phone.PackageName;
        public virtual ContentResolver ContentResolver => ContentResolver.Instance;
        public virtual Context ApplicationContext => Phone.Application;

        public virtual Java.Lang.Object GetSystemService(string name) => Phone.GetSystemService(name);
        public virtual ComponentName StartService(Intent service) => Phone.StartService(service);
        public virtual ComponentName StartForegroundService(Intent service) => Phone.StartService(service);
        public virtual bool StopService(Intent service) => Phone.StopService(service);
        public virtual bool BindService(Intent service, IServiceConnection conn, Bind flags) => Phone.BindService(service, conn, flags);
        public virtual void UnbindService(IServiceConnection conn) => Phone.UnbindService(conn);
        public virtual void StartActivity(Intent intent) => Phone.StartActivity(intent, this, null);
        public virtual void SendBroadcast(Intent intent) => Phone.SendBroadcast(intent);
        public virtual PM.Permission CheckSelfPermission(string permission) => Phone.IsGranted(permission) ? PM.Permission.Granted : PM.Permission.Denied;
    }

    public class ContextWrapper : Context { }

    [Flags]
    public enum Bind { None = 0, AutoCreate = 1 }

    [Flags]
    public enum ActivityFlags { GrantReadUriPermission = 1, TaskOnHome = 0x4000, ClearTask = 0x8000, ClearTop = 0x4000000, NewTask = 0x10000000 }

    public sealed class ComponentName : Java.Lang.Object
    {
        public ComponentName(string pkg, string cls) { PackageName = pkg; ClassName = cls; }
        public ComponentName(Context context, Type type) : this(context?.PackageName ?? Phone.PackageName, type.FullName) { Type = type; }
        public string PackageName { get; }
        public string ClassName { get; }
        /// <summary>The .NET class the component names.</summary>
        public Type Type { get; }
        public override string ToString() => PackageName + "/" + ClassName;
    }

    public interface IServiceConnection
    {
        void OnServiceConnected(ComponentName name, IBinder service);
        void OnServiceDisconnected(ComponentName name);
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";
        public const string ActionUserPresent = "android.intent.action.USER_PRESENT";
        public const string ActionSendMultiple = "android.intent.action.SEND_MULTIPLE";
        public const string ActionPick = "android.intent.action.PICK";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraAllowMultiple = "android.intent.extra.ALLOW_MULTIPLE";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        Bundle extras;

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        public Intent(Context packageContext, Type type) { Component = new ComponentName(packageContext, type); }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string Type { get; set; }
        public ActivityFlags Flags { get; set; }
        public ComponentName Component { get; set; }
        public ClipData ClipData { get; set; }
        public Bundle Extras => extras == null || extras.IsEmpty ? null : new Bundle(extras);

        Intent Put(string key, object value) { (extras ??= new Bundle()).Put(key, value); return this; }
        public Intent PutExtra(string name, int value) => Put(name, value);
        public Intent PutExtra(string name, string value) => Put(name, value);
        public Intent PutExtra(string name, bool value) => Put(name, value);
        public Intent PutExtra(string name, Java.IO.ISerializable value) => Put(name, value);
        public Intent PutExtra(string name, Intent value) => Put(name, value);
        public Intent PutExtras(Bundle bundle) { (extras ??= new Bundle()).PutAll(bundle); return this; }
        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetType(string type) { Type = type; return this; }
        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public string GetStringExtra(string name) => extras?.GetString(name);
        public int GetIntExtra(string name, int defaultValue) => extras != null && extras.ContainsKey(name) ? extras.GetInt(name) : defaultValue;
        public bool GetBooleanExtra(string name, bool defaultValue) => extras != null && extras.ContainsKey(name) ? extras.GetBoolean(name) : defaultValue;

        public static Intent CreateChooser(Intent target, string title) =>
            new Intent(ActionChooser).PutExtra(ExtraIntent, target).PutExtra(ExtraTitle, title);

        public override string ToString() => $"Intent {{ act={Action} dat={Data} typ={Type} cmp={Component} }}";
    }

    public class ClipData : Java.Lang.Object
    {
        readonly List<Item> items = new List<Item>();
        public ClipData(string label, string[] mimeTypes, Item item) { Label = label; items.Add(item); }
        public string Label { get; }
        public int ItemCount => items.Count;
        public Item GetItemAt(int index) => items[index];
        public void AddItem(Item item) => items.Add(item);

        public class Item : Java.Lang.Object
        {
            public Item(Android.Net.Uri uri) { Uri = uri; }
            public Android.Net.Uri Uri { get; }
        }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);

        /// <summary>The phone does not end a receiver's process, so a broadcast kept pending needs nothing more.</summary>
        public PendingResult GoAsync() => new PendingResult();

        public class PendingResult : Java.Lang.Object
        {
            public void Finish() { }
        }
    }

    /// <summary>Reads file, FileProvider and media-store Uris of the phone's storage.</summary>
    public class ContentResolver : Java.Lang.Object
    {
        internal static readonly ContentResolver Instance = new ContentResolver();

        public Stream OpenInputStream(Android.Net.Uri uri)
        {
            string path = uri.FilePath ?? throw new FileNotFoundException("No content provider: " + uri);
            return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        }

        public Android.Database.ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            string[] columns = projection ?? new[] { "_data", "_display_name", "_size" };
            var cursor = new Android.Database.MatrixCursor(columns);
            string path = uri.FilePath;
            if (path != null && System.IO.File.Exists(path))
                cursor.AddRow(columns.Select(c => c == "_data" ? path : c == "_display_name" ? Path.GetFileName(path) : c == "_size" ? (object)new FileInfo(path).Length : null).ToArray());
            return cursor;
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges { Orientation = 0x80, KeyboardHidden = 0x20, ScreenSize = 0x400 }

    public enum Permission { Granted = 0, Denied = -1 }
}

namespace Android.Net
{
    /// <summary>An Android Uri; file:// Uris and FileProvider content:// Uris name files of the phone's storage.</summary>
    public abstract class Uri : Java.Lang.Object
    {
        public static Uri Parse(string uriString) => new StringUri(uriString);
        public static Uri FromFile(Java.IO.File file) => new StringUri("file://" + file.AbsolutePath);

        public abstract string Scheme { get; }
        public abstract string Path { get; }
        public string LastPathSegment => Path?.TrimEnd('/').Split('/').Last();

        /// <summary>The file this Uri names on the phone's storage, or null.</summary>
        internal string FilePath
        {
            get
            {
                if (Scheme == "file") return Path;
                if (Scheme == "content" && Path != null && Path.StartsWith(Android.Host.Phone.FileProviderRoot)) return Path.Substring(Android.Host.Phone.FileProviderRoot.Length - 1);
                return null;
            }
        }

        sealed class StringUri : Uri
        {
            readonly string text;
            readonly System.Uri parsed;
            public StringUri(string text) { this.text = text; System.Uri.TryCreate(text, UriKind.Absolute, out parsed); }
            public override string Scheme => parsed?.Scheme;
            public override string Path => parsed == null ? null : System.Uri.UnescapeDataString(parsed.AbsolutePath);
            public override string ToString() => text;
            public override bool Equals(object obj) => obj is StringUri other && other.text == text;
            public override int GetHashCode() => text.GetHashCode();
        }
    }
}

namespace Android.Database
{
    public interface ICursor : IDisposable
    {
        int Count { get; }
        bool MoveToFirst();
        bool MoveToNext();
        int GetColumnIndex(string columnName);
        int GetColumnIndexOrThrow(string columnName);
        string GetString(int columnIndex);
    }

    public class MatrixCursor : Java.Lang.Object, ICursor
    {
        readonly string[] columns;
        readonly List<object[]> rows = new List<object[]>();
        int position = -1;
        public MatrixCursor(string[] columnNames) { columns = columnNames; }
        public void AddRow(object[] columnValues) => rows.Add(columnValues);
        public int Count => rows.Count;
        public bool MoveToFirst() { position = 0; return rows.Count > 0; }
        public bool MoveToNext() { position++; return position < rows.Count; }
        public int GetColumnIndex(string columnName) => Array.IndexOf(columns, columnName);
        public int GetColumnIndexOrThrow(string columnName)
        {
            int index = GetColumnIndex(columnName);
            return index >= 0 ? index : throw new ArgumentException("column '" + columnName + "' does not exist");
        }
        public string GetString(int columnIndex) => rows[position][columnIndex]?.ToString();
    }
}

namespace Android.Provider
{
    public static class MediaStore
    {
        public static class Images
        {
            public static class Media
            {
                public static Android.Net.Uri ExternalContentUri { get; } = Android.Net.Uri.Parse("content://media/external/images/media");
                public static Android.Net.Uri InternalContentUri { get; } = Android.Net.Uri.Parse("content://media/internal/images/media");
            }
        }

        public static class Audio { }
    }

    public static class DocumentsContract
    {
        public static string GetDocumentId(Android.Net.Uri documentUri) => documentUri.LastPathSegment;
    }
}
