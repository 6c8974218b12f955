// Stand-in for Plugin.Permissions: keeps the grant results the Android head forwards to it.
using System;
using System.Collections.Generic;

namespace Plugin.Permissions
{
    public class PermissionsImplementation
    {
        static readonly Lazy<PermissionsImplementation> current = new Lazy<PermissionsImplementation>(() => new PermissionsImplementation());
        readonly Dictionary<string, bool> granted = new Dictionary<string, bool>();

        public static PermissionsImplementation Current => current.Value;

        /// <summary>Whether the named permission was granted in the last answer that included it (null if never asked).</summary>
        public bool? IsGranted(string permission) { lock (granted) return granted.TryGetValue(permission, out bool g) ? g : (bool?)null; }

        /// <summary>Android's results: 0 is Granted, anything else Denied.</summary>
        public void OnRequestPermissionsResult<T>(int requestCode, string[] permissions, T[] grantResults) where T : struct, Enum
        {
            lock (granted)
                for (int i = 0; i < permissions.Length && i < grantResults.Length; i++)
                    granted[permissions[i]] = Convert.ToInt64(grantResults[i]) == 0;
        }
    }
}
