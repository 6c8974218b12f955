/*
 * Service connection handed to BindService for the location service. It only writes to the console
 * when the connection is made or lost, and keeps no reference to the binder.
 */
using System;

using Java.Lang;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Locations;


namespace dranonix.Droid
{
    class SendLocationServiceConnection : Java.Lang.Object, IServiceConnection
    {

        void IServiceConnection.OnServiceConnected(ComponentName name, IBinder service)
        {
            Console.WriteLine("OnServiceConnected() Method called");

        }

        void IServiceConnection.OnServiceDisconnected(ComponentName name)
        {
            Console.WriteLine("OnServiceDISConnected() Method called");

        }
    }
}
