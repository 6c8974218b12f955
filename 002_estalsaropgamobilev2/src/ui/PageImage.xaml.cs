using es.talsaro.pgamobile.v2.core.dto;
using es.talsaro.pgamobile.v2.dataaccess;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace es.talsaro.pgamobile.v2.ui
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageImage : ContentPage
    {
        private string pathImage;
        private DTOAppointmentDetailImage dtoadi;

        /// <summary>
        /// Inicia la vista para la imagen.
        /// </summary>
        /// <param name="dtoadi">recibe el objeto imagen que ejemplo, dtoadi.sourceTMP</param>
        public PageImage(DTOAppointmentDetailImage dtoadi)
        {
            InitializeComponent();

            // Sharing reads pathImage, so the handler only works when LoadImage has set it from a
            // non-blank name.
            tiShare.Clicked += TiShare_Clicked;

            this.dtoadi = dtoadi;
        }

        /// <summary>
        /// Al aparecer la imagen carga la imagen.
        /// </summary>
        protected async override void OnAppearing()
        {
            try
            {
                // Any load failure shows an alert and pops this page, since a blank image view is
                // of no use.
                await LoadImage(dtoadi);
            }
            catch (System.Exception e)
            {
                await DisplayAlert("Mensaje de error", "Ha ocurrido un error al cargar la imagen: " + e.Message, "Cerrar");
                await Navigation.PopAsync();
            }
        }

        /// <summary>
        /// Carga la imagen principal donde
        /// dtoadi: es la imagen
        /// </summary>
        /// <param name="dtoadi">Información de la imagen junto con el source convertido en formato TMP</param>
        /// <returns></returns>
        private async System.Threading.Tasks.Task LoadImage(DTOAppointmentDetailImage dtoadi)
        {
            try
            {
                // With a blank name, pathImage stays null, leaving no file source or share target.
                if (!string.IsNullOrWhiteSpace(dtoadi.Name))
                {
                    //Actualizamos el título de la vista según el nombre de la imagen.
                    Device.BeginInvokeOnMainThread(() => Title = dtoadi.Name);

                    Path path = new Path();
                    pathImage = path.ImagePath + dtoadi.Name;
                }

                if (this.dtoadi.ImageSourceTMP == null)
                {
                    // WPF uses its own Image control without pinch zoom, so each branch must set
                    // the matching control.
                    if (Device.RuntimePlatform != "WPF")
                    {
                        iImage.Source = pathImage;
                    }
                    else
                    {
                        iImageWPF.Source = pathImage;
                    }
                }
                else
                {
                    // An in-memory source has no file on disk to share, so the share button is
                    // removed.
                    Device.BeginInvokeOnMainThread(
                        () => ToolbarItems.Remove(tiShare)
                     );

                    if (Device.RuntimePlatform != "WPF")
                    {
                        ////Cargamos la imagen en memoria sea grande o pequeña (ajusta por defecto a la pantalla)
                        iImage.Source = dtoadi.ImageSourceTMP;
                    }
                    else
                    {
                        iImageWPF.Source = dtoadi.ImageSourceTMP;
                    }
                }
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Evento en el que se comparte la imagen
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void TiShare_Clicked(object sender, System.EventArgs e)
        {
            try
            {
                if (Device.RuntimePlatform != "WPF")
                {
                    await Share.RequestAsync(new ShareFileRequest
                    {
                        Title = Title,
                        File = new ShareFile(pathImage)
                    });
                }
                else
                {
                    // WPF opens an empty mail draft rather than attaching the file; the XAML also
                    // disables the button there.
                    Device.OpenUri(new System.Uri("mailto:"));
                }
            }
            catch (System.Exception e2)
            {
                await DisplayAlert("Mensaje de error", "Ha ocurrido el siguiente error al intentar compartir la imagen: " + e2.Message, "Cerrar");
            }
        }
    }
}
