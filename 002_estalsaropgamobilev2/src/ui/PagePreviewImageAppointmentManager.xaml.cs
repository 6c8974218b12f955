using es.talsaro.pgamobile.v2.core.dto;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace es.talsaro.pgamobile.v2.ui
{
    /// <summary>
    /// Shows one photo of a previous claim full screen.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PagePreviewImageAppointmentManager : ContentPage
    {
        public PagePreviewImageAppointmentManager(ImageSource source, DTODocument document)
        {
            InitializeComponent();
            iImage.Source = source;
        }
    }
}
