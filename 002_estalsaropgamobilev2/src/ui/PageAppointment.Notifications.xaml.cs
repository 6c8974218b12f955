/*
 * Reacts to app-wide messages on the appointment page and builds a text summary of the shown
 * appointment. SubscribeEvents registers two MessagingCenter handlers: one shows pop-up text, the
 * other handles push notifications that match this appointment by provider UID and remote id. For
 * new messages or modifications, it first waits for any running download to stop, then clears the
 * notification count and asks the user. It downloads pending data only if the user agrees and
 * download control is granted. getDescriptionExtend combines Appointment fields and option flags
 * into a multi-line description.
 */
using es.talsaro.pgamobile.v2.core;
using es.talsaro.pgamobile.v2.core.dto;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using es.talsaro.utils.app;
using es.talsaro.utils.debug;
using System.Threading.Tasks;
using Xamarin.Forms.Maps;
using Plugin.Geolocator;
using es.talsaro.utils;
using SkiaSharp;
using Rg.Plugins.Popup.Services;

namespace es.talsaro.pgamobile.v2.ui
{
    public partial class PageAppointment : ContentPage, IDisposable
    {
        /// <summary>
        /// Subscribes to the messages this page listens to
        /// </summary>
        async Task SubscribeEvents()
        {
            // Subscribe messages
            MessagingCenter.Subscribe<DTOPopUp>(this, "showPopUp", OnPopUpReceived);
            // Every notification published under this key reaches the handler, which does its own
            // filtering by appointment.
            MessagingCenter.Subscribe<DTOPushParameters>(this, "receiveNotification", OnNotificationReceived);
        }
        private async void OnPopUpReceived(DTOPopUp p)
        {
            DTOPopUp popup = p;
            // iOS gets a standard alert, while other platforms push a PopupAnimationPage built
            // from the DTO. Both are dispatched to the main thread, so the UI calls run there
            // whichever thread published the message.
            if (Device.RuntimePlatform.Equals(Device.iOS))
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlert("Información", popup.Text, "Aceptar");
                });
            }
            else
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    PopupAnimationPage p1 = new PopupAnimationPage(popup);
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(p1, true);
                });
            }
        }
        private async void OnNotificationReceived(DTOPushParameters sender)
        {
            DTOPushParameters p = sender;
            // This is set before the appointment check, so it applies to every notification
            // received here, matching or not.
            p.DoSynchronization = false; // We are going to refresh this view
            // A notification counts only when both the provider UID and the remote id equal the
            // shown appointment's. string.Equals treats two nulls as equal.
            if (string.Equals(Appointment.UIDProvider, p.UIDprovider) && p.IDRemote == Appointment.IDRemote)
            {
                if (Device.RuntimePlatform == Device.iOS && p.IsTapped)
                    messageAddContinue = true;

                if (p.Type == ENotificationType.NewMessage || p.Type == ENotificationType.AppointmentModified)
                {
                    // A running download is asked to release control. The handler then polls every
                    // 500 ms until it reports Finished, so the download below cannot overlap it.
                    if (!CancelDownload.Finished)
                    {
                        await CancelDownload.RemoveControl();
                        while(!CancelDownload.Finished)
                        {
                            System.Threading.Thread.Sleep(500);
                        }
                    }
                    await appointments.deleteNotificationsCountAsync(Appointment);

                    // The question runs on the main thread, and its answer comes back through the
                    // TaskCompletionSource, so this handler can await the user's choice.
                    TaskCompletionSource<bool> tcs_display = new TaskCompletionSource<bool>();
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(async () => { tcs_display.SetResult(await DisplayAlert("Pregunta", "Existe información nueva relativa a este parte ¿desea descargarla?", "Si", "No")); });
                    if (await tcs_display.Task)
                    {
                        // Renew comes before TakeControl. If TakeControl returns false, nothing is
                        // downloaded, but the log line below is still written.
                        CancelDownload.Renew();
                        if (await CancelDownload.TakeControl())
                            await DownloadPending(CancelDownload, false);
                        
                        Log.Write(ETypeLog.SESSION, this.GetType().Name, $"The user has received notification about new information in the appointmet {Appointment.Address} while accessing and has updated", true);
                    }
                    else
                        Log.Write(ETypeLog.SESSION, this.GetType().Name, $"The user has received notification about new information in the appointmet {Appointment.Address} while accessing and has reused update",true);
                }
                else if (p.Type == ENotificationType.DesignatedAppointment)
                {
                    // The alert is awaited before PopAsync, so the page closes only after the user
                    // dismisses it.
                    Device.BeginInvokeOnMainThread(async () => { await DisplayAlert("Información","Esta cita le ha sido desasignada a continuación el parte se cerrará, si desea volver a visualizar los detalles de esta cita puede hacerlo desde la pestaña de partes finalizados.", "Aceptar"); Navigation.PopAsync(); });
                }
            }
        }

        /// <summary>
        /// The text is built in a fixed order: provider, company, notice, claim, client, guild,
        /// then address, date and phones, then state and description. Each optional line appears
        /// only when its value is non-blank or its option flag is false. Nothing is awaited, so the
        /// task completes synchronously.
        /// </summary>
        private async Task<string> getDescriptionExtend()
        {
            string r = "";

            if (!string.IsNullOrWhiteSpace(Appointment.UIDProvider))
                r = "Proveedor: " + Appointment.FirmName + Environment.NewLine;
            // When one of these option flags is true, its line is left out entirely.
            if (!option_DranonixDoNotSendCompany)
                r = r + "Compañia: " + Appointment.ProviderName + Environment.NewLine;
            if (!option_DranonixDoNotSendNotice)
                r = r + "Nº Aviso: " + Appointment.ClaimInternalCode + Environment.NewLine;
            if (!option_DranonixDoNotSendSinister)
                r = r + "Nº Siniestro: " + Appointment.ClaimCode + Environment.NewLine;
            if (!option_DranonixDoNotSendContactInfo && !string.IsNullOrWhiteSpace(Appointment.Name))
                r = r + "Cliente: " + Appointment.Name + Environment.NewLine;
            if (!string.IsNullOrWhiteSpace(Appointment.GuildDescription))
                r = r + "Gremio: " + Appointment.GuildDescription + Environment.NewLine;
            // Address, date and phones are always added, even when empty.
            r = r 
                + "Dirección: " + Appointment.AddressComplete + Environment.NewLine
                + "Fecha: " + Appointment.FormatDate + Environment.NewLine
                + "Teléfonos: " + Appointment.FormatPhones + Environment.NewLine;
            if (!string.IsNullOrWhiteSpace(Appointment.PhaseDescription))
                r = r + "Estado: " + Appointment.PhaseDescription + Environment.NewLine;
            // The description is appended without a trailing newline, so it ends the text. A blank
            // description is replaced by a fixed sentence.
            if (string.IsNullOrWhiteSpace(Appointment.Description))
                r += "Descripción: El proveedor no ha proporcionado ninguna descripción.";
            else
                r = r + "Descripción: " + Appointment.Description;

            return r;
        }
    }
}
