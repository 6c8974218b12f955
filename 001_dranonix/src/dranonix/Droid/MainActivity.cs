/*
 * Hosts the Android side of the Xamarin.Forms app. OnCreate initialises the Forms, maps, image and
 * popup libraries and creates two notification channels. It then registers MessagingCenter
 * handlers that let shared code fetch the Firebase token, check or start runtime permission
 * requests, and read the data network type; each handler writes its answer into the DTO it
 * receives. Push extras on the launch intent become the DTOPushParameters handed to App. Gallery
 * picks complete through the two TaskCompletionSource properties in OnActivityResult, and the
 * lifecycle callbacks bind the location service and hand background work to TasksLauncher.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content.PM;
using Android.Runtime;
using Android.OS;

using es.talsaro.pgamobile.v2;
using es.talsaro.pgamobile.v2.core.dto;
using System.Threading.Tasks;
using Plugin.Permissions;
using Android.Content;
using Java.IO;
using Android.Provider;
using AndroidX.Core.App;
using Firebase.Iid;
using Android.Gms.Common;
using Android.Widget;
using Xamarin.Forms;
using dranonix.Droid.dependency;
using es.talsaro.utils.debug;

namespace dranonix.Droid
{
    /// <summary>
    /// Listing ScreenSize and Orientation in ConfigurationChanges makes rotation arrive as a
    /// configuration change. Without it, Android would destroy and recreate the activity, rerunning
    /// OnCreate and its subscriptions.
    /// </summary>
    [Activity(Label = "PGA Mobile", Icon = "@drawable/icon", Theme = "@style/MainTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        // Android => Canal primario
        public const string PRIMARY_CHANNEL_ID = "es.talsaro.pgamobile.x2.Android";
        /// <summary>
        /// Both channel IDs are also used as the channel names. SendPendingMessagesJobService and
        /// SyncWorker post to these same IDs.
        /// </summary>
        public const string STATUS_CHANNEL_ID = "es.talsaro.pgamobile.x2.Android.Status";

        public const int StatusNotificationID = 0;
        /// <summary>
        /// Passed to RequestPermissions in checkPermission. OnRequestPermissionsResult does not
        /// compare against it, so any permission result updates the flags.
        /// </summary>
        private static int REQUEST_CODE_ASK_PERMISSIONS = 123;
        /// <summary>
        /// Set together with Instance in OnCreate. Both hold the most recently created activity and
        /// are null before the first OnCreate.
        /// </summary>
        private static MainActivity _current = null;
        /// <summary>
        /// True from a requestpermissions message until OnRequestPermissionsResult runs.
        /// </summary>
        private bool _doing_permission_request = false;
        /// <summary>
        /// Starts true, is set false when a request begins, and is recomputed from the grant
        /// results.
        /// </summary>
        private bool _all_permissions_granted = true;
        NotificationCompat.Builder StatusNotificationBuilder;
        NotificationManager StatusNotificationManager;

        /// <summary>
        /// needExtraPermission and checkPermission walk this list. Any entry still denied makes the
        /// former return true and is included in the request made by the latter.
        /// </summary>
        List<string> permision_to_quest { get; } = new List<string>() { Android.Manifest.Permission.Camera, Android.Manifest.Permission.RecordAudio , Android.Manifest.Permission.AccessFineLocation  , Android.Manifest.Permission.ReceiveBootCompleted  };
        /// <summary>
        /// OnActivityResult matches this request code to route gallery results into the completion
        /// sources below.
        /// </summary>
        public static readonly int PickImageId = 1000;
        /// <summary>
        /// Completed by OnActivityResult with file paths, or with null when the pick is cancelled
        /// or returns no data.
        /// </summary>
        public TaskCompletionSource<List<string>> PickListImageTaskCompletionSource { set; get; }
        /// <summary>
        /// Completed with an open stream on the picked content. The stream is not closed here, so
        /// whoever awaits it receives it open.
        /// </summary>
        public TaskCompletionSource<System.IO.Stream> PickImageTaskCompletionSource { set; get; }
        /// <summary>
        /// Chooses which completion source OnActivityResult resolves on a successful pick: the
        /// single stream when true, the path list when false.
        /// </summary>
        internal static bool isOnePhoto { get; set; }
        internal static MainActivity Instance { get; private set; }

        public static MainActivity getCurrent()
        {
            return _current;
        }

        /// <summary>
        /// Replaced on every OnResume and cleared in OnPause, so OnPause unbinds only the
        /// connection from the latest resume.
        /// </summary>
        private SendLocationServiceConnection SendLocationServiceConnection {get; set;}
        private SendPendingMessagesServiceConnection SendPendingMessagesServiceConnection { get; set; }

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            // Tab bar and toolbar layouts must be assigned before base.OnCreate so the Forms
            // activity uses them when it builds its views.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            base.OnCreate(savedInstanceState);
            Rg.Plugins.Popup.Popup.Init(this);
            // Instance and _current are set before the handlers are registered and before App is
            // loaded, so static lookups work from then on.
            Instance = this;
            _current = this;

            // Google Maps
            Xamarin.FormsMaps.Init(this, savedInstanceState);
            Forms.Init(this, savedInstanceState);
            FFImageLoading.Forms.Platform.CachedImageRenderer.Init(true);
            
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);

            // Both channels are created at every launch. On API 26 and later, creating a channel
            // whose ID already exists does not add a second channel.
            CreateNotificationChannel();
            CreateNotificationStatusChannel();

            // Handlers return nothing; they fill in the DTO they receive, and the sender reads the
            // answer from that same object after sending. The Firebase token may be null until one
            // has been issued.
            MessagingCenter.Subscribe<DTOFirebaseParameters>(this, "gettoken", (sender) =>
            {
                sender.Token = FirebaseInstanceId.Instance.Token;
            });

            // Preguntar todos los permisos
            MessagingCenter.Subscribe<DTOPermissionsParameters>(this, "needpermissions", (sender) =>
            {
                sender.Needeed = needExtraPermission();
            });

            // Hacer la petición de los permisos
            MessagingCenter.Subscribe<DTOPermissionsParameters>(this, "requestpermissions", (sender) =>
            {
                // The flags are set before asking, so allpermissionsgranted reads false and
                // promptpermissionsinprogess reads true until OnRequestPermissionsResult resets
                // them. If checkPermission finds nothing denied, no request is made and both flags
                // keep these values.
                _doing_permission_request = true;
                _all_permissions_granted = false;

                sender.PermissionsPromptedInProgress = true;
                checkPermission();
            });

            // Ver si hay algún diálogo de petición de permisos visible
            MessagingCenter.Subscribe<DTOPermissionsParameters>(this, "promptpermissionsinprogess", (sender) =>
            {
                // This sets the property to the in-progress flag, so it reads true while a request
                // is pending.
                sender.PermissionsPromptedInProgress = _doing_permission_request;
            });

            MessagingCenter.Subscribe<DTOPermissionsParameters>(this, "allpermissionsgranted", (sender) =>
            {
                sender.AllPermissionsGranted = _all_permissions_granted;
            });

            
            MessagingCenter.Subscribe<DTONetworkInfo>(this, "getdatanetworktype", (sender) =>
            {
                // The network type is written into the same DTO instance the sender passed in.
                DTONetworkInfo result = sender;
                var network = new ConnectivityHelper();
                result.DataNetworkType = network.GetDataNetworkType();
            });

            Bundle extras = Intent.Extras;

            DTOPushParameters push = null;
            // Any non-empty extras are read as push data. GetInt returns 0 for a missing key and
            // GetString returns null, so a partial payload still builds a DTOPushParameters; for
            // example, missing "idremote" gives IDRemote 0.
            if (extras != null && !extras.IsEmpty)
            {
                push = new DTOPushParameters()
                {
                    Type = (ENotificationType)extras.GetInt("type"),
                    IDRemote = extras.GetInt("idremote"),
                    UIDprovider = extras.GetString("uidprovider")
                };
            }
            // push stays null on an ordinary launch with no extras.
            LoadApplication(new App(push));
            var tasks = new TasksLauncher();
            // Runs on every launch. ScheduleSendPending keeps an existing periodic request rather
            // than adding another.
            tasks.ScheduleSendPending();
        }

        private void CreateNotificationChannel()
        {
            // Notification channels exist only from API 26 (O). Older versions need no channel, so
            // both channel methods return early there.
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
                return;
            string name = PRIMARY_CHANNEL_ID;
            string description = "PGAMobile Notifications";
            var channel = new NotificationChannel(PRIMARY_CHANNEL_ID, name, NotificationImportance.Default)
            {
                Description = description
            };

            var notificationManager = (NotificationManager)GetSystemService(Service.NotificationService);
            notificationManager.CreateNotificationChannel(channel);
        }

        private void CreateNotificationStatusChannel()
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
                return;
            string name = STATUS_CHANNEL_ID;
            string description = "PGAMobile Status";
            // Low importance lets status updates appear without sound, unlike the
            // Default-importance primary channel.
            var channel = new NotificationChannel(STATUS_CHANNEL_ID, name, NotificationImportance.Low)
            {
                Description = description
            };

            var notificationManager = (NotificationManager)GetSystemService(Service.NotificationService);
            notificationManager.CreateNotificationChannel(channel);
        }

        private void AndroidEnvironment_UnhandledExceptionRaiser(object sender, RaiseThrowableEventArgs e)
        {
            Log.Write(ETypeLog.EXCEPTION, "MainActivity", e.Exception.Message, true);
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            System.Exception ex = e.ExceptionObject as System.Exception;
            Log.Write(ETypeLog.EXCEPTION, "MainActivity", ex.Message, true);
        }

        private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            Log.Write(ETypeLog.EXCEPTION, "MainActivity", e.Exception.Message, true);
        }

        /// <summary>
        /// Forwards the result to Plugin.Permissions first, then recomputes the flag. Every entry
        /// must be Granted: for [Granted, Denied] the loop stops at the second entry with the flag
        /// false, while an empty grantResults array leaves it true.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            _all_permissions_granted = true;
            foreach (var item in grantResults)
            {
                if (item != Permission.Granted)
                {
                    _all_permissions_granted = false;
                    break;
                }
            }
            _doing_permission_request = false;
        }

        /// <summary>
        /// Only PickImageId results are handled. Any exception, including one from completing a
        /// source a second time, is logged to the console and not rethrown.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent intent)
        {
            base.OnActivityResult(requestCode, resultCode, intent);
            try
            {
                if (requestCode == PickImageId)
                {
                    // A cancelled pick resolves both completion sources with null; one that was
                    // not set up or is already completed is skipped.
                    if ((resultCode == Result.Ok) && (intent != null))
                    {
                       if(isOnePhoto)
                        {
                            // Single-photo mode opens the picked content URI directly; no path or
                            // temp file is produced.
                            Android.Net.Uri uri = intent.Data;
                            System.IO.Stream stream = ContentResolver.OpenInputStream(uri);
                            PickImageTaskCompletionSource.SetResult(stream);
                        }
                        else
                        {
                            // From API 28 (Android 9) each picked item is copied into a temp file.
                            // Below 28 the method tries to resolve a filesystem path through the
                            // content resolver instead.
                            int osVersion = int.Parse(Build.VERSION.Sdk);
                            try
                            {
                                // Mutiples fotos
                                ClipData clipData = intent.ClipData;
                                List<string> fileNames = new List<string>();

                                if (clipData != null)
                                {
                                    for (int i = 0; i < clipData.ItemCount; i++)
                                    {
                                        Android.Net.Uri uri = clipData.GetItemAt(i).Uri;
                                        string path = null;
                                        if (osVersion >= 28)
                                        {
                                            // The item index picks the temp file name, so three
                                            // picks produce gallerytmp0.jpg, gallerytmp1.jpg and
                                            // gallerytmp2.jpg.
                                            path = createTempImageFile(uri, i);
                                        }
                                        else
                                        {
                                            path = GetRealPathFromURI(uri);
                                        }

                                        // Items whose copy or lookup fails are dropped. If three
                                        // items are picked and the second fails, the list holds
                                        // two paths.
                                        if (path != null)
                                        {
                                            fileNames.Add(path);
                                        }
                                    }
                                }
                                else if (intent.Data != null) // Foto normal
                                {
                                    Android.Net.Uri uri = intent.Data;
                                    string path = null;

                                    if (osVersion >= 28)
                                    {
                                        path = createTempImageFile(uri, 0);
                                    }
                                    else
                                    {
                                        path = GetRealPathFromURI(uri);
                                    }

                                    if (path != null)
                                    {
                                        fileNames.Add(path);
                                    }
                                    PickListImageTaskCompletionSource.SetResult(fileNames);
                                }
                                else
                                    fileNames = null;

                                // When the intent carries neither ClipData nor Data, the list
                                // source completes with null.
                                PickListImageTaskCompletionSource.SetResult(fileNames);
                            }
                            catch (System.Exception ex) { }
                        }
                    }
                    else
                    {
                        PickImageTaskCompletionSource?.TrySetResult(null);
                        PickListImageTaskCompletionSource?.TrySetResult(null);
                    }
                }
            }
            catch(System.Exception ex)
            {
                es.talsaro.utils.debug.Log.ConsoleWrite("Android.OnActivityResult", ex.Message);
            }
        }

        /// <summary>
        /// Copies the content behind uri to tmp/gallerytmp{id}.jpg under the data storage path and
        /// returns that path, or null on any failure. The tmp folder must already exist, or
        /// FileStream throws and null is returned. A path handed out earlier with the same id
        /// afterwards holds the newer copy.
        /// </summary>
        private string createTempImageFile(Android.Net.Uri uri, int id = 0)
        {
            try
            {
                System.IO.Stream stream = ContentResolver.OpenInputStream(uri);

                string path = new es.talsaro.pgamobile.v2.Droid.dependency.FileHelper().getDataStoragePath() + "/tmp/gallerytmp" + id + ".jpg";

                // Create truncates any older temp file with the same name before copying.
                using (var writeStream = new System.IO.FileStream(path, System.IO.FileMode.Create))
                {
                    /* Using 1k buffer size; change as required */
                    var buffer = new byte[1024];
                    // Read returns 0 only at end of stream. A 2500-byte image is copied in reads
                    // of 1024, 1024 and 452 bytes, and the fourth read returns 0 and ends the
                    // loop.
                    int bytesRead = 0;
                    do
                    {
                        bytesRead = stream.Read(buffer, 0, 1024);

                        if (bytesRead > 0)
                        {
                            writeStream.Write(buffer, 0, bytesRead);
                        }

                    } while (bytesRead > 0);
                }

                return path;
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// First queries the URI itself for a "_data" column. Without one, the part after ':' in
        /// the document ID, such as "42" from "image:42", is looked up by _id in the internal image
        /// store, then the external one. Any exception, such as an ID without ':' or an empty
        /// cursor, makes the method return null.
        /// </summary>
        public string GetRealPathFromURI(Android.Net.Uri contentURI)
        {
            try
            {
                string answer = "";
                //Getting the Real File path from URI
                Android.Database.ICursor cursor = null;
                cursor = this.ContentResolver.Query(contentURI, null, null, null, null);
                // If the cursor has no rows, GetString throws and the catch returns null.
                cursor.MoveToFirst();
                int idx = cursor.GetColumnIndex("_data");
                if (idx != -1)
                    answer = cursor.GetString(idx); //Getting the Real file path

                else
                {
                    string document_id = DocumentsContract.GetDocumentId(contentURI).Split(':')[1];

                    string selection = "_id=?";
                    var columns = new string[] { "_data" };

                    Android.Database.ICursor cursorx = ContentResolver.Query(MediaStore.Images.Media.InternalContentUri, columns, selection, new string[] { document_id }, null);

                    // The external store is queried only when the internal store has no row with
                    // that _id.
                    if (cursorx.Count == 0)
                    {
                        cursorx = ContentResolver.Query(MediaStore.Images.Media.ExternalContentUri, columns, selection, new string[] { document_id }, null);
                    }

                    int column_index = cursorx.GetColumnIndexOrThrow("_data");
                    cursorx.MoveToFirst();
                    answer = cursorx.GetString(column_index);
                }

                return answer;
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns true only when Play Services reports Success. Otherwise it builds a toast with
        /// either the resolvable error text or a generic message, and returns false.
        /// </summary>
        public bool CheckForGoogleServices()
        {
            int resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);

            if (resultCode != ConnectionResult.Success)
            {

                if (GoogleApiAvailability.Instance.IsUserResolvableError(resultCode))
                {
                    Toast.MakeText(this, GoogleApiAvailability.Instance.GetErrorString(resultCode), ToastLength.Long);
                }
                else
                {
                    Toast.MakeText(this, "This device does not support Google Play Services", ToastLength.Long);
                }
                return false;
            }
            else
            { return true; }

        }

        private bool needExtraPermission()
        {
            // Below API 23 permissions are granted at install time, so nothing needs asking and
            // false is returned.
            if ((int)Build.VERSION.SdkInt >= 23)
            {
                foreach (string item in permision_to_quest)
                {
                    if (CheckSelfPermission(item) == Permission.Denied)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Requests only the permissions still denied, as one batch. Android delivers the answer to
        /// OnRequestPermissionsResult.
        /// </summary>
        private void checkPermission()
        {
            if ((int)Build.VERSION.SdkInt >= 23)
            {
                List<string> permissionsToQuest = new List<string>();
                foreach (string item in permision_to_quest)
                {
                    if (CheckSelfPermission(item) == Permission.Denied)
                        permissionsToQuest.Add(item);
                }

                if (permissionsToQuest.Count > 0)
                    RequestPermissions(permissionsToQuest.ToArray(), REQUEST_CODE_ASK_PERMISSIONS);
            }
        }

        /// <summary>
        /// Each resume starts the location service and binds a fresh connection. Errors from either
        /// call are swallowed so a resume never fails on them.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            Intent sendlocationserviceintent = new Intent(this, typeof(SendLocationService));
            
            SendLocationServiceConnection = new SendLocationServiceConnection();
            try
            {
                StartService(sendlocationserviceintent);
                // The service is both started and bound; the connection object is replaced on
                // every resume and unbound in OnPause.
                BindService(sendlocationserviceintent, SendLocationServiceConnection, Bind.AutoCreate);
            }
            catch
            {
            }

            // Cancelling the SYNC_WORK tag stops the periodic background sync while the app is in
            // the foreground; OnStop enqueues it again.
            var tasks = new TasksLauncher();
            tasks.CancelSyncTask();
        }

        protected override void OnPause()
        {
            base.OnPause();
            // The null check, together with clearing the field, means each bound connection is
            // unbound at most once. Unbind errors are ignored.
            if (SendLocationServiceConnection != null)
            {
                try
                {
                    UnbindService(SendLocationServiceConnection);
                }
                catch
                {
                }
                SendLocationServiceConnection = null;
            }
        }

        protected override void OnStop()
        {
            base.OnStop();
            // On leaving the foreground, a one-time send of pending messages is queued and the
            // periodic sync that OnResume cancelled is restored.
            var tasks = new TasksLauncher();
            tasks.LaunchSendPending();
            tasks.ScheduleSync();
        }
    }
}
