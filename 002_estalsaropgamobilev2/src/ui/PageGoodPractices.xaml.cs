using es.talsaro.pgamobile.v2.core;
using System.Net;
using Xamarin.Forms;

namespace es.talsaro.pgamobile.v2.ui
{
    public partial class PageGoodPractices : ContentPage, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Inicializa la vista
        /// </summary>
        public PageGoodPractices()
        {
            // The Android viewer is bound to the URL-encoded address with the PDF flag set, while
            // other platforms load the raw address in a plain WebView.
            InitializeComponent();

            //Cargamos el binding context de la aplicación
            BindingContext = new WebViewPageViewModel(WebUtility.UrlEncode("https://files.example/pgamobileguia.pdf"), true);

            //Mostramos solo el webmodel visible en android
            if (Device.RuntimePlatform == "Android")
            {
                // The custom viewer starts hidden in XAML, so only Android shows it; elsewhere it
                // stays in the layout but invisible.
                webviewandroid.IsVisible = true;
            }
            else
            {
                //Cargamos el webview normal
                sl.Children.Add(
                    new WebView()
                    {
                        Source = "https://files.example/pgamobileguia.pdf",
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand
                    });
            }

            //Guardamos en opciones que se ha cargado la guía de buenas prácticas en la aplicación
            using (Options o = new Options())
            {
                // Setting this flag on every construction records the view even if the PDF later
                // fails to load.
                o.PromptGoodPracticeGuideView = true;
            }
        }
    }
}
