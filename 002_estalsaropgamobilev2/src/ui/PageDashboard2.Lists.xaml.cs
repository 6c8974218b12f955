/*
 * Loads the appointment lists shown on the dashboard tabs, optionally syncs with the remote
 * services first, and applies each tab's date and address filters. FetchLists is the central path:
 * it locks the UI and clears the bound collections. For the upgrade fetch types it runs
 * FetchAndFill.SynchronizeAsync, and it then reloads appointments from local storage into
 * fetchDTOAppointmentList, which FilterAppointments splits into the in-progress, unagreed and
 * finished collections. The refresh and cancel handlers coordinate through the shared CancelSync
 * object, and only the holder of its control runs a sync.
 */
using es.talsaro.pgamobile.v2.core;
using es.talsaro.pgamobile.v2.core.dto;
using es.talsaro.pgamobile.v2.dataaccess;
using es.talsaro.utils.debug;
using Plugin.Geolocator;
using SignaturePad.Forms;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace es.talsaro.pgamobile.v2.ui
{
    public partial class PageDashboard2 : TabbedPage
    {
        #region region_declarations        

        /// <summary>
        /// Exceptions from sync or loading are not caught here and reach the caller, but the
        /// finally block still unlocks the UI and clears the refreshing flag.
        /// UpgradeFromAPIsAndForceLoad follows exactly the same path as UpgradeFromAPIsAndLoad in
        /// this method.
        /// </summary>
        private async Task FetchLists(FetchType type = FetchType.FromDB)
        {
            // With no internet, an upgrade request is turned into a local-only load instead of
            // being aborted, so the lists still refresh from the database.
            if ((type == FetchType.UpgradeFromAPIsAndLoad || type == FetchType.UpgradeFromAPIsAndForceLoad) && !core.Utils.doIHaveInternet())
            {
                // The alert is posted to the main thread and not awaited, so the local load
                // continues while the message is on screen.
                Device.BeginInvokeOnMainThread(async () => { await DisplayAlert("Mensaje de ayuda", "No tiene conexión a internet en este momento, por favor, verifique que tenga conexión y pruebe de nuevo.", "Cerrar");});

                type = FetchType.FromDB;
            }

            // The lock is queued to the main thread, so the controls may become disabled slightly
            // after the fetch has begun.
            LockItems();

            try
            {
                // The flag is set inside the try so that the finally block always resets it, even
                // when the sync throws.
                isRefreshingLists = true;              

                ocIDTOAppointments.Clear();
                ocIDTOAppointmentsNoAgreed.Clear();
                // The finished source list is emptied on every fetch, but it is only refilled when
                // the type is All. After any other fetch type, the finished tab filters an empty
                // list.
                IDTOAppointmentsFinished.Clear();

                Appointments appointments = new Appointments();
                FetchAndFill fetchAndFill = new FetchAndFill();
                
                if (type == FetchType.UpgradeFromAPIsAndLoad || type == FetchType.UpgradeFromAPIsAndForceLoad)
                {
                    bool sendPendingMessage = false;
                    if (CancelSendPending.Finished)
                    {
                        // The pending-message question is asked only when the previous
                        // send-pending operation has finished and stored messages exist. In every
                        // other case sendPendingMessage stays false and the sync does not send
                        // them.
                        if (await appointments.ExistsStoredMessagesToSend())
                        {
                            sendPendingMessage = await DisplayAlert("Atención", "Existen mensajes pendientes de envio ¿que desea hacer?", "Enviarlos", "No enviarlos");
                            if (!sendPendingMessage)
                            {
                                await Log.WriteAsync(ETypeLog.Info, TAG, "User has declined to send pending messages", true);
                            }
                        }
                    }


                    // The two progress labels are passed in, so the sync can write its status text
                    // into the same labels that LockItems made visible.
                    DTOFetchAndFillOptions options = new DTOFetchAndFillOptions() { Cancellation = CancelSync, SendPendingMessages = sendPendingMessage, StatusLabels = new List<Label>() { lbProgressAppointments, lbProgressAppointmentNoDate } };

                    // When a complete synchronization is due, the user may postpone it. Declining
                    // sets NotFetchCompleteSync, and the choice is logged so that it can be traced
                    // later.
                    if (await fetchAndFill.NextSynchronizeIsCompleteAsync())
                    {
                        if (!await DisplayAlert("Atención", "Es necesario realizar una sincronización completa para actualizar datos de sus proveedores de servicios", "De acuerdo", "No, la realizaré la próxima vez"))
                        {
                            options.NotFetchCompleteSync = true;
                            await Log.WriteAsync(ETypeLog.Info, TAG, "User has declined to download master records", true);
                        }
                    }

                    // Renew resets the cancellation state before TakeControl is called. If another
                    // holder keeps control, TakeControl fails and the sync is skipped, but the
                    // local reload below still runs.
                    options.Cancellation.Renew();
                    if(await options.Cancellation.TakeControl())
                        await fetchAndFill.SynchronizeAsync(options, Stats);
                }

                bool detail = false;
                // Options is disposable, so only the LoadDetailInDBList flag is read inside the
                // using block. The same flag decides later whether GoAppointment must complete a
                // tapped item before opening it.
                using (Options options = new Options())
                    detail = options.LoadDetailInDBList;
 
                // This single list feeds both the agreed tab and the unagreed tab.
                // FilterAppointments separates them by AgreedAppointment.
                fetchDTOAppointmentList = await appointments.GetAllAppointments(true, false, detail);

                if (type == FetchType.All)
                {
                    foreach (DTOAppointment i in await appointments.GetAllAppointments(false, false, detail))
                        IDTOAppointmentsFinished.Add(i);
                }

                // Re-filtering all three tabs keeps the current search text and picker selections
                // in effect after a reload. The in-progress and finished pickers must have a
                // selected item, because LoadFilterOptions calls ToString on it.
                LoadFilterOptions(AppointmentType.AppointmentsInProgress);
                LoadFilterOptions(AppointmentType.AppointmentsNoAgreeds);
                LoadFilterOptions(AppointmentType.AppointmentsFinished);                
            }
            finally
            {
                UnlockItems();
                isRefreshingLists = false;

            }
        }

        private async Task onBeginFetch()
        {

        }

        private async Task onTerminateFetch()
        {

        }

        private async Task ResolveIssues()
        {
            
        }

        private void LockItems()
        {
            // All the enabling and visibility changes are dispatched to the main thread, so this
            // method can be called from a background continuation. The tab titles are reset
            // without counts here, and FilterAppointments writes them again with counts once the
            // lists are filled.
            Device.BeginInvokeOnMainThread(() =>
            {
                cpAppointmentFinished.IsEnabled = false;
                sbSearchAppointment.IsEnabled = false;
                sbSearchAppointmentNoDate.IsEnabled = false;
                pkSeePartBySelecction.IsEnabled = false;

                aiProgressAppointments.IsVisible = true;
                lbProgressAppointments.IsVisible = true;
                lbProgressAppointments.Text = "Obteniendo listado de partes";

                aiProgressAppointmentNoDate.IsVisible = true;
                lbProgressAppointmentNoDate.IsVisible = true;
                lbProgressAppointmentNoDate.Text = "Obteniendo listado de partes";

                tiUser.IsEnabled = false;
                tiNewAppointment.IsEnabled = false;
                tiSettings.IsEnabled = false;
                tiAbout.IsEnabled = false;
                tiHelp.IsEnabled = false;

                cpAppointments.Title = "Citados";
                cpAppointmentsNoDate.Title = "Sin citar";
            });
        }

        private void UnlockItems()
        {
            // Mirrors LockItems: the toolbar items, search bars and pickers are re-enabled, and
            // the progress indicators and labels are hidden and cleared. The tab titles are left
            // as FilterAppointments set them.
            Device.BeginInvokeOnMainThread(() =>
            {
                tiUser.IsEnabled = true;
                tiNewAppointment.IsEnabled = true;
                tiSettings.IsEnabled = true;
                tiAbout.IsEnabled = true;
                tiHelp.IsEnabled = true;

                lbProgressAppointments.IsVisible = false;
                lbProgressAppointments.Text = "";
                aiProgressAppointments.IsVisible = false;

                lbProgressAppointmentNoDate.IsVisible = false;
                lbProgressAppointmentNoDate.Text = "";
                aiProgressAppointmentNoDate.IsVisible = false;

                sbSearchAppointment.IsEnabled = true;
                sbSearchAppointmentNoDate.IsEnabled = true;
                pkSeePartBySelecction.IsEnabled = true;
                cpAppointmentFinished.IsEnabled = true;
            });
        }

        /// <summary>
        /// Chooses a user message by inspecting the exception. Lost connectivity is checked first,
        /// so a network drop wins over any message text. The outer catch discards any failure while
        /// reporting, so this method never throws.
        /// </summary>
        private async Task ShowException(Exception ex = null)
        {
            try
            {
                if (ex != null)
                {
                    if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await DisplayAlert("Mensaje de error", "Se ha perdido la conexión con internet mientras se descargaban los partes. Por favor, pruebe de nuevo a descargar los nuevos partes cuando tenga acceso a internet.", "Cerrar");
                        });
                    }
                    else if (ex.Message.Contains("There was an error deserializing the object of type es.talsaro.pgamobile.v2.core.dto.DTOResponse"))
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await DisplayAlert("Mensaje de error", "Ha ocurrido un error mientras se descargaban los partes, el servidor de su proveedor no esta disponible. Pruebe más tarde.", "Cerrar");
                        });
                    }
                    else if (ex.Message.Contains("La aplicación llamó a una interfaz que se aplanó para un diferente subproceso."))
                    {

                    }
                    else
                    {
                        // An identification-token error shows no alert. Instead, the provider
                        // endpoints are downloaded again with RemoveTokens set.
                        if (ex.Message.Contains("Token de identificación incorrecto"))
                        {
                            await providers.downloadUpdateEndpoints(new DTOProvidersOptions() { RemoveTokens = true });
                        }
                        else
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await DisplayAlert("Mensaje de error", "Ha ocurrido el siguiente error mientras se descargaban los partes: " + ex.Message + ". Pulse de nuevo en actualizar.", "Cerrar");
                            });
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Maps each tab to its search bar and picker. The unagreed tab passes a null selection, so
        /// in FilterAppointments no date case matches and only the address search applies.
        /// </summary>
        private void LoadFilterOptions(AppointmentType appointmentType)
        {
            switch (appointmentType)
            {
                case AppointmentType.AppointmentsInProgress:
                    FilterAppointments(sbSearchAppointment.Text, pkSeePartBySelecction.SelectedItem.ToString(), AppointmentType.AppointmentsInProgress);
                    break;
                case AppointmentType.AppointmentsNoAgreeds:
                    FilterAppointments(sbSearchAppointmentNoDate.Text, null, AppointmentType.AppointmentsNoAgreeds);
                    break;
                case AppointmentType.AppointmentsFinished:
                    FilterAppointments(sbSearchAppointmentFinished.Text, pkSeePartByDateFinished.SelectedItem.ToString(), AppointmentType.AppointmentsFinished);
                    break;
            }
        }

        /// <summary>
        /// Builds the visible collection for one tab. The source sequence is chosen and the target
        /// collection is cleared first. An optional date or state filter is applied next, then an
        /// address search, and the results are copied in.
        /// </summary>
        private void FilterAppointments(string search, string selectionDate, AppointmentType appointmentType)
        {
            DateTime now = DateTime.Now;
            // nowMinusNow is midnight at the start of today. It serves as the lower bound for the
            // "today" and "next N days" filters.
            DateTime nowMinusNow = now.Date;

            IEnumerable<DTOAppointment> dtos = null;

            switch (appointmentType)
            {
                case AppointmentType.AppointmentsInProgress:
                    // The Where is lazy, so fetchDTOAppointmentList is enumerated only in the
                    // final foreach, after the target collection has been cleared.
                    dtos = fetchDTOAppointmentList.Where(reg => reg.AgreedAppointment == true);
                    ocIDTOAppointments.Clear();
                    break;
                case AppointmentType.AppointmentsNoAgreeds:
                    dtos = fetchDTOAppointmentList.Where(reg => reg.AgreedAppointment == false);
                    ocIDTOAppointmentsNoAgreed.Clear();
                    break;
                case AppointmentType.AppointmentsFinished:
                    // The finished tab copies IDTOAppointmentsFinished into a new list, so the
                    // filters below never enumerate the source collection directly.
                    dtos = new List<DTOAppointment>(IDTOAppointmentsFinished);
                    ocIDTOAppointmentsFinished.Clear();
                    break;
            }

            // Each date case sorts by FromDateTime newest first and then filters. Where keeps that
            // order. A selection that matches no case leaves the sequence unsorted and unfiltered.
            switch (selectionDate)
            {
                // The cutoff is midnight today, so an appointment from earlier today does not
                // count as expired.
                case "Partes caducados":
                    dtos = dtos.OrderByDescending(i => i.FromDateTime).ToList().Where(reg =>
                        reg.FromDateTime < DateTime.Today
                    );
                    break;
                case "Partes en curso":
                    // The only bound is below the start of tomorrow, so past appointments are
                    // included as well as today's. For example, at 15:00 every appointment before
                    // 00:00 tomorrow passes.
                    DateTime nowPlusToday = DateTime.Today.AddDays(1d);
                    DateTime maxDateInProgress = nowPlusToday.Date;

                    dtos = dtos.OrderByDescending(i => i.FromDateTime).ToList().Where(reg =>
                        reg.FromDateTime < maxDateInProgress
                    );
                    break;
                case "Partes para hoy":
                    // Window example: at 15:00 the window runs from 00:00 today through 00:00
                    // tomorrow inclusive, so an appointment exactly at midnight tomorrow is also
                    // listed.
                    DateTime nowMinusTomorrow = DateTime.Now.AddDays(1d);

                    dtos = dtos.OrderByDescending(i => i.FromDateTime).ToList().Where(reg =>
                        reg.FromDateTime >= nowMinusNow && reg.FromDateTime <= nowMinusTomorrow.Date
                    );
                    break;
                case "Partes de los próximos 7 días":
                    // The upper bound is midnight at the start of the seventh day from now,
                    // inclusive. Appointments later on that seventh day are excluded.
                    DateTime nowPlusSevenDays = DateTime.Now.AddDays(7d);

                    dtos = dtos.OrderByDescending(i => i.FromDateTime).ToList().Where(reg =>
                        reg.FromDateTime >= nowMinusNow && reg.FromDateTime <= nowPlusSevenDays.Date
                    );
                    break;
                case "Partes de los próximos 30 días":
                    DateTime nowPlusThirtyDays = DateTime.Now.AddDays(30d);

                    dtos = dtos.OrderByDescending(i => i.FromDateTime).ToList().Where(reg =>
                        reg.FromDateTime >= nowMinusNow && reg.FromDateTime <= nowPlusThirtyDays.Date

                    );
                    break;
                case "Partes de los últimos 7 días":
                    // This lower bound keeps the current time of day, so at 15:00 the cutoff is
                    // 15:00 seven days ago. There is no upper bound, so future appointments also
                    // pass.
                    DateTime nowMinusSevenDays = DateTime.Now.AddDays(-7d);

                    dtos = dtos.OrderByDescending(i => i.FromDateTime).ToList().Where(i =>
                        i.FromDateTime >= nowMinusSevenDays
                    );
                    break;
                case "Partes de los últimos 30 días":
                    DateTime nowMinusThirtyDays = DateTime.Now.AddDays(-30d);

                    dtos = dtos.OrderByDescending(i => i.FromDateTime).ToList().Where(i =>
                        i.FromDateTime >= nowMinusThirtyDays
                    );
                    break;
                case "Partes pendientes de envío":
                    // The last three cases filter on LocalStatus rather than on dates, while still
                    // sorting newest first.
                    dtos = dtos.OrderByDescending(i => i.FromDateTime).ToList().Where(i =>
                        i.LocalStatus == EAppointmentState.PendingCompletion
                    );
                    break;
                case "Partes desasignados":
                    dtos = dtos.OrderByDescending(i => i.FromDateTime).ToList().Where(i =>
                        i.LocalStatus == EAppointmentState.Unassigned
                    );
                    break;
                case "Partes finalizados":
                    dtos = dtos.OrderByDescending(i => i.FromDateTime).ToList().Where(i =>
                        i.LocalStatus == EAppointmentState.Finished
                    );
                    break;
            }

            if (!string.IsNullOrWhiteSpace(search))
            {
                // The search is a case-insensitive substring match on AddressComplete, done by
                // upper-casing both sides. Blank or whitespace-only text skips it.
                dtos = dtos.Where(reg => reg.AddressComplete.ToUpper().Contains(search.ToUpper()));
            }

            switch (appointmentType)
            {
                case AppointmentType.AppointmentsInProgress:
                    foreach (DTOAppointment dto in dtos)
                        ocIDTOAppointments.Add(dto);
                    // The title counts what remains after filtering, not the whole source list.
                    // The finished tab gets no count update.
                    Device.BeginInvokeOnMainThread(() => cpAppointments.Title = "Citados (" + ocIDTOAppointments.Count().ToString() + ")");
                    break;
                case AppointmentType.AppointmentsNoAgreeds:
                    foreach (DTOAppointment dto in dtos)
                        ocIDTOAppointmentsNoAgreed.Add(dto);
                    Device.BeginInvokeOnMainThread(() => cpAppointmentsNoDate.Title = "Sin citar (" + ocIDTOAppointmentsNoAgreed.Count().ToString() + ")");
                    break;
                case AppointmentType.AppointmentsFinished:
                    foreach (DTOAppointment dto in dtos)
                        ocIDTOAppointmentsFinished.Add(dto);
                    break;
            }
        }

        /// <summary>
        /// Tap handler for the lists. Any failure while completing or opening the item is shown to
        /// the user instead of escaping the async void method.
        /// </summary>
        private async void GoAppointment(object sender, ItemTappedEventArgs e)
        {
            try
            {
                DTOAppointment appointment = e.Item as DTOAppointment;

                if (appointment != null)
                {
                    bool detail = false;
                    using (Options options = new Options())
                        detail = options.LoadDetailInDBList;

                    // When the lists were loaded without detail, CompleteAppointment is called on
                    // the tapped item before the appointment page is opened.
                    if (!detail)
                    {
                        Appointments appointments = new Appointments();
                        await appointments.CompleteAppointment(appointment);
                    }

                       
                    // An appointment with no provider UID is flagged as local before it is handed
                    // to PageAppointment.
                    appointment.isLocal = string.IsNullOrWhiteSpace(appointment.UIDProvider);
                    await this.Navigation.PushAsync(new PageAppointment(appointment));
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Mensaje de error", "Ha ocurrido un problema al intentar cargar el parte: " + ex.Message, "Cerrar");
            }
        }

        private async void BtRefreshAppointments_Clicked(object sender, EventArgs e)
        {
            await buttonRefreshClick();
        }

        /// <summary>
        /// Cancelling is offered only while a sync is unfinished. Releasing control is the signal
        /// to the running sync, and the labels show "Cancelando..." until FetchLists unlocks the
        /// UI.
        /// </summary>
        private async Task buttonCancelRefreshClick()
        {
            if (!CancelSync.Finished)
            {
                if (await DisplayAlert("Atención", "¿Desea cancelar la sincronización actual?", "Si", "no"))
                {
                    await CancelSync.RemoveControl();

                    lbProgressAppointments.Text = "Cancelando...";
                    lbProgressAppointmentNoDate.Text = "Cancelando...";
                }
            }
        }

        /// <summary>
        /// Manual refresh: take over from any unfinished sync, show the cancel buttons, then sync
        /// and reload, restore the refresh buttons, and send a report of the manual sync.
        /// </summary>
        private async Task buttonRefreshClick()
        {
            if (!CancelSync.Finished)
            {
                // If this page still holds control of an unfinished sync, it releases control and
                // replaces CancelSync with a duplicate. The new sync then gets its own
                // cancellation object instead of reusing the one being cancelled.
                if (await CancelSync.HaveControl())
                {
                    await CancelSync.RemoveControl();
                    CancelSync = CancelSync.Duplicate();
                }
            }

            CancelSync.Renew();

            // The TaskCompletionSource makes this method wait until the main thread has actually
            // swapped the buttons, so the cancel button is visible before the sync starts.
            TaskCompletionSource<bool> tcs_a = new TaskCompletionSource<bool>();
            Device.BeginInvokeOnMainThread(() =>
            {
                btRefreshAppointments.IsVisible = false;
                btRefreshAppointmentsNoDate.IsVisible = false;

                btCancelRefreshAppointments.IsVisible = true;
                btCancelRefreshAppointmentsNoDate.IsVisible = true;

                tcs_a.SetResult(true);
            });
            await tcs_a.Task;

            await FetchLists(FetchType.UpgradeFromAPIsAndLoad);

            TaskCompletionSource<bool> tcs_b = new TaskCompletionSource<bool>();
            Device.BeginInvokeOnMainThread(() =>
            {
                btRefreshAppointments.IsVisible = true;
                btRefreshAppointmentsNoDate.IsVisible = true;

                btCancelRefreshAppointments.IsVisible = false;
                btCancelRefreshAppointmentsNoDate.IsVisible = false;

                tcs_b.SetResult(true);
            });
            await tcs_b.Task;

            // Stats.DownloadSummary is passed as the task state and read back as a string. With an
            // async lambda, StartNew yields an inner task, so the outer await can finish while the
            // report is still being sent.
            await Task.Factory.StartNew(async (news) =>
            {
                Users users = new Users(null);

                DTOUserRegistration localUser = await users.getUserLocalAsync(true);
                WebServiceWebManager webServiceWebManager = new WebServiceWebManager();

                string report = "El usuario realiza una sincronización manual";
                string newSummary = ((string)news).Trim();
                // The report is "manual sync" plus either a note that nothing new was downloaded
                // or the trimmed summary of new appointments on its own lines.
                if (string.IsNullOrWhiteSpace(newSummary))
                    report += $" pero no se han descargado nuevos partes";
                else
                    report += $"{Environment.NewLine}Nuevas citas: {Environment.NewLine}{newSummary}";

                await webServiceWebManager.SendDataToManager(localUser.User, localUser.Password, ETypeMessageManager.Send, report);
            }, Stats.DownloadSummary);
        }

        private async void BtRefreshAppointmentsNoDate_Clicked(object sender, EventArgs e)
        {
            await buttonRefreshClick();
        }

        /// <summary>
        /// FetchType.All does no remote sync. It reloads from the local database and is the only
        /// type that fills the finished list.
        /// </summary>
        private async void BtRefreshAppointmentsFinished_Clicked(object sender, EventArgs e)
        {
            await FetchLists(FetchType.All);
        }

        /// <summary>
        /// Re-filters only the in-progress tab when its picker changes, and shows any filtering
        /// error in an alert.
        /// </summary>
        private async void PkSeePartBySelecction_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                LoadFilterOptions(AppointmentType.AppointmentsInProgress);
            }
            catch (Exception ex)
            {
                await DisplayAlert("Mensaje de error", "Ha ocurrido un error al filtrar por fecha de partes en curso: " + ex.Message, "Cerrar");
            }
        }

        #endregion
    }
}
