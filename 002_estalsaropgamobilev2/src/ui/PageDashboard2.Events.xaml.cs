/*
 * Handles the dashboard tab page's UI events. Filter pickers and search bars reload the list for
 * their appointment type by calling LoadFilterOptions, and show any exception as an error alert in
 * Spanish. Toolbar items push new pages or open the user manual. Lifecycle methods hand off the
 * pending-send controller, reset the refresh buttons and drop event and messaging subscriptions.
 */
using DLToolkit.Forms.Controls;
using es.talsaro.pgamobile.v2.core;
using es.talsaro.utils.app;
using Plugin.LatestVersion;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace es.talsaro.pgamobile.v2.ui
{
    public partial class PageDashboard2 : TabbedPage
    {
        #region Events

        #region Lista partes CITADOS y SIN FECHA
        /// <summary>
        /// The handler ignores which control fired and passes only the tab's appointment type, so
        /// this picker and the no-date search bar share one reload path.
        /// </summary>
        private async void PkSeePartBySelecctionNoDate_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                LoadFilterOptions(AppointmentType.AppointmentsNoAgreeds);
            }
            catch (Exception ex)
            {
                await DisplayAlert("Mensaje de error", $"Ha ocurrido un error al filtrar por fecha de partes no citados: {ex.Message}", "Cerrar");
            }
        }

        private async void PkSeePartByDateFinished_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                LoadFilterOptions(AppointmentType.AppointmentsFinished);
            }
            catch(Exception ex)
            {
                await DisplayAlert("Mensaje de error", $"Ha ocurrido un error al filtrar por fecha de partes finalizados: {ex.Message}", "Cerrar");
            }
        }

        /// <summary>
        /// TextChanged fires on every character typed, so the in-progress list is reloaded once per
        /// keystroke.
        /// </summary>
        private async void SbSearchAppointment_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                LoadFilterOptions(AppointmentType.AppointmentsInProgress);
            }
            catch (Exception ex)
            {
                await DisplayAlert("Mensaje de error", $"Ha ocurrido un error al realizar una busqueda de partes en curso: {ex.Message}", "Cerrar");
            }
        }

        private async void SbSearchAppointmentNoDate_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                LoadFilterOptions(AppointmentType.AppointmentsNoAgreeds);
            }
            catch (Exception ex)
            {
                await DisplayAlert("Mensaje de error", $"Ha ocurrido un error al realizar una busqueda de partes no citados: {ex.Message}", "Cerrar");
            }
        }

        private async void SbSearchAppointmentFinished_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                LoadFilterOptions(AppointmentType.AppointmentsFinished);
            }
            catch (Exception ex)
            {
                await DisplayAlert("Mensaje de error", $"Ha ocurrido un error al realizar una busqueda de partes finalizados: {ex.Message}", "Cerrar");
            }
        }
        #endregion

        #region Toolbar
        /// <summary>
        /// Each click creates a new page instance and pushes it without awaiting PushAsync, so the
        /// handler returns before navigation completes.
        /// </summary>
        private void TiNewAppointment_Clicked(object sender, EventArgs e)
        {
            PageNewAppointment p = new PageNewAppointment();
            Navigation.PushAsync(p);
        }

        private void TiUser_Clicked(object sender, EventArgs e)
        {
            PageUsers p = new PageUsers();
            Navigation.PushAsync(p);
        }

        private void TiSettings_Clicked(object sender, EventArgs e)
        {
            PageSettings p = new PageSettings();
            Navigation.PushAsync(p);
        }

        private async void TiHelp_Clicked(object sender, EventArgs e)
        {
            try
            {
                Uri uriManual = new Uri("http://videos.example/manuales/ManualUsuarioAPP.pdf");
                // Xamarin.Essentials Launcher opens the manual on every platform except WPF, which
                // uses Device.OpenUri instead.
                if (Device.RuntimePlatform != "WPF")
                    await Launcher.OpenAsync(uriManual);
                else
                    Device.OpenUri(uriManual);
            }
            catch (Exception) { }
        }

        private void TiAbout_Clicked(object sender, EventArgs e)
        {
            PageAbout p = new PageAbout();
            Navigation.PushAsync(p);
        }
        #endregion

        #region Forms Manage Events
        protected override void OnDisappearing()
        {
            // The controller cleanup and button reset happen only while a pending-send controller
            // exists.
            if (CancelSendPending != null)
            {
                // RemoveControl runs on a thread-pool task whose result is discarded, so the page
                // does not wait for it.
                _= Task.Run(async() => 
                {
                    await CancelSendPending.RemoveControl();
                });

                // Without a list refresh in progress, the buttons return to their idle state:
                // refresh shown, cancel hidden. The change is marshalled to the main thread
                // because views may only be touched there.
                if (!isRefreshingLists)
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        btRefreshAppointments.IsVisible = true;
                        btRefreshAppointmentsNoDate.IsVisible = true;
                        btCancelRefreshAppointments.IsVisible = false;
                        btCancelRefreshAppointmentsNoDate.IsVisible = false;
                    });
            }
            // Event unsubscription runs on every disappearance, whether or not a pending send
            // existed.
            UnSubscribeEvents();
        }

        protected virtual void Dispose(bool disposing)
        {
            // The disposedValue flag turns repeated Dispose calls into no-ops.
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Only the managed path removes the "refresh" subscription registered against
                    // the Parameters.get() sender.
                    MessagingCenter.Unsubscribe<Parameters>(Parameters.get(), "refresh");
                }

                disposedValue = true;
            }
        }

        /// <summary>
        /// The public entry point always takes the managed path, so the messaging subscription is
        /// released.
        /// </summary>
        public void Dispose()
        {
            // No cambie este código. Coloque el código de limpinpieza en el método 'Dispose(bool disposing)'
            Dispose(disposing: true);
        }
        #endregion
        #endregion
    }
}
