/*
 * Extends the Forms web view with two bindable properties, a string Uri and a bool IsPdf, stored
 * through the bindable property system so XAML bindings and styles can set them; the class adds no
 * behaviour of its own.
 */
namespace es.talsaro.pgamobile.v2.ui
{
    public class CustomWebView : Xamarin.Forms.WebView
    {
        public static readonly Xamarin.Forms.BindableProperty UriProperty =
           Xamarin.Forms.BindableProperty.Create(propertyName: "Uri",
           returnType: typeof(string),
           declaringType: typeof(CustomWebView),
           defaultValue: default(string));

        public string Uri
        {
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }

        /// <summary>
        /// Defaults to false, since default(bool) is false; no code in this class reads the value.
        /// </summary>
        public static readonly Xamarin.Forms.BindableProperty IsPdfProperty =
           Xamarin.Forms.BindableProperty.Create(propertyName: "IsPdf",
           returnType: typeof(bool),
           declaringType: typeof(CustomWebView),
           defaultValue: default(bool));

        public bool IsPdf
        {
            get { return (bool)GetValue(IsPdfProperty); }
            set { SetValue(IsPdfProperty, value); }
        }
    }
}
