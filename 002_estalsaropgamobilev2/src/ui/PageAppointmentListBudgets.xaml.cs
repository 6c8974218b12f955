/*
 * Lists the budget PDFs saved for the current appointment's claim and lets the user open or share
 * one, or start a new budget. Each time the page appears, OpenListBudgets refills the bound
 * collection from the budget storage folder, newest file first. Tapping a row joins that same
 * folder path with the row's file name and passes it to the platform launcher or share sheet. The
 * toolbar item pushes the budget creation page only while the appointment's LocalStatus is 0.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using es.talsaro.pgamobile.v2.core.dto;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using es.talsaro.pgamobile.v2.ui;
using es.talsaro.pgamobile.v2.interfaces;
namespace es.talsaro.pgamobile.v2.ui
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageAppointmentListBudgets : ContentPage
    {
        /// <summary>
        /// Bound to lvBudget once in the constructor; later loads clear and refill this same
        /// instance, so the list view follows the changes without ItemsSource being set again.
        /// </summary>
        ObservableCollection<DTOAppointmentDetailBudget> ocDTOAB = null;

        public PageAppointmentListBudgets()
        {
            InitializeComponent();
            ocDTOAB = new ObservableCollection<DTOAppointmentDetailBudget>();
            lvBudget.ItemsSource = ocDTOAB;
            lvBudget.ItemTapped += LvBudget_ItemTapped;
            tiCreatePdf.Clicked += TiCreatePdf_Clicked;
        }

        /// <summary>
        /// Loading here rather than in the constructor means a budget created on the pushed budget
        /// page shows up when the user comes back. If loading throws, the message is shown and this
        /// page is popped.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                await OpenListBudgets();
            } catch   (Exception exc)
            {
                await DisplayAlert("Mensaje de error", "Ha ocurrido el siguiente error al abrir el listado de presupuestos: " + exc.Message, "Cerrar");
                await Navigation.PopAsync();
            }
        }

        private void TiCreatePdf_Clicked(object sender, EventArgs e)
        {
            try
            {
                //Comprobamos si no está cerrado el parte.
                if (PageAppointment.Appointment.LocalStatus == 0)
                    Navigation.PushAsync(new PageAppointmentBudget());
                else
                    DisplayAlert("Mensaje de ayuda", "No es posible realizar un presupuesto en un parte finalizado.", "Aceptar");
            }
            catch(Exception exc)
            {
                Console.WriteLine(exc.Message);
            }
        }

        private async void LvBudget_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                // Only the row's Name is used to find the file; Date is shown in the list.
                var item = lvBudget.SelectedItem as DTOAppointmentDetailBudget;

                var pathPDF = DependencyService.Get<es.talsaro.pgamobile.v2.interfaces.IFileHelper>().getDataBudgetStoragePath() + item.Name;
                // The returned value is the text of the chosen button, so the cases below must
                // match these labels exactly; cancelling falls through to the default case.
                string action = await DisplayActionSheet("Opciones disponibles", "Cerrar", null, "Abrir presupuesto", "Compartir presupuesto");

                switch (action)
                {
                    case "Abrir presupuesto":
                        //Intentamos abrir el archivo.
                        await Xamarin.Essentials.Launcher.OpenAsync(new Xamarin.Essentials.OpenFileRequest
                        {
                            File = new Xamarin.Essentials.ReadOnlyFile(pathPDF)
                        });
                        break;

                    case "Compartir presupuesto":
                        //Intentamos compartir el arhivo
                        await Xamarin.Essentials.Share.RequestAsync(new Xamarin.Essentials.ShareFileRequest
                        {
                            Title = Title,
                            File = new Xamarin.Essentials.ShareFile(pathPDF),
                        });
                        break;

                    default:
                        break;
                }

            } catch (Exception exc)
            {
                DisplayAlert("Mensaje de error", "Ha ocurrido un problema al abrir el presupuesto: " + exc.Message, "Cerrar");
            }

        }

        async Task OpenListBudgets()
        {
            try
            {
                ocDTOAB.Clear();
                // This is the same folder the tap handler uses, so each stored Name resolves back
                // to a full path there.
                var directory = new DirectoryInfo(DependencyService.Get<es.talsaro.pgamobile.v2.interfaces.IFileHelper>().getDataBudgetStoragePath());
                //Para cargar solo los presupuestos del mismo parte.
                foreach (var item in directory.GetFiles("Presupuesto_" + PageAppointment.Appointment.ClaimInternalCode + "*.pdf").ToArray().OrderByDescending(p => p.CreationTime))
                {
                    // The pattern fixes only the prefix and extension, so for claim code 123 both
                    // Presupuesto_123.pdf and Presupuesto_123_2.pdf match.
                    ocDTOAB.Add(new DTOAppointmentDetailBudget {Name = item.Name, Date = item.CreationTime });

                }
            }
            catch (Exception exc)
            {
                var test = new Exception(exc.Message);
            }
        }

    }
}
