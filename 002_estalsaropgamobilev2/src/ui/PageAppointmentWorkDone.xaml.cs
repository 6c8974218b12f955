/*
 * Lets the user write up the work done on the current appointment. Accepting appends a timestamp,
 * saves the text through Appointments as a WorkDone detail queued for background sending, and pops
 * back to the previous page. While this runs, the page is disabled and its back button and accept
 * item are hidden, then restored in finally.
 */
using es.talsaro.pgamobile.v2.core;
using es.talsaro.pgamobile.v2.core.dto;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace es.talsaro.pgamobile.v2.ui
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageAppointmentWorkDone : ContentPage
    {
        /// <summary>
        /// Copied into the saved detail; the caller sets it before the user accepts.
        /// </summary>
        public bool RequiresAttention
        {
            get; set;
        }

        public PageAppointmentWorkDone()
        {
            InitializeComponent();

            tiAccept.Clicked += BtAccept_Clicked;
        }

        private async void BtAccept_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Blocking input, back navigation and the accept item stops the handler from
                // running again while its awaits are pending.
                IsEnabled = false;
                NavigationPage.SetHasBackButton(this, false);
                ToolbarItems.Remove(tiAccept);
                DateTime dateNow = DateTime.Now;
                // Each part is unpadded, so minute 7 appears as 7, not 07.
                string sDateHour = dateNow.Day + "-" + dateNow.Month + "-" + dateNow.Year + " " + dateNow.Hour + ":" + dateNow.Minute + ":" + dateNow.Second;

                // Empty or whitespace-only text saves nothing; the page stays open after the help
                // alert.
                if (!string.IsNullOrWhiteSpace(eText.Text))
                {
                    Appointments dao = new Appointments();
                    await dao.grabMessage(PageAppointment.Appointment, new DTOAppointmentDetail() { Type = EAppointmentDetailType.WorkDone, RequiresAttention = RequiresAttention, ObjectValue = eText.Text + "\n(" + sDateHour + ")" }, EGrabType.SaveAndTrySendInBackground);

                    await Navigation.PopAsync();
                }
                else
                {
                    await DisplayAlert("Mensaje de ayuda", "Debe introducir el trabajo realizado para poder continuar", "Aceptar");
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Mensaje de error", "Ha ocurrido el siguiente error al enviar la descripción del trabajo realizado: " + ex.Message + ". Inténtelo de nuevo", "Cerrar");
            }
            finally
            {
                // This runs on every path, so the controls come back after an error as well as
                // after a save.
                NavigationPage.SetHasBackButton(this, true);
                IsEnabled = true;
                ToolbarItems.Add(tiAccept);
            }
        }
    }
}
