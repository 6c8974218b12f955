// Stand-in for Google Play services (Android.Gms.Common) and Firebase (Firebase.Iid, Firebase.Messaging).
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Host;
using Android.OS;

namespace Android.Gms.Common
{
    public class ConnectionResult : Java.Lang.Object
    {
        public const int Success = 0, ServiceMissing = 1, ServiceVersionUpdateRequired = 2, ServiceDisabled = 3;
    }

    /// <summary>Play services present unless DEVICE_PLAY_SERVICES gives another ConnectionResult code.</summary>
    public class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();
        public int IsGooglePlayServicesAvailable(Context context) => int.Parse(Settings.Get("PLAY_SERVICES", "0"));
        public bool IsUserResolvableError(int errorCode) => errorCode >= 1 && errorCode <= 3;
        public string GetErrorString(int errorCode) => errorCode switch
        {
            ConnectionResult.Success => "SUCCESS", ConnectionResult.ServiceMissing => "SERVICE_MISSING",
            ConnectionResult.ServiceVersionUpdateRequired => "SERVICE_VERSION_UPDATE_REQUIRED", ConnectionResult.ServiceDisabled => "SERVICE_DISABLED",
            _ => "UNKNOWN_ERROR_CODE(" + errorCode + ")"
        };
    }
}

namespace Firebase.Iid
{
    /// <summary>The token is DEVICE_FIREBASE_TOKEN, else one made for this run of the phone.</summary>
    public class FirebaseInstanceId : Java.Lang.Object
    {
        static readonly string issued = Guid.NewGuid().ToString("N");
        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();
        public string Token => Settings.Get("FIREBASE_TOKEN", issued);
    }
}

namespace Firebase.Messaging
{
    public class RemoteMessage : Java.Lang.Object
    {
        public RemoteMessage(IDictionary<string, string> data, string from = null) { Data = new Dictionary<string, string>(data); From = from; MessageId = Guid.NewGuid().ToString("N"); }
        public IDictionary<string, string> Data { get; }
        public string From { get; }
        public string MessageId { get; }
    }

    public class FirebaseMessagingService : Service
    {
        public override IBinder OnBind(Intent intent) => null;
        public virtual void OnMessageReceived(RemoteMessage message) { }
        public virtual void OnNewToken(string token) { }
    }
}
