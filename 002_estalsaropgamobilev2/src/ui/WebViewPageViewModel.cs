/*
 * Holds an address and a flag saying whether it is a PDF, both set in the constructor; the setters
 * never raise PropertyChanged, so bindings only see the values as constructed.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using es.talsaro.pgamobile.v2.core.dto;
using Xamarin.Forms;

namespace es.talsaro.pgamobile.v2.ui
{
    public class WebViewPageViewModel : INotifyPropertyChanged
    {
        public bool IsPdf { get; set; }
        public string Uri { get; set; }

        public WebViewPageViewModel(string uri, bool isPdf)
        {
            Uri = uri;
            IsPdf = isPdf;
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
