using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using es.talsaro.pgamobile.v2.core;
using es.talsaro.pgamobile.v2.core.dto;
using es.talsaro.pgamobile.v2.dataaccess;

namespace es.talsaro.pgamobile.v2.ui
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageAppointmentChange : ContentPage
    {
        /// <summary>
        /// Page that queues a date and time change for the appointment held in
        /// PageAppointment.Appointment. The new start and end both use the single date chosen in
        /// dpDate.
        /// </summary>
        private TimeSpan timeNow;
        private TimeSpan timeNowFinish;
        private WebServiceWebManager ws;
        public Boolean RequiresAttention { get; set; }
        private Users users;
        private DTOUser dtou;
        private DateTime dtUtc;
        private Appointments appointments;
        private List<DTOAppointment> listAppointments;

        public PageAppointmentChange()
        {
            InitializeComponent();

            this.ws = new WebServiceWebManager();
            this.users = new Users();
            this.appointments = new Appointments();
            this.listAppointments = new List<DTOAppointment>();
            // Defaults are start one hour from now and end two hours from now, kept as time of day
            // only. For example, at 17:20 the pickers show 18:20 and 19:20. At 22:30 the end wraps
            // to 00:30, which is earlier than the start.
            this.dtUtc = DateTime.Now.ToLocalTime();
            this.timeNow = this.dtUtc.AddHours(1).TimeOfDay;
            this.timeNowFinish = this.dtUtc.AddHours(2).TimeOfDay;
            this.tpTime.Time = this.timeNow;
            this.tpTimeFinish.Time = this.timeNowFinish;

            // Handlers are attached after the initial times are set, so those assignments neither
            // reset the end time nor raise the warning.
            this.tiAccept.Clicked += BtAccept_Clicked;
            this.tpTime.PropertyChanged += TpTime_PropertyChanged;
            this.tpTimeFinish.PropertyChanged += TpTimeFinish_PropertyChanged;
        }

        /// <summary>
        /// Loads the user and the in-progress appointments each time the page appears. Until the
        /// load finishes, listAppointments stays empty and the clash check finds nothing.
        /// </summary>
        protected async override void OnAppearing()
        {
            try
            {
                this.dtou = await users.getUserLocalAsync(true);
                this.listAppointments = await this.appointments.getOpenAppointments(EAppointmentState.InProgress);
            }
            catch (Exception ex)
            {
                if (this.dtou != null)
                    await this.ws.SendDataToManager(this.dtou.User, this.dtou.Password, ETypeMessageManager.Error,
                        "Ha ocurrido un problema durante la carga de la ventana de cambio de cita: " + ex.Message);
                await DisplayAlert("Mensaje de error", "Ha ocurrido un problema durante la carga de la ventana de cambio de cita: " + ex.Message + ". Inténtelo de nuevo", "Cerrar");
            }
        }

        private void TpTimeFinish_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // This only warns. The end time stays as chosen and is corrected when accept is
            // pressed.
            if (e.PropertyName.Equals(TimePicker.TimeProperty.PropertyName))
            {
                if (this.tpTimeFinish.Time <= this.tpTime.Time)
                {
                    DisplayAlert("Mensaje de ayuda", "No es posible poner en hora fin un valor menor o igual a la hora de inicio.", "Aceptar");
                }
            }
        }

        private void TpTime_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Any change to the start time also moves the end time, overwriting an end the user
            // chose by hand.
            if (e.PropertyName.Equals(TimePicker.TimeProperty.PropertyName))
            {
                this.dtUtc = new DateTime(0, DateTimeKind.Local);
                this.timeNowFinish = this.dtUtc.AddHours(this.tpTime.Time.Hours + 1).AddMinutes(this.tpTime.Time.Minutes).ToLocalTime().TimeOfDay;
                this.tpTimeFinish.Time = this.timeNowFinish;
            }
        }

        private async void BtAccept_Clicked(object sender, EventArgs e)
        {
            Boolean allowsAppointmentChange = true;
            try
            {
                // Hides accept and back and disables the page, so the change cannot be sent twice
                // while awaiting. The finally block restores all three.
                this.ToolbarItems.Remove(this.tiAccept);
                NavigationPage.SetHasBackButton(this, false);
                this.IsEnabled = false;

                // Times are compared without the date, so an end time after midnight counts as not
                // after the start.
                if (this.tpTimeFinish.Time <= this.tpTime.Time)
                {
                    await DisplayAlert("Mensaje de ayuda", "No es posible poner en hora fin un valor menor o igual a la hora de inicio. Se cambiará la hora fin de manera automática", "Aceptar");
                    allowsAppointmentChange = false;
                    this.dtUtc = new DateTime(0, DateTimeKind.Local);
                    this.timeNowFinish = this.dtUtc.AddHours(this.tpTime.Time.Hours + 1).AddMinutes(this.tpTime.Time.Minutes).ToLocalTime().TimeOfDay;
                    this.tpTimeFinish.Time = this.timeNowFinish;
                }
                else
                {
                    // A clash needs an exact match of start date and time to the minute. Open
                    // appointments that overlap but start at another moment are not caught.
                    // Seconds in the picker times are dropped.
                    if (this.listAppointments.Where(reg => reg.FromDateTime == this.dpDate.Date.AddHours(this.tpTime.Time.Hours).AddMinutes(this.tpTime.Time.Minutes)).Count() > 0)
                    {
                        allowsAppointmentChange = false;
                    }

                    if (allowsAppointmentChange)
                    {
                        DTOAppointmentDetail dtoad = new DTOAppointmentDetail()
                        {
                            Type = EAppointmentDetailType.AppointmentChange,
                            DeliveryStatus = EDeliveryStatus.PendingToGrab,
                            RequiresAttention = this.RequiresAttention,
                            ObjectValue = new DTOAppointmentDetailAppointmentChange()
                            {
                                NewAppointment = this.dpDate.Date.AddHours(this.tpTime.Time.Hours).AddMinutes(this.tpTime.Time.Minutes),
                                NewEndAppointment = this.dpDate.Date.AddHours(this.tpTimeFinish.Time.Hours).AddMinutes(this.tpTimeFinish.Time.Minutes),
                                Observations = this.eObservations.Text
                            }
                        };
                        // Saved as PendingToGrab and sent later in the background, so this call
                        // does not wait for the server.
                        await this.appointments.grabMessage(PageAppointment.Appointment, dtoad, EGrabType.SaveAndTrySendInBackground);
                    }
                    else
                    {
                        if (this.dtou != null)
                            await this.ws.SendDataToManager(this.dtou.User, this.dtou.Password, ETypeMessageManager.Error, 
                                "No ha sido posible cambiar la fecha de la cita, ya que, actualmente tiene otra cita con esa fecha y hora.");
                        await DisplayAlert("Mensaje de ayuda", 
                            "No ha sido posible cambiar la fecha de la cita, ya que, actualmente tiene otra cita con esa fecha y hora.", "Cerrar");
                    }
                }
            }
            catch (Exception ex)
            {
                allowsAppointmentChange = false;
                if (this.dtou != null)
                    await this.ws.SendDataToManager(this.dtou.User, this.dtou.Password, ETypeMessageManager.Error, 
                        "Ha ocurrido el siguiente error al cambiar la fecha y hora de la cita: " + ex.Message);
                await DisplayAlert("Mensaje de error", "Ha ocurrido el siguiente error al cambiar la fecha y hora de la cita: " + ex.Message + ". Inténtelo de nuevo", "Cerrar");
            }
            finally
            {
                this.ToolbarItems.Add(this.tiAccept);
                NavigationPage.SetHasBackButton(this, true);
                this.IsEnabled = true;

                // The page closes only after the change was saved; it stays open after a clash, an
                // exception or an automatic correction of the end time.
                if (allowsAppointmentChange)
                {
                    await this.Navigation.PopAsync();
                }
            }
        }
    }
}
