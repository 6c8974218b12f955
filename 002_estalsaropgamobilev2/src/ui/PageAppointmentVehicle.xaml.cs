/*
 * This page lets the user build the list of vehicles attached to the shared appointment in
 * PageAppointment.Appointment. The constructor appends a new outgoing vehicle detail, pending to
 * grab, to that appointment and wires up the search bar, the add button and the list tap. On first
 * appearance it downloads the available vehicles into the picker. It then copies the vehicles of
 * the appointment's vehicle details, including the new empty one, into the observable collection
 * behind the list. Adding writes the picked vehicle to both the collection and this page's detail,
 * while removing takes it out of the collection and out of every vehicle detail.
 */
using es.talsaro.pgamobile.v2.core;
using es.talsaro.pgamobile.v2.core.dto;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace es.talsaro.pgamobile.v2.ui
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageAppointmentVehicle : ContentPage
    {
        /// <summary>
        /// Full list of downloadable vehicles, set by DownloadVehicles and null until then; the
        /// search filter always works from this list, not from the picker's current source.
        /// </summary>
        List<DTOVehicle> listVehicles;
        /// <summary>
        /// Detail created by this page instance; vehicles added here go only into this detail.
        /// </summary>
        DTOAppointmentDetail dtoAppointmentDetail;
        /// <summary>
        /// Bound to lstVehicles, so Add and Remove show up without rebinding; it holds vehicles
        /// from every vehicle detail, and its count drives the list's visibility.
        /// </summary>
        ObservableCollection<DTOVehicle> ocDtoVehicle;
      
        /// <summary>
        /// OnAppearing fires again when returning from pushed pages, so this flag keeps the
        /// download and load to one run and stops vehicles being added to ocDtoVehicle twice.
        /// </summary>
        bool isFirstBoot;

        public PageAppointmentVehicle()
        {
            InitializeComponent();

            // creamos el array de vehículos y lo añadimos a PageAppointment.Appointment
            dtoAppointmentDetail = new DTOAppointmentDetail()
            {
                DeliveryStatus = EDeliveryStatus.PendingToGrab,
                Direction = EAppointmentDetailDirection.Out,
                ObjectValue = new DTOAppointmentDetailVehicle() { Vehicles = new List<DTOVehicle>() },
                Type = EAppointmentDetailType.Vehicle
            };

            // insertamos el detalle en PageAppointment.Appointment
            PageAppointment.Appointment.Detail.Add(dtoAppointmentDetail);

            sbSearchVehicle.TextChanged += SbSearchVehicle_TextChanged;

            ocDtoVehicle = new ObservableCollection<DTOVehicle>();
            lstVehicles.ItemsSource = ocDtoVehicle;
            lstVehicles.ItemTapped += LstVehicles_ItemTapped;
            btVehicle.Clicked += BtAdd_Clicked;

            // Must come after InitializeComponent because it touches btVehicle and slVehicle.
            CheckStackLayoutVehicle();

            //indicamos que estamos en el primer arranque
            isFirstBoot = true;
        }

        /// <summary>
        /// As an async void override, any exception must be caught here or it would escape to the
        /// UI thread.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                if (isFirstBoot)
                {
                    // descargamos los vehículos disponibles
                    await DownloadVehicles();
                    // Runs after the download, so the picker source is set before the list is
                    // filled.
                    await LoadVehicleSelected();

                    // Called after loading, so the list shows only when at least one vehicle is
                    // already selected.
                    CheckIfExistsVehicleInList();

                    // cambiamos el indicador a false
                    isFirstBoot = false;
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Mensaje de error", "Ha ocurrido el siguiente error durante la carga de los vehículos: " + ex.Message, "Cerrar");
                // The page is closed after a load error, so isFirstBoot stays true and no
                // half-loaded page remains.
                await Navigation.PopAsync();
            }
        }

        //ocultamos el botón de añadir según el estado en el que se encuentra el trabajo
        private void CheckStackLayoutVehicle()
        {           
            // Any status other than InProgress hides the add button and the picker area;
            // tap-to-remove is not checked against the status here.
            if (PageAppointment.Appointment.LocalStatus != EAppointmentState.InProgress)
            {
                ToolbarItems.Remove(btVehicle);
                slVehicle.IsVisible = false;
            }
        }

        private async void LstVehicles_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                // Reads the list's SelectedItem rather than e.Item.
                if (lstVehicles.SelectedItem is DTOVehicle dtoVehicle)
                {
                    // comprobamos que no ha sido bloqueado por enviarlo al proveedor.
                    if (dtoVehicle.Locked)
                    {
                        await DisplayAlert("Mensaje de ayuda", "El vehículo ya se ha enviado a su proveedor, por lo tanto, ya no es posible quitarlo del listado.", "Aceptar");
                    }
                    else if (await DisplayAlert("Mensaje de confirmación", "¿Desea quitar el vehículo seleccionado" + dtoVehicle.vehicleInfoComplete + "?", "Aceptar", "Cancelar"))
                    {
                        // lo eliminamos del oc
                        ocDtoVehicle.Remove(dtoVehicle);

                        // lo eliminamos de la lista de cada detalle de vehículos
                        foreach (DTOAppointmentDetail detail in PageAppointment.Appointment.Detail.Where(d => d.Type == EAppointmentDetailType.Vehicle))
                        {
                            // Removes the vehicle from every vehicle detail, not only this page's,
                            // so vehicles loaded from earlier details can be dropped too.
                            detail.ValueDetailVehicle.Vehicles.Remove(dtoVehicle);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Mensaje de error", "Ha ocurrido el siguiente error al eliminar el vehículo: " + ex.Message, "Cerrar");
            }
            finally
            {
                // Runs in finally so the list hides once the last vehicle is removed, even after
                // an error.
                CheckIfExistsVehicleInList();
            }
        }

        private void CheckIfExistsVehicleInList()
        {
            if (ocDtoVehicle.Count > 0)
            {
                slVehicles.IsVisible = true;
                lstVehicles.IsVisible = true;
            }
            else
            {
                slVehicles.IsVisible = false;
                lstVehicles.IsVisible = false;
            }
        }

        private void ClearData()
        {
            sbSearchVehicle.Text = "";
            // Clearing the picker means a second click shows the "select a vehicle" message
            // instead of adding the same vehicle again.
            pkVehicles.SelectedItem = null;
        }

        private async void BtAdd_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (pkVehicles.SelectedItem is DTOVehicle dtoVehicle)
                {
                    // comprobamos que no exista en la lista antes de insertarlo
                    if (ocDtoVehicle.Where(reg => reg.Equals(dtoVehicle)).Count() == 0)
                    {
                        // insertamos en el array
                        ocDtoVehicle.Add(dtoVehicle);
                        dtoAppointmentDetail.ValueDetailVehicle.Vehicles.Add(dtoVehicle);

                        ClearData();
                    }
                    else
                    {
                        await DisplayAlert("Mensaje de ayuda", "Este vehículo ya esta insertado en el listado.", "Cerrar");
                    }
                }
                else
                {
                    await DisplayAlert("Mensaje de ayuda", "Debe seleccionar un vehículo.", "Cerrar");
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Mensaje de error", "Ha ocurrido el siguiente error: " + ex.Message, "Cerrar");
            }
            finally
            {
                CheckIfExistsVehicleInList();
            }
        }
        
        private void SbSearchVehicle_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(e.NewTextValue))
                {
                    // filtramos el listado y lo añadimos al origen del control picker
                    pkVehicles.ItemsSource = new ObservableCollection<DTOVehicle>(listVehicles.Where(reg => reg.ToString().ToUpper().Contains(e.NewTextValue.ToUpper())));
                }
                else
                {
                    // en caso de blanco mostramos el listado
                    pkVehicles.ItemsSource = listVehicles;
                }
            }
            catch (Exception ex)
            {
                // Not awaited because this handler is synchronous.
                DisplayAlert("Mensaje de error", "Ha ocurrido el siguiente error: " + ex.Message, "Cerrar");
            }
        }
        
        private async Task DownloadVehicles()
        {
            try
            {
                listVehicles = await new Vehicles(null).getFromAppointmentAsync(PageAppointment.Appointment);

                // Picker updates are queued to the main thread, so they may run after
                // LoadVehicleSelected has started.
                Device.BeginInvokeOnMainThread(() =>
                {
                    pkVehicles.ItemsSource = listVehicles;

                    // si no hay elementos deshabilitamos el picker y el searchbar
                    if (pkVehicles.Items.Count == 0)
                    {
                        sbSearchVehicle.IsEnabled = false;
                        pkVehicles.IsEnabled = false;
                        pkVehicles.Title = "No hay vehículos disponibles";
                    }
                });
            }
            catch (Exception)
            {
                // Rethrows so the OnAppearing caller shows the alert and closes the page.
                throw;
            }
        }

        private async Task LoadVehicleSelected()
        {
            try
            {
                foreach (DTOAppointmentDetail reg in PageAppointment.Appointment.Detail.Where(reg => reg.Type == EAppointmentDetailType.Vehicle))
                {
                    foreach (DTOVehicle vehicle in reg.ValueDetailVehicle.Vehicles)
                    {
                        // si se ha enviado al proveedor se bloquea
                        vehicle.Locked = reg.DeliveryStatus == EDeliveryStatus.Sent || reg.DeliveryStatus == EDeliveryStatus.Outbox;

                        // The same instance is added to the collection, so a later removal by
                        // reference matches the detail's entry.
                        ocDtoVehicle.Add(vehicle);
                    }
                }   
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
