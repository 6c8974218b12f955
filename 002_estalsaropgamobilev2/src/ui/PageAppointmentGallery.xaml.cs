/*
 * Shows the current appointment's image details whose image type matches the one given to the
 * constructor, in a flow list bound to an observable collection. Images are gathered from
 * PageAppointment.Appointment on the first appearance only. Tapping an image opens PageImage for
 * it, and the share control sends every loaded image's local path through the IShare dependency
 * service. Errors are shown as alerts, and a failed load also closes the page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using es.talsaro.pgamobile.v2.core.dto;
using es.talsaro.pgamobile.v2.dataaccess;

namespace es.talsaro.pgamobile.v2.ui
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageAppointmentGallery : ContentPage
    {
        ObservableCollection<DTOAppointmentDetailImage> ocdtodi;
        EImageType eit;
        /// <summary>
        /// Stays true until the first load succeeds, so returning to this page does not add the
        /// same images to the collection again.
        /// </summary>
        bool isFirtsBoot;

        public PageAppointmentGallery(EImageType eit)
        {
            InitializeComponent();

            this.eit = eit;
            this.ocdtodi = new ObservableCollection<DTOAppointmentDetailImage>();

            this.tiShare.Clicked += TiShare_Clicked;
            this.flvImages.FlowItemTapped += FlvImages_FlowItemTapped;

            this.isFirtsBoot = true;
        }

        protected override async void OnAppearing()
        {
            try
            {
                if (this.isFirtsBoot)
                {
                    // The source is bound before loading, so each image added afterwards reaches
                    // the list through the collection's change notifications.
                    this.flvImages.FlowItemsSource = this.ocdtodi;
                    await LoadImages(this.eit);
                    this.isFirtsBoot = false;
                }
            }
            catch (Exception ex)
            {
                await this.DisplayAlert("Mensaje de error", "Ha ocurrido un error al cargar el listado de imágenes: " + ex.Message, "Cerrar");
                // A failed load leaves isFirtsBoot true and closes the page rather than showing a
                // partial list.
                await this.Navigation.PopAsync();
            }
        }

        async void FlvImages_FlowItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                DTOAppointmentDetailImage image = e.Item as DTOAppointmentDetailImage;
                if(image != null)
                {
                    await this.Navigation.PushAsync(new PageImage(image));
                    // Clears the selection after the image page has been pushed.
                    this.flvImages.SelectedItem = null;
                }
            }
            catch (Exception ex)
            {
                await this.DisplayAlert("Mensaje de error", "Ha ocurrido el siguiente error al abrir la foto: " + ex.Message, "Cerrar");
            }
        }

        async void TiShare_Clicked(object sender, EventArgs e)
        {
            try
            {
                List<string> files = new List<string>();
                foreach (DTOAppointmentDetailImage image in this.ocdtodi)
                {
                    files.Add(image.LocalPath);
                }
                // When no images were loaded, nothing is shared.
                if(files.Count > 0)
                {
                    // The share title is the appointment's complete address followed by a fixed
                    // suffix.
                    await DependencyService.Get<interfaces.IShare>().Show(PageAppointment.Appointment.AddressComplete + " - Listado de fotos", "", files);
                }
            }
            catch(Exception ex)
            {
                await this.DisplayAlert("Mensaje de error", "Ha ocurrido el siguiente error al intentar compartir las fotos: " + ex.Message, "Cerrar");
            }
        }

        async Task LoadImages(EImageType eit)
        {
            try
            {
                Path path = new Path();
                foreach (DTOAppointmentDetail dtoad in PageAppointment.Appointment.Detail)
                {
                    if (dtoad.Type == EAppointmentDetailType.Image)
                    {
                        DTOAppointmentDetailImage image = dtoad.ObjectValue as DTOAppointmentDetailImage;
                        if (image.Type == eit)
                        {
                            // The path is a plain concatenation with no separator added, so
                            // ImagePath has to end with its own. This writes LocalPath onto the
                            // appointment's own detail object.
                            image.LocalPath = path.ImagePath + image.Name;
                            this.ocdtodi.Add(image);
                        }
                    }
                }
            }
            catch(Exception)
            {
                // Rethrows so that OnAppearing can show the error alert and close the page.
                throw;
            }
        }
    }
}
