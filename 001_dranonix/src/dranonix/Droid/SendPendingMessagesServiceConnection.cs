/*
 * A service connection whose connect and disconnect callbacks do nothing. It derives from
 * Java.Lang.Object so that Android can call it as a Java IServiceConnection.
 */
using System;

using Android.App;
using Android.Content;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using AndroidX.Core.App;
using AndroidX.Core.Content;
using es.talsaro.pgamobile.v2.core;
using es.talsaro.utils.app;

namespace dranonix.Droid
{
    class SendPendingMessagesServiceConnection : Java.Lang.Object, IServiceConnection
    {
        public void OnServiceConnected(ComponentName name, IBinder service)
        {
        }

        public void OnServiceDisconnected(ComponentName name)
        {
        }
    }
}
