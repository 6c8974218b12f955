using System;
using es.talsaro.pgamobile.v2.ui;
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(WebView), typeof(dranonix.Droid.CustomWVRender))]
namespace dranonix.Droid
{
    /// <summary>
    /// Registered for every Xamarin.Forms WebView, but assumes the element is a CustomWebView.
    /// </summary>
    public class CustomWVRender : WebViewRenderer
    {
        public CustomWVRender(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
            {
                var customWebView = Element as CustomWebView;
                // Stops pages loaded from file URLs from reading content of other origins.
                Control.Settings.AllowUniversalAccessFromFileURLs = false;
                if (!customWebView.IsPdf)
                {
                    Control.LoadUrl(customWebView.Uri);
                }
                else
                {
                    // PDFs go through the Google Drive viewer, which fetches the document itself,
                    // so the Uri must be reachable from outside the device.
                    Control.LoadUrl("https://drive.google.com/viewerng/viewer?embedded=true&url=" + customWebView.Uri);
                }
            }
        }
    }
}
