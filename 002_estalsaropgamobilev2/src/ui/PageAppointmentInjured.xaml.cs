/*
 * Lets the user list, add, edit and remove injured persons for the appointment held in
 * PageAppointment.Appointment. The constructor appends a new outgoing Injured detail to that
 * appointment. OnAppearing then loads, once, every injured person from all Injured details into
 * the observable list bound to the screen. A tap on the list either deletes a person from every
 * Injured detail or moves their data into the form for editing, and the add button stores the form
 * as a new person in the page's own detail, replacing the one under edit. Persons whose detail was
 * sent or is in the outbox are locked against change.
 */
using es.talsaro.pgamobile.v2.core;
using es.talsaro.pgamobile.v2.core.dto;
using es.talsaro.pgamobile.v2.dataaccess;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace es.talsaro.pgamobile.v2.ui
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageAppointmentInjured : ContentPage
    {
        /// <summary>
        /// The detail this page creates; every person added through the form goes into its list.
        /// </summary>
        private DTOAppointmentDetail dtoAppointmentDetail;
        /// <summary>
        /// Screen-bound list of the persons shown; it holds the same objects that are stored in the
        /// details, not copies.
        /// </summary>
        private ObservableCollection<DTOInjured> ocdtoi;
        private WebServiceWebManager ws;
        private Users users;

        /// <summary>
        /// Local user loaded in OnAppearing; its credentials are used when reporting errors to the
        /// manager.
        /// </summary>
        private DTOUser dtou;

        /// <summary>
        /// Keeps the loading in OnAppearing to a single run, since that event fires again whenever
        /// the page comes back into view; a second run would add every person to the list twice.
        /// </summary>
        private bool isFirstBoot;

        /// <summary>
        /// Person currently taken off the list for editing, or null when the form holds a new
        /// person.
        /// </summary>
        private DTOInjured dtoInjuredEdit;

        public PageAppointmentInjured(bool requires_attention = false)
        {
            InitializeComponent();

            dtoAppointmentDetail = new DTOAppointmentDetail()
            {
                DeliveryStatus = EDeliveryStatus.PendingToGrab,
                Direction = EAppointmentDetailDirection.Out,
                RequiresAttention = requires_attention,
                ObjectValue = new DTOAppointmentDetailInjured()
                {
                    Injureds = new List<DTOInjured>()
                },
                Type = EAppointmentDetailType.Injured
            };

            // The detail is appended at once, before any person is added, so the appointment keeps
            // an Injured detail with an empty list even if the user leaves without adding anyone.
            PageAppointment.Appointment.Detail.Add(dtoAppointmentDetail);

            ocdtoi = new ObservableCollection<DTOInjured>();
            lstInjured.ItemsSource = ocdtoi;

            //Eventos
            btAddInjured.Clicked += BtAddInjured_Clicked;
            lstInjured.ItemTapped += LstInjured_ItemTapped;

            ws = new WebServiceWebManager();
            users = new Users(null);

            isFirstBoot = true;
            
            //Presentamos o no el statck layout de adición de perjudicados dependiendo del estado de la cita
            CheckStackLayout();
        }

        protected override async void OnAppearing()
        {
            try
            {
                if (isFirstBoot)
                {
                    dtou = await users.getUserLocalAsync(true);
                    await LoadInjureds();

                    // Set only after a successful load; on failure the page is popped instead.
                    isFirstBoot = false;
                }
            }
            catch (Exception ex)
            {
                // If the user lookup itself failed, dtou is still null here and no report is sent.
                if (dtou != null)
                    await ws.SendDataToManager(dtou.User, dtou.Password, ETypeMessageManager.Error, "Ha ocurrido el siguiente error durante la carga de los perjudicados: " + ex.Message);
                await DisplayAlert("Mensaje de error", "Ha ocurrido el siguiente error durante la carga de los perjudicados: " + ex.Message, "Cerrar");
                await Navigation.PopAsync();
            }
        }

        private async Task LoadInjureds()
        {
            try
            {
                // Also visits the detail this page just appended, whose list is still empty, so it
                // adds nothing.
                foreach (var reg in PageAppointment.Appointment.Detail.Where(reg => reg.Type == EAppointmentDetailType.Injured))
                {
                    foreach (var item in reg.ValueDetailInjured.Injureds)
                    {
                        // A person counts as locked when their detail was Sent or is in the
                        // Outbox; for example, a detail still PendingToGrab leaves its persons
                        // editable.
                        item.Locked = reg.DeliveryStatus == EDeliveryStatus.Sent || reg.DeliveryStatus == EDeliveryStatus.Outbox;
                        ocdtoi.Add(item);
                    }
                }

                if (ocdtoi.Count > 0)
                {
                    // Visibility changes are posted to the main thread because this runs after
                    // awaits.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        slInjured.IsVisible = true;
                        lstInjured.IsVisible = true;
                    });
                }
            }
            catch (Exception)
            {
                // Rethrown so that OnAppearing reports the error and closes the page.
                throw;
            }
        }

        private void CheckStackLayout()
        {
            // The form for new persons is hidden for any appointment state other than InProgress;
            // nothing here shows it again.
            if(PageAppointment.Appointment.LocalStatus != EAppointmentState.InProgress)
            {
                slInjuredNew.IsVisible = false;
            }
        }

        private async void LstInjured_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                // Reads the list's selected item rather than the tapped item from the event
                // arguments.
                DTOInjured dtoinjured = lstInjured.SelectedItem as DTOInjured;

                if (dtoinjured != null)
                {
                    if(dtoinjured.Locked)
                    {
                        await DisplayAlert("Mensaje de ayuda", "El perjudicado ya se ha enviado a la cita, por lo tanto, ya no es posible eliminarlo del listado.", "Aceptar");
                        return;
                    }

                    // DisplayAlert returns true for the accept button (Modificar) and false for
                    // the cancel button (Eliminar).
                    bool action = await DisplayAlert("Mensaje de confirmación", "¿Que acción quiere realizar sobre el perjudicado: " + dtoinjured.Name + "?", "Modificar", "Eliminar");
                    //Eliminamos el perjudicado
                    if (!action)
                    {
                        // Removal touches every Injured detail list, so an unlocked person from
                        // an earlier detail is removed from that detail too.
                        RemoveInjuredFromDetails(dtoinjured);
                        ocdtoi.Remove(dtoinjured);
                    }
                    //Modificamos los datos
                    else if (action)
                    {
                        // Editing takes the person off the screen and copies their data back into
                        // the form; they stay in their detail until the add button replaces them.
                        if (dtoInjuredEdit != null && !ocdtoi.Contains(dtoInjuredEdit))
                            ocdtoi.Add(dtoInjuredEdit);
                        // A person still under edit from an earlier tap was put back on screen
                        // just above, so switching to another person never hides the first one.
                        dtoInjuredEdit = dtoinjured;
                        ocdtoi.Remove(dtoinjured);
                        eInjuredIdentityCard.Text = dtoinjured.IdentityCard;
                        eInjuredAddress.Text = dtoinjured.Address;
                        eInjuredMail.Text = dtoinjured.Mail;
                        eInjuredMobile.Text = dtoinjured.Mobile;
                        eInjuredName.Text = dtoinjured.Name;
                        eInjuredPhone.Text = dtoinjured.Phone;
                    }

                    // Hides the list section once the last person leaves the screen, whether by
                    // removal or by editing.
                    if(ocdtoi.Count == 0)
                    {
                        slInjured.IsVisible = false;
                        lstInjured.IsVisible = false;
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Mensaje de error", "Ha ocurrido el siguiente error: " + ex.Message, "Cerrar");
            }
        }

        private async void BtAddInjured_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Disabling the button and the form for the whole handler stops a second tap from
                // adding the same person twice while the report or alert is awaited; finally
                // re-enables both.
                btAddInjured.IsEnabled = false;
                slInjuredNew.IsEnabled = false;

                // Name is the only required field; an empty or blank name goes to the catch below
                // as an error.
                if (!String.IsNullOrWhiteSpace(eInjuredName.Text))
                {
                    DTOInjured dtdoi = new DTOInjured()
                    {
                        IdentityCard = eInjuredIdentityCard.Text,
                        Name = eInjuredName.Text,
                        Address = eInjuredAddress.Text,
                        Mail = eInjuredMail.Text,
                        Phone = eInjuredPhone.Text,
                        Mobile = eInjuredMobile.Text
                    };

                    if (dtoInjuredEdit != null)
                    {
                        // The edited person is dropped from whichever Injured detail held them,
                        // and the new object is added to this page's detail, so an edit moves the
                        // person into the outgoing detail.
                        RemoveInjuredFromDetails(dtoInjuredEdit);
                        dtoInjuredEdit = null;
                    }

                    ocdtoi.Add(dtdoi);
                    dtoAppointmentDetail.ValueDetailInjured.Injureds.Add(dtdoi);

                    // Clearing the form leaves the name blank, so a repeated tap without new input
                    // is rejected.
                    ClearData();

                    if (ocdtoi.Count > 0)
                    {
                        slInjured.IsVisible = true;
                        lstInjured.IsVisible = true;
                    }
                }
                else throw new Exception("El campo nombre del perjudicado es obligatorio.");
            }
            catch (Exception ex)
            {
                await ws.SendDataToManager(dtou.User, dtou.Password, ETypeMessageManager.Error, "Ha ocurrido un problema al generar el perjudicado: " + ex.Message);
                await DisplayAlert("Mensaje de error", "Ha ocurrido un problema al generar el perjudicado: " + ex.Message, "Cerrar");
            }
            finally
            {
                btAddInjured.IsEnabled = true;
                slInjuredNew.IsEnabled = true;
            }
        }

        /// <summary>
        /// List.Remove drops at most the first matching entry in each detail and does nothing for a
        /// detail that lacks the person.
        /// </summary>
        private void RemoveInjuredFromDetails(DTOInjured dtoinjured)
        {
            foreach (var reg in PageAppointment.Appointment.Detail.Where(reg => reg.Type == EAppointmentDetailType.Injured))
                reg.ValueDetailInjured.Injureds.Remove(dtoinjured);
        }

        private void ClearData()
        {
            eInjuredIdentityCard.Text = "";
            eInjuredName.Text = "";
            eInjuredPhone.Text = "";
            eInjuredAddress.Text = "";
            eInjuredMail.Text = "";
            eInjuredMobile.Text = "";
        }
    }
}
