/*
 * Holds application-wide settings read by the rest of the app: service base addresses that can be
 * overridden through environment variables, the reported app version, API version thresholds,
 * retry limits and date format strings. All values are static, so callers read them directly; the
 * private constructor and get() only hand out one shared instance that carries no state of its
 * own.
 */
using Xamarin.Essentials;
using Xamarin.Forms;

namespace es.talsaro.pgamobile.v2.core
{
    public class Parameters
    {
        internal static readonly string IDAPP = "APP_ID_PLACEHOLDER";
        /// <summary>
        /// The environment variable wins when set, otherwise the built-in default is used; it is
        /// read once at type initialization, so changing the variable later has no effect.
        /// </summary>
        internal static readonly string URL_PGALICENSE_SERVICE = System.Environment.GetEnvironmentVariable("TALSARO_SERVER_URL") ?? "https://license-service.example/plus/ws/api/";
        internal static readonly string URL_TESTING_PGALICENSE_SERVICE = System.Environment.GetEnvironmentVariable("TALSARO_SERVER_TESTING_URL") ?? "https://license-service.example/test/ws/api/";
        /// <summary>
        /// The geocoding path and the "latlng=" query key are appended after the override, so an
        /// overriding value must already end with the API base path and a trailing slash; callers
        /// only append the coordinates.
        /// </summary>
        internal static readonly string URL_GOOGLE_SERVICE = (System.Environment.GetEnvironmentVariable("GOOGLE_MAPS_URL") ?? "https://maps.googleapis.com/maps/api/") + "geocode/json?latlng=";
        public static string StringVersion
        {
            get
            {
                try
                {
                    // On WPF a fixed "2.0" is returned instead of asking Xamarin.Essentials for
                    // the package version.
                    return (Device.RuntimePlatform == "WPF") ? "2.0" : AppInfo.VersionString;
                }
                catch
                {
                    return "No se pudo obtener la versión de PGA Mobile";
                }
            }
        }
        public static readonly int MINOR_API_VERSION_FOR_ENCODE_DATA_DETAIL = 67;
        public static readonly int MINOR_API_VERSION_FOR_SEND_APPOINMENT = 70;
        public static readonly int MINOR_API_VERSION_FOR_GET_UPDATE_STATUS = 92;
        public static readonly int MINOR_API_VERSION_FOR_SEND_CHECKIN = 105;
        public static readonly int MINOR_API_VERSION_FOR_SEND_INJURED = 117;
        public static readonly int MINOR_API_VERSION_FOR_SEND_APPOINTMENT_CHANGE_BEFORE_CHECKIN = 119;
        public static readonly int MINOR_API_VERSION_FOR_GET_NOT_CLAIMS_WORKORDERS = 162;
        public static readonly int MINOR_API_VERSION_FOR_GET_THIRDS = 163;
        public static readonly int MINOR_API_VERSION_FOR_GET_PHOTO_PREVIOUS = 169;
        public static readonly int MINOR_API_VERSION_FOR_USE_RESOLUTION_TREES = 170;
        public static readonly int MINOR_API_VERSION_FOR_SEND_LOCATION = 181;
        /// <summary>
        /// Minutes subtracted from a provider token's TTL in getTokenFromUidProvider: a token with
        /// TTL 60 is renewed once 50 minutes have passed.
        /// </summary>
        public static readonly int TOKEN_TTL_OFFSET = 10;
        public static readonly int MAX_NUMBER_OF_ATTEMPTS_TO_SEND_MSG = 10;
        /// <summary>
        /// int.MinValue is used as the marker for "no value" in int fields.
        /// </summary>
        public static readonly int NULLValueforInt = int.MinValue;
        internal static readonly int MAX_ATTEMPT_TO_SEND_MESSAGE = 5;

        private static Parameters _param = null;
        public static readonly string PARAM_RETURN_CAMERAPICK = "PARAM_RETURN_CAMERAPICK";
        public static readonly string PARAM_RETURN_SCALEPICK = "PARAM_RETURN_SCALEPICK";
        public static readonly string PARAM_MAX_WIDTH_CAMERAPICK = "PARAM_MAX_WIDTH_CAMERAPICK";

        internal static readonly string AppointmentDateText= "dd/MM/yyy, H:mm";
        internal static readonly string AppointmentDateTextNoAgreed= "dd/MM/yyy";
        internal static readonly string SessionDateText= "dd/MM/yyy H:mm";
        private Parameters()
        {
        }
        /// <summary>
        /// Lazily creates the instance on first call, without locking.
        /// </summary>
        public static Parameters get()
        {
            if (_param == null)
            {
                _param = new Parameters();
            }
            return _param;
        }
    }
}
