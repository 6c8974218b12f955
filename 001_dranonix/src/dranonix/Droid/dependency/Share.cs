/*
 * Android share-sheet implementation of the app's share interface, registered with the
 * Xamarin.Forms dependency service. Show turns each path whose file exists into a content URI from
 * the app's file provider and skips missing files. It then opens a chooser for sending all of them
 * as images, with the given subject and text.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using AndroidX.Core.Content;
using es.talsaro.pgamobile.v2.interfaces;
using Java.Util;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(dranonix.Droid.dependency.Share))]
namespace dranonix.Droid.dependency
{
    public class Share : IShare
    {
        private readonly Context _context;

        public Share()
        {
            _context = global::Android.App.Application.Context;
        }

        public System.Threading.Tasks.Task Show(string title, string message, List<string> filesPath)
        {
            ArrayList files = new ArrayList();

            foreach (string item in filesPath)
            {
                Java.IO.File file = new Java.IO.File(item);
                if (file.Exists())
                {
                    // The authority is the package name plus .fileprovider, which must match the
                    // provider declared for the app.
                    Android.Net.Uri uriForFile = FileProvider.GetUriForFile(global::Android.App.Application.Context, $"{(global::Android.App.Application.Context.PackageName)}.fileprovider", file);
                    files.Add(uriForFile);
                }
            }


            var intent = new Intent();
            intent.SetAction(Intent.ActionSendMultiple);
            intent.SetType("image/*");
            // A null title or message becomes an empty string.
            intent.PutExtra(Intent.ExtraText, message ?? string.Empty);
            intent.PutExtra(Intent.ExtraSubject, title ?? string.Empty);
            intent.PutExtra(Intent.ExtraStream, files);

            var chooserIntent = Intent.CreateChooser(intent, "Send Multiple Images");

            // The read grant lets the chosen app open the content URIs.
            intent.SetFlags(ActivityFlags.GrantReadUriPermission);
            chooserIntent.SetFlags(ActivityFlags.ClearTop);
            // NewTask is needed because the chooser is started from the application context, not
            // from an activity.
            chooserIntent.SetFlags(ActivityFlags.NewTask);
            _context.StartActivity(chooserIntent);

            // Returns an already completed task; it does not wait for the share to finish.
            return System.Threading.Tasks.Task.FromResult(true);
        }
    }
}
