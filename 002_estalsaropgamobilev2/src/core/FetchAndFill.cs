/*
 * Synchronizes the device's local appointment data with the remote web API of every active
 * provider, and fetches single appointments and message images on demand. SynchronizeAsync is the
 * entry point: it claims a process-wide sync slot, gathers the remote appointment IDs through
 * GetAppointmentsIDFromAPIAsync and compares them with the local ones. Then, provider by provider,
 * it downloads new appointments, unassigns vanished ones, refreshes changed ones and, when due,
 * master tables, before optionally sending stored messages. GetAppointmentFromAPIAsync builds a
 * full appointment from several concurrent API queries and is shared by the sync loop and by
 * SynchronizeAppointmentAsync, which asks GetNewStatus whether one appointment changed. Remote
 * status identifiers are kept in local DTOStatus rows so later calls can compare them, and two
 * static semaphores shared by all instances serialize image writes and guard the owner of the
 * running sync.
 */
using es.talsaro.pgamobile.v2.core.dto;
using es.talsaro.pgamobile.v2.dataaccess;
using es.talsaro.pgamobile.v2.interfaces;
using es.talsaro.utils.app;
using es.talsaro.utils.crypt;
using es.talsaro.utils.dataaccess;
using es.talsaro.utils.debug;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace es.talsaro.pgamobile.v2.core
{
    /// <summary>
    /// Methods here mostly open their own connections through createDataBaseConnection and build
    /// the other helpers on them. Every web service client is created per call with the provider's
    /// stored token and a callback that asks the provider for a fresh token using the locally
    /// registered user's identifier, user name and password.
    /// </summary>
    public class FetchAndFill : Base
    {        
        /// <summary>
        /// Result of GetAppointmentsIDFromAPIAsync. IDsAvailables holds the appointment entries
        /// reported by online providers, each stamped with its provider UID; UIDsNotOnLine holds
        /// the UIDs of providers that failed the online check, so SynchronizeAsync can skip them
        /// instead of unassigning all their local appointments.
        /// </summary>
        private class DTOSyncIDs
        {
            public List<DTOAppointmentDate> IDsAvailables = new List<DTOAppointmentDate>();
            public List<string> UIDsNotOnLine = new List<string>();
        }

        /// <summary>
        /// Static, so image file writes are serialized across every instance of this class;
        /// DownloadImageFromAPIAsync holds it only around File.WriteAllBytes.
        /// </summary>
        static private SemaphoreSlim SemaphoreFileWriter { get; } = new SemaphoreSlim(1);
        /// <summary>
        /// Guards reads and writes of _object_syncing. It is held only for the short check-and-set
        /// in TakeControlSync and ReleaseControl, not for the length of a sync.
        /// </summary>
        static private SemaphoreSlim SemaphoreSyncing { get; } = new SemaphoreSlim(1);
        /// <summary>
        /// Owner of the sync currently running, or null when none runs. It is compared by
        /// reference, so only the object passed to TakeControlSync can clear it.
        /// </summary>
        static private object _object_syncing = null;

        /// <summary>
        /// Columns sent with the workorderbyemploy query for appointments not linked to a claim,
        /// the second query in GetAppointmentFromAPIAsync. It matches FieldsClaim except that it
        /// lacks urgent_claim, so a column added to one list usually belongs in the other too.
        /// </summary>
        static readonly string[] FieldsNotClaim = new string[] {
            "idcompany",
            "idsubcompany",
            "idrepairer",
            "idadministrator",
            "insureddni",
            "hour",
            "descprovider",
            "insuredmail",
            "policynumber",
            "claiminternalcode",
            "claimnumber",
            "assistancenumber",
            "agreedappointment",
            "pgamobilestatus",
            "descguild",
            "idmasterdetail",
            "insuredaddress",
            "insuredname",
            "insuredpopulation",
            "insuredprovince",
            "insuredpostalcode",
            "code",
            "appointmentdate",
            "description",
            "insuredtel1",
            "insuredtel2",
            "insuredtel3",
            "insuredtelfax",
            "idclaim",
            "idfirm",
            "idguild",
            "descphase",
            "colorapp"
        };

        /// <summary>
        /// Columns sent with the workorderbyemploy query for claim-linked appointments, the first
        /// query in GetAppointmentFromAPIAsync. The only column it has beyond FieldsNotClaim is
        /// urgent_claim.
        /// </summary>
        static readonly string[] FieldsClaim = new string[] {
            "idcompany",
            "idsubcompany",
            "idrepairer",
            "idadministrator",
            "insureddni",
            "descprovider",
            "insuredmail",
            "policynumber",
            "claiminternalcode",
            "claimnumber",
            "assistancenumber",
            "hour",
            "agreedappointment",
            "pgamobilestatus",
            "descguild",
            "idmasterdetail",
            "insuredaddress",
            "insuredname",
            "insuredpopulation",
            "insuredprovince",
            "insuredpostalcode",
            "code",
            "appointmentdate",
            "description",
            "insuredtel1",
            "insuredtel2",
            "insuredtel3",
            "insuredtelfax",
            "idclaim",
            "urgent_claim",
            "idfirm",
            "idguild",
            "descphase",
            "colorapp"
        };

        /// <summary>
        /// Claims the sync slot for identifier if nobody holds it. Returns true when the slot was
        /// free and now belongs to identifier, false when another owner is registered; the slot
        /// stays taken until ReleaseControl is called with the same object. Example: two
        /// overlapping SynchronizeAsync calls each pass a fresh object; the first gets true and
        /// runs, the second gets false and reports its stats as cancelled.
        /// </summary>
        static private async Task<bool> TakeControlSync(object identifier)
        {
            await SemaphoreSyncing.WaitAsync();

            try
            {
                if (_object_syncing == null)
                {
                    _object_syncing = identifier;
                    return true;
                }

                return false;
            }
            finally
            {
                // Released in finally, so the semaphore is returned on both return paths inside
                // the try.
                SemaphoreSyncing.Release();
            }
        }

        /// <summary>
        /// Frees the sync slot only when identifier is the current owner; a call with any other
        /// object, or when no owner is registered, leaves the state unchanged.
        /// </summary>
        static private async Task ReleaseControl(object identifier)
        {
            await SemaphoreSyncing.WaitAsync();

            try
            {
                if (_object_syncing == identifier)
                {
                    _object_syncing = null;                    
                }
            }
            finally
            {
                SemaphoreSyncing.Release();
            }
        }

        /// <summary>
        /// Hands an existing connection to the base class; SynchronizeAsync and
        /// SynchronizeAppointmentAsync build helper instances this way around a connection they
        /// opened.
        /// </summary>
        internal FetchAndFill(DataBase database = null) : base(database)
        {

        }

        /// <summary>
        /// Parameterless form used by callers outside the core, leaving the connection to the base
        /// class.
        /// </summary>
        public FetchAndFill() : base()
        {

        }

        /// <summary>
        /// Reports whether more than 168 hours, that is seven days, have passed since the last
        /// master-record download stored in Options. Example: a download 170 hours ago gives 170
        /// &gt; 168, so true; 100 hours ago gives false. The body contains no await, so it
        /// completes synchronously.
        /// </summary>
        public async Task<bool> NextSynchronizeIsCompleteAsync()
        {
            using (DataBase db = createDataBaseConnection())
            {
                using (Options options = new Options(db))
                {
                    return (options.LastMasterRegisterDownload.AddHours(168) < DateTime.Now);
                }
            }
        }

        /// <summary>
        /// Runs a full synchronization and returns its statistics, reusing s when given. It returns
        /// s untouched, possibly null, when a freshly created token cannot take control, and
        /// returns with Cancelled set when another sync owns the slot or the token loses control at
        /// any checkpoint. Failures inside one provider's pass are logged and the loop goes on;
        /// failures outside that loop propagate after the finally block has cleared labels,
        /// finished the token and released the slot.
        /// </summary>
        public async Task<DTOFetchAndFillStats> SynchronizeAsync(DTOFetchAndFillOptions options = null, DTOFetchAndFillStats s = null)
        {
            // Announces the start of syncing through MessagingCenter; the finally block sends the
            // matching idle message.
            MessagingCenter.Send<DTONotificationStatus>(new DTONotificationStatus() { Message = "Sincronizando" }, "sendLocalNotification");

            // Without options, stored messages are not sent at the end of the run and no status
            // labels are updated.
            if (options == null)
            {
                options = new DTOFetchAndFillOptions()
                {
                    SendPendingMessages = false
                };
            }

            // A token is created and claimed here only when the caller passed none; a
            // caller-supplied token is not claimed, only checked at each cancellation point.
            if (options.Cancellation == null)
            {
                IFileHelper fileHelper = DependencyService.Get<IFileHelper>();
                // The token lives under the app's data storage path with tag SYNC. If TakeControl
                // fails, the method returns before touching the sync slot, labels or stats, so
                // nothing needs undoing.
                options.Cancellation = new CancelToken(fileHelper.getDataStoragePath(), "SYNC");
                if (!await options.Cancellation.TakeControl())
                    return s;
            }

            if (s == null)
                s = new DTOFetchAndFillStats();

            s.Restart();

            // A fresh object per call is this run's owner key for TakeControlSync and
            // ReleaseControl.
            object identifier = new object();

            if (await TakeControlSync(identifier))
            {
                try
                {
                    // Labels are updated as each step starts and cleared again in the finally
                    // block.
                    UpdateLabels(options.StatusLabels, "Sincronizando...");

                    /********** Variables ********/

                    DTOAppointmentBase appointment_being_downloaded = null;                

                    /******** Preparar objetos necesarios ********/
                    using (DataBase db = createDataBaseConnection())
                    {
                        //Creamos los helpers necesarios
                        FetchAndFill ffhelper = new FetchAndFill(db);
                        // Every helper below shares the one connection db opened for this run.
                        Providers phelper = new Providers(db);
                        Appointments ahelper = new Appointments(db);
                        Scales shelper = new Scales(db);
                        Materials mhelper = new Materials(db);
                        Vehicles vhelper = new Vehicles(db);
                        Employees emphelper = new Employees(db);
                        ResolutionTrees rhelper = new ResolutionTrees(db);

                        List<Xamarin.Forms.Label> xaml_labels = options.StatusLabels;

                        //Get providers from Local DB
                        List<DTOProvider> providers_local = await phelper.getActiveEndpointsLocal();

                        #region Calcultate the scope of the synchronization

                        /************************************************/
                        /************* CALCULAR ALCANCE *****************/
                        /************************************************/

                        //Obtenemos todos los ids de los partes en local en los estados 1 y 3
                        List<DTOPendingDownload> all_ids_from_db = await ahelper.GetAllIDsFromAppointments(EAppointmentState.InProgress);
                        // Local scope of the sync: IDs of appointments in the InProgress and
                        // PendingCompletion states, matched against the API lists by IDRemote and
                        // provider UID.
                        all_ids_from_db.AddRange(await ahelper.GetAllIDsFromAppointments(EAppointmentState.PendingCompletion));

                        // PendingCompletion IDs kept separately, used again when excluding IDs
                        // from the download set.
                        List<DTOPendingDownload> all_ids_pending_finalize_from_db = await ahelper.GetAllIDsFromAppointments(EAppointmentState.PendingCompletion);

                        //Detectar las agendas de los proveedores en la API (Nuevo alcance)
                        UpdateLabels(xaml_labels, "Obteniendo información sobre citas asignadas...");
                        // Queries every active provider once. Providers failing the online check
                        // land in UIDsNotOnLine and are skipped below; an exception here is not
                        // caught per provider and ends the whole run.
                        DTOSyncIDs all_ids_from_api = await ffhelper.GetAppointmentsIDFromAPIAsync();

                        // Switches read once from stored Options: header-only downloads,
                        // re-fetching appointments whose date changed remotely, whether master
                        // tables are due, and extra timing logs.
                        bool download_only_header = false;
                        bool check_appointments_changes_remotly = false;
                        bool download_mr = false;
                        bool enhanced_telemetry = false;

                        using (Options dbOptions = new Options(db))
                        {
                            download_only_header = dbOptions.NotFetchInForegroundWhenSync;

                            if (!options.NotFetchCompleteSync)
                            {
                                // Master tables are due more than 24 hours after the last
                                // download, and never when the caller set NotFetchCompleteSync.
                                // Example: a download 30 hours ago gives 30 > 24, so tables are
                                // fetched for every online provider in this run.
                                download_mr = dbOptions.LastMasterRegisterDownload.AddHours(24) < DateTime.Now;
                            }

                            check_appointments_changes_remotly = dbOptions.CheckAppointmentChangesInRemote;

                            enhanced_telemetry = dbOptions.EnhancedTelemetryInFetchAndFill;
                        }

                        //If CANCEL
                        if (!await options.Cancellation.HaveControl())
                        {
                            s.Cancelled = true;

                            return s;
                        }

                        //Obtenemos los IDs remotos que hay locales pero que han cambiado el id de cita
                        List<DTOPendingDownload> all_ids_with_different_appointment = all_ids_from_db.Where(reg => all_ids_from_api.IDsAvailables.Where(reg_api => reg_api.IDRemote == reg.IDRemote && reg_api.UIDProvider == reg.UIDProvider && !reg_api.FromDateTime.Equals(new DateTime(reg.FromDateTimeTicks))).Count() > 0).ToList();

                        /************************************************/
                        /************* FIN CALCULAR ALCANCE *************/
                        /************************************************/

                        #endregion Calcultate the scope of the synchronization

                        //Gather data from each provider
                        foreach (DTOProvider item in providers_local)
                        {
                            // Each provider is processed on its own: its try/catch logs any
                            // failure and the loop continues with the next provider. stopwatch
                            // times the whole pass; stopwatch_e times each step and is restarted
                            // after every step it logs.
                            UpdateLabels(xaml_labels, "Descargando nuevos partes de " + item.Name + "...");

                            Stopwatch stopwatch = Stopwatch.StartNew();
                            Stopwatch stopwatch_e = Stopwatch.StartNew();

                            // Enhanced telemetry only adds log entries; the sync steps run the
                            // same either way.
                            if(enhanced_telemetry)
                            {
                                await Log.WriteAsync(ETypeLog.INFO, GetType().Name, $"Starting sync in {item.Name}", true);
                            }

                            try
                            {
                                /*
                                 * NUEVO ALCANCE
                                 */

                                /*
                                 * Solo aplicamos el que sigue si el proveedor esta online
                                 */
                                if (!all_ids_from_api.UIDsNotOnLine.Contains(item.Uid))
                                {
                                    // Online provider: the API list is narrowed to this provider's
                                    // entries. The Where queries in this block are deferred, so
                                    // they are evaluated each time they are enumerated or counted.
                                    IEnumerable<DTOAppointmentDate> item_ids_from_api = all_ids_from_api.IDsAvailables.Where(reg => reg.UIDProvider == item.Uid);

                                    if(enhanced_telemetry)
                                    {
                                        stopwatch_e.Stop();
                                        await Log.WriteAsync(ETypeLog.INFO, GetType().Name, $"Getting IDs list from API in {item.Name}: {stopwatch_e.Elapsed.TotalMilliseconds} ms", true);
                                        stopwatch_e.Restart();
                                    }

                                    // This provider's local IDs, taken from the combined
                                    // InProgress and PendingCompletion list.
                                    IEnumerable<DTOPendingDownload> item_ids_from_db = all_ids_from_db.Where(reg => reg.UIDProvider == item.Uid);
                                    IEnumerable<DTOPendingDownload> item_ids_pending_to_finalize_from_db = all_ids_pending_finalize_from_db.Where(reg => reg.UIDProvider == item.Uid);

                                    if (enhanced_telemetry)
                                    {
                                        stopwatch_e.Stop();
                                        await Log.WriteAsync(ETypeLog.INFO, GetType().Name, $"Getting data from database in {item.Name}: {stopwatch_e.Elapsed.TotalMilliseconds} ms", true);
                                        stopwatch_e.Restart();
                                    }

                                    UpdateLabels(xaml_labels, "Calculando los partes que se descargarán de " + item.Name + "...");

                                    // Timer for the new-ID computation below, logged for each
                                    // online provider regardless of telemetry.
                                    var stopwatch_clock = new Stopwatch();
                                    stopwatch_clock.Start();

                                    // IDs the API reports that have no local entry in either list,
                                    // that is appointments new to the device. Example: API has 10,
                                    // 11 and 12, local has 11, pending has 12, so only 10 is
                                    // downloaded.
                                    IEnumerable<DTOAppointmentDate> item_ids_to_download = item_ids_from_api.Where(reg => item_ids_from_db.Where(reg_db => reg_db.IDRemote == reg.IDRemote).Count() == 0).Where(reg => item_ids_pending_to_finalize_from_db.Where(reg_pending => reg_pending.IDRemote == reg.IDRemote).Count() == 0);

                                    stopwatch_clock.Stop();

                                    await Log.WriteAsync(ETypeLog.INFO, GetType().Name, $"Provider:{item.Name} Time to determinate new IDs to download: {stopwatch_clock.ElapsedMilliseconds} ms", true);

                                    if (enhanced_telemetry)
                                    {
                                        stopwatch_e.Stop();
                                        await Log.WriteAsync(ETypeLog.INFO, GetType().Name, $"Calculating IDs to download in {item.Name}: {stopwatch_e.Elapsed.TotalMilliseconds} ms", true);
                                        stopwatch_e.Restart();
                                    }

                                    // Local IDs the API no longer reports for this provider.
                                    // Example: local 11 and 15, API 10 and 11, so 15 is
                                    // unassigned. This step runs only for online providers, so an
                                    // offline provider keeps its appointments.
                                    IEnumerable<DTOPendingDownload> item_no_wanted = item_ids_from_db.Where(reg => item_ids_from_api.Where(reg_api => reg_api.IDRemote == reg.IDRemote).Count() == 0);

                                    //Unasign item no wanted
                                    foreach (DTOPendingDownload to_unasign_item in item_no_wanted)
                                    {
                                        // The row is saved as Unassigned, then its stored remote
                                        // status row is deleted, so a later GetNewStatus finds no
                                        // local identifier and treats the appointment as changed.
                                        to_unasign_item.LocalStatus = EAppointmentState.Unassigned;
                                        await db.Statement.updateAsync(to_unasign_item, true);
                                        await ffhelper.DeleteStatus(to_unasign_item.IDRemote, to_unasign_item.UIDProvider);

                                        s.UnassignedAppointments++;
                                    }

                                    if (enhanced_telemetry)
                                    {
                                        stopwatch_e.Stop();
                                        await Log.WriteAsync(ETypeLog.INFO, GetType().Name, $"Unassign workorders in {item.Name}: {stopwatch_e.Elapsed.TotalMilliseconds} ms", true);
                                        stopwatch_e.Restart();
                                    }

                                    //Si CANCEL
                                    if (!await options.Cancellation.HaveControl())
                                    {
                                        // Checkpoint after unassigning and before any download
                                        // starts.
                                        s.Cancelled = true;
                                        return s;
                                    }

                                    //1. DESCARGAMOS NUEVOS PARTES SEMANALES DESDE LAS AGENDAS
                                    int count = 0;
                                    // Step 1: each new appointment is downloaded and inserted. A
                                    // failure of one appointment is logged with its IDs and does
                                    // not stop the others; the cancellation check after each one
                                    // can end the run.
                                    foreach (DTOAppointmentDate to_download_item in item_ids_to_download)
                                    {
                                        // count is incremented before display, so labels read 1 of
                                        // N up to N of N; the Count call re-evaluates the deferred
                                        // query on every pass.
                                        UpdateLabels(xaml_labels, "Descargando nuevos partes de " + item.Name + "..." + " (" + (++count) + " de " + item_ids_to_download.Count() + ")");

                                        // Kept so the catch block can name the appointment that
                                        // was being downloaded.
                                        appointment_being_downloaded = to_download_item;

                                        try
                                        {
                                            // Header-only mode skips messages, thirds and firm
                                            // data in GetAppointmentFromAPIAsync and, just below,
                                            // the remote status refresh.
                                            DTOAppointment new_appointment = await ffhelper.GetAppointmentFromAPIAsync(to_download_item.IDRemote, to_download_item.UIDProvider, download_only_header);

                                            if (new_appointment != null)
                                            {
                                                //Nuevo parte remoto en local
                                                await ahelper.insertLocalAsync(new_appointment);

                                                //Se actualiza el estado remoto del parte
                                                if(!download_only_header)
                                                {
                                                    // Stores the appointment's current remote
                                                    // message-status identifier, so GetNewStatus reports
                                                    // it unchanged until the remote identifier moves on.
                                                    await ffhelper.UpdateStatus(to_download_item.IDRemote, to_download_item.UIDProvider);
                                                }
                                                    

                                                // Statistics: one more new appointment and one
                                                // address line for the download summary.
                                                s.NewAppointments++;
                                                s.DownloadSummary += new_appointment.Address + Environment.NewLine;

                                                // When the downloaded appointment carries
                                                // BELLATIXMobileStatus 1, its local row is looked
                                                // up, a SendReceivedStatus message is recorded with
                                                // SaveAndTrySendInForeground and a new-appointment
                                                // notification is counted.
                                                if (new_appointment.BELLATIXMobileStatus == 1)
                                                {
                                                    await ahelper.getLocalAsync(await ahelper.getIDByIDRemote(new_appointment.IDRemote, new_appointment.UIDProvider, true), true);
                                                    await ahelper.grabMessage(new_appointment, new DTOAppointmentDetail()
                                                    {
                                                        Direction = EAppointmentDetailDirection.Out,
                                                        IdRemote = new_appointment.IDRemote,
                                                        Type = EAppointmentDetailType.SendReceivedStatus,
                                                        ObjectValue = new DTOAppointmentDetailSendReceivedStatus()
                                                        {
                                                            TemporaryMark = DateTime.Now
                                                        }
                                                    }, EGrabType.SaveAndTrySendInForeground);

                                                    await ahelper.incrementNotificationsCountAsync(new DTONotification()
                                                    {
                                                        Count = 1,
                                                        IDRemote = new_appointment.IDRemote,
                                                        Type = ENotificationType.NewAppointment,
                                                        UIDPRovider = new_appointment.UIDProvider
                                                    });

                                                    // to_download_item is the same DTOAppointmentDate
                                                    // instance held in item_ids_from_api, so setting 2
                                                    // here keeps the later status-1 loop from recording
                                                    // the message and notification a second time.
                                                    to_download_item.BELLATIXMobileStatus = 2;
                                                }
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            // Per-appointment failure: the log names the provider
                                            // and, when known, the appointment and claim IDs; the
                                            // loop then moves on.
                                            string text_log = "[FetchV3] Error when do fetch in provider: " + item.Name + " Error: " + e.Message;
                                            if(appointment_being_downloaded != null)
                                            {
                                                text_log += $" AppointmentID: {appointment_being_downloaded.IDRemote} ClaimID: {appointment_being_downloaded.IDClaim}";
                                            }

                                            await Log.WriteAsync(ETypeLog.ERROR, GetType().Name, text_log, true);
                                        }                                        

                                        //If CANCEL
                                        if (!await options.Cancellation.HaveControl())
                                        {
                                            s.Cancelled = true;
                                            return s;
                                        }
                                    }

                                    if (enhanced_telemetry)
                                    {
                                        stopwatch_e.Stop();
                                        await Log.WriteAsync(ETypeLog.INFO, GetType().Name, $"Downloading new workorders: {stopwatch_e.Elapsed.TotalMilliseconds} ms", true);
                                        stopwatch_e.Restart();
                                    }

                                    // Optional refresh of appointments whose remote date differs
                                    // from the local one. Example: local ticks for 10:00 and API
                                    // time 12:00 on the same ID and provider select the
                                    // appointment for re-fetching.
                                    if (check_appointments_changes_remotly)
                                    {
                                        //Se actualizan los partes cuya cita remota ha cambiado respecto la local
                                        foreach (DTOPendingDownload to_unasign_item in all_ids_with_different_appointment.Where(reg => reg.UIDProvider == item.Uid))
                                        {
                                            // Only appointments with a local row are refreshed.
                                            // Any failure, including a remote appointment that no
                                            // longer comes back, is swallowed and the local copy
                                            // stays as it was.
                                            DTOAppointment new_appointment = await ahelper.getLocalAsync(await ahelper.getIDByIDRemote(to_unasign_item.IDRemote, to_unasign_item.UIDProvider, true), true);

                                            if (new_appointment != null)
                                            {
                                                UpdateLabels(xaml_labels, "Actualizando información del parte " + new_appointment.Address);

                                                try
                                                {
                                                    var updated_appointment = await ffhelper.GetAppointmentFromAPIAsync(to_unasign_item.IDRemote, to_unasign_item.UIDProvider, false);
                                                    // Keeping the local ID makes modifyLocalAsync
                                                    // overwrite the existing row, and RequireUpdate is
                                                    // cleared on the fetched copy.
                                                    updated_appointment.ID = new_appointment.ID;
                                                    updated_appointment.RequireUpdate = false;

                                                    await ahelper.modifyLocalAsync(updated_appointment);
                                                }
                                                catch { }
                                            }
                                        }

                                        if (enhanced_telemetry)
                                        {
                                            stopwatch_e.Stop();
                                            await Log.WriteAsync(ETypeLog.INFO, GetType().Name, $"Checking appointments changes remotly: {stopwatch_e.Elapsed.TotalMilliseconds} ms", true);
                                            stopwatch_e.Restart();
                                        }
                                    }

                                    //All reg in second synch change to seeing in android
                                    foreach (DTOAppointmentDate item_to_change_state in item_ids_from_api.Where(reg => reg.BELLATIXMobileStatus == 1))
                                    {
                                        // Appointments the API still reports with
                                        // BELLATIXMobileStatus 1 that step 1 did not handle, since
                                        // entries downloaded there were set to 2.
                                        if(item_to_change_state.BELLATIXMobileStatus == 1)
                                        {
                                            // Only entries that already have a local copy are
                                            // handled.
                                            DTOAppointment new_appointment = await ahelper.getLocalAsync(await ahelper.getIDByIDRemote(item_to_change_state.IDRemote, item_to_change_state.UIDProvider, true), true);

                                            if (new_appointment != null)
                                            {
                                                // An entry downloaded in this run is not fetched
                                                // again. Otherwise the local copy is refreshed from
                                                // the API first; if that fails, the existing local
                                                // version is used for the message below.
                                                if (item_ids_to_download.Where(reg => reg.IDRemote == item_to_change_state.IDRemote && reg.UIDProvider == item_to_change_state.UIDProvider).Count() == 0)
                                                {
                                                    try
                                                    {
                                                        var updated_appointment = await ffhelper.GetAppointmentFromAPIAsync(item_to_change_state.IDRemote, item_to_change_state.UIDProvider, false);
                                                        UpdateLabels(xaml_labels, "Actualizando información del parte " + updated_appointment.Address);
                                                        updated_appointment.ID = new_appointment.ID;
                                                        updated_appointment.RequireUpdate = false;

                                                        await ahelper.modifyLocalAsync(updated_appointment);

                                                        new_appointment = updated_appointment;
                                                    }
                                                    catch { }
                                                }

                                                // A SendReceivedStatus message and a new-appointment
                                                // notification are recorded for each such
                                                // appointment whether or not the refresh above
                                                // succeeded.
                                                await ahelper.grabMessage(new_appointment, new DTOAppointmentDetail()
                                                {
                                                    Direction = EAppointmentDetailDirection.Out,
                                                    IdRemote = item_to_change_state.IDRemote,
                                                    Type = EAppointmentDetailType.SendReceivedStatus,
                                                    ObjectValue = new DTOAppointmentDetailSendReceivedStatus()
                                                    {
                                                        TemporaryMark = DateTime.Now
                                                    }
                                                }, EGrabType.SaveAndTrySendInForeground);

                                                await ahelper.incrementNotificationsCountAsync(new DTONotification()
                                                {
                                                    Count = 1,
                                                    IDRemote = item_to_change_state.IDRemote,
                                                    Type = ENotificationType.NewAppointment,
                                                    UIDPRovider = item_to_change_state.UIDProvider
                                                });
                                            }
                                        }
                                        
                                    }

                                    if (enhanced_telemetry)
                                    {
                                        stopwatch_e.Stop();
                                        await Log.WriteAsync(ETypeLog.INFO, GetType().Name, $"Updating existing workorders with estadopda = 1: {stopwatch_e.Elapsed.TotalMilliseconds} ms", true);
                                        stopwatch_e.Restart();
                                    }

                                    //2. ACTUALIZAMOS PARTES SEMANALES QUE REQUIEREN ACTUALIZACION
                                    List<DTOAppointment> list_to_require_update = await ahelper.GetAppointmentToRequireUpdate(item.Uid);
                                    // Step 2: appointments flagged for update for this provider
                                    // are re-fetched in full and saved over the local row with
                                    // RequireUpdate cleared. A null result skips the entry; an
                                    // exception here is not caught per item and ends this
                                    // provider's pass through the outer catch.
                                    foreach (DTOAppointment to_update_item in list_to_require_update)
                                    {
                                        UpdateLabels(xaml_labels, "Actualizando información del parte " + to_update_item.Address);

                                        DTOAppointment updated_appointment = await ffhelper.GetAppointmentFromAPIAsync(to_update_item.IDRemote, to_update_item.UIDProvider, false);
                                        if (updated_appointment == null)
                                            continue;
                                        updated_appointment.ID = to_update_item.ID;
                                        updated_appointment.RequireUpdate = false;
                                        await ahelper.modifyLocalAsync(updated_appointment);                                        
                                    }

                                    if (enhanced_telemetry)
                                    {
                                        stopwatch_e.Stop();
                                        await Log.WriteAsync(ETypeLog.INFO, GetType().Name, $"Updating existing workorders with RequireUpdate = true: {stopwatch_e.Elapsed.TotalMilliseconds} ms", true);
                                        stopwatch_e.Restart();
                                    }

                                    //If CANCEL
                                    if (!await options.Cancellation.HaveControl())
                                    {
                                        // Checkpoint before the master tables.
                                        s.Cancelled = true;
                                        return s;
                                    }

                                    /* 3. DESCARGAMOS TABLAS MAESTRAS */
                                    //Dependiendo del parámetro de descarga de registros maestros se realizan las siguientes acciones
                                    if (download_mr)
                                    {
                                        // Step 3: scales, materials, vehicles, employees and
                                        // resolution trees are downloaded for this provider in
                                        // that order. Each download has its own try/catch, so a
                                        // failing table is logged and the next still runs;
                                        // cancellation is checked after each table except
                                        // resolution trees.
                                        if(enhanced_telemetry)
                                        {
                                            await Log.WriteAsync(ETypeLog.INFO, GetType().Name, $"Master records begin to download from {item.Name}", true);
                                        }

                                        try
                                        {
                                            //Se actualizan los baremos
                                            UpdateLabels(xaml_labels, "Obteniendo nuevos baremos de " + item.Name + "...");
                                            try
                                            {
                                                await shelper.downloadFromProviderAsync(item.Uid);
                                            }
                                            catch (Exception e)
                                            {
                                                await Log.WriteAsync(ETypeLog.ERROR, GetType().Name, "Scales: " + e.Message, true);
                                            }

                                            //If CANCEL
                                            if (!await options.Cancellation.HaveControl())
                                            {
                                                s.Cancelled = true;
                                                return s;
                                            }

                                            if (enhanced_telemetry)
                                            {
                                                stopwatch_e.Stop();
                                                await Log.WriteAsync(ETypeLog.INFO, GetType().Name, $"Getting scales from {item.Name}: {stopwatch_e.Elapsed.TotalMilliseconds} ms", true);
                                                stopwatch_e.Restart();
                                            }

                                            //Se actualizan los materiales
                                            UpdateLabels(xaml_labels, "Obteniendo nuevos materiales de " + item.Name + "...");
                                            try
                                            {
                                                await mhelper.downloadFromProviderAsync(item.Uid);
                                            }
                                            catch (Exception e)
                                            {
                                                await Log.WriteAsync(ETypeLog.ERROR, GetType().Name, "Materials: " + e.Message, true);
                                            }                                        

                                            //If CANCEL
                                            if (!await options.Cancellation.HaveControl())
                                            {
                                                s.Cancelled = true;
                                                return s;
                                            }

                                            if(enhanced_telemetry)
                                            {
                                                stopwatch_e.Stop();
                                                await Log.WriteAsync(ETypeLog.INFO, GetType().Name, $"Getting materials from {item.Name}: {stopwatch_e.Elapsed.TotalMilliseconds} ms", true);
                                                stopwatch_e.Restart();
                                            }

                                            //Se actualizan los vehículos
                                            UpdateLabels(xaml_labels, "Obteniendo nuevos vehículos de " + item.Name + "...");
                                            try
                                            {
                                                await vhelper.downloadFromProviderAsync(item.Uid);
                                            }
                                            catch (Exception e)
                                            {
                                                await Log.WriteAsync(ETypeLog.ERROR, GetType().Name, "Vehicles: " + e.Message, true);
                                            }

                                            if (enhanced_telemetry)
                                            {
                                                stopwatch_e.Stop();
                                                await Log.WriteAsync(ETypeLog.INFO, GetType().Name, $"Getting vehicles from {item.Name}: {stopwatch_e.Elapsed.TotalMilliseconds} ms", true);
                                                stopwatch_e.Restart();
                                            }

                                            //If CANCEL
                                            if (!await options.Cancellation.HaveControl())
                                            {
                                                s.Cancelled = true;
                                                return s;
                                            }

                                            //Se actualizan los empleados
                                            UpdateLabels(xaml_labels, "Obteniendo nuevos empleados de " + item.Name + "...");
                                            try
                                            {
                                                await emphelper.downloadFromProviderAsync(item.Uid);
                                            }
                                            catch (Exception e)
                                            {
                                                await Log.WriteAsync(ETypeLog.ERROR, GetType().Name, "Emploies: " + e.Message, true);
                                            }

                                            if (enhanced_telemetry)
                                            {
                                                stopwatch_e.Stop();
                                                await Log.WriteAsync(ETypeLog.INFO, GetType().Name, $"Getting emploies from {item.Name}: {stopwatch_e.Elapsed.TotalMilliseconds} ms", true);
                                                stopwatch_e.Restart();
                                            }

                                            //If CANCEL
                                            if (!await options.Cancellation.HaveControl())
                                            {
                                                s.Cancelled = true;
                                                return s;
                                            }

                                            UpdateLabels(xaml_labels, $"Obteniendo nuevos arboles de resolución de {item.Name}...");
                                            try
                                            {
                                                await rhelper.downloadFromProviderAsync(item.Uid);
                                            }
                                            catch(Exception e)
                                            {
                                                await Log.WriteAsync(ETypeLog.ERROR, GetType().Name, $"Resolution trees: {e.Message}", true);
                                            }

                                            if (enhanced_telemetry)
                                            {
                                                stopwatch_e.Stop();
                                                await Log.WriteAsync(ETypeLog.INFO, GetType().Name, $"Getting resolution trees from {item.Name}: {stopwatch_e.Elapsed.TotalMilliseconds} ms", true);
                                                stopwatch_e.Restart();
                                            }
                                        }
                                        finally
                                        {
                                            // The stamp is written even when a table failed or the
                                            // run was cancelled mid-way, so both the 24-hour and
                                            // 168-hour checks count from this attempt. download_mr
                                            // was read before the loop, so the stamp written for
                                            // the first provider does not stop later providers
                                            // from downloading their tables in this run.
                                            using (Options dbOptions = new Options(db))
                                            {
                                                dbOptions.LastMasterRegisterDownload = DateTime.Now;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Offline providers are only logged; their local appointments
                                    // are not touched.
                                    await Log.WriteAsync(ETypeLog.ERROR, GetType().Name, $"[FetchV3] Skip fetch with provider: {item.Name} because is not online", true);
                                }
                            }
                            catch (Exception e)
                            {
                                // Any failure in this provider's pass ends up here, and the loop
                                // continues with the next provider.
                                string text_log = $"[FetchV3] Error when do fetch in provider: {item.Name} Error: {e.Message}";

                                await Log.WriteAsync(ETypeLog.ERROR, GetType().Name, text_log, true);
                            }
                            finally
                            {
                                // Summary entry for this provider, written whether the pass
                                // succeeded, failed or returned early on cancellation.
                                stopwatch.Stop();

                                await Log.WriteAsync(ETypeLog.INFO, GetType().Name, $"[FetchV3] Do fetch in provider: {item.Name} Only headers: {download_only_header} Master records: {download_mr} Total elapsed: {stopwatch.ElapsedMilliseconds} ms", true);

                                if (enhanced_telemetry)
                                {
                                    await Log.WriteAsync(ETypeLog.INFO, GetType().Name, $"Finalize sync in {item.Name}", true);
                                }

                                stopwatch_e.Stop();
                            }

                            //If CANCEL
                            if (!await options.Cancellation.HaveControl())
                            {
                                s.Cancelled = true;
                                return s;
                            }
                        }

                        //4. Tratament of messges
                        if (options.SendPendingMessages)
                        {
                            //If CANCEL
                            if (!await options.Cancellation.HaveControl())
                            {
                                // Checkpoint before sending stored messages.
                                s.Cancelled = true;
                                return s;
                            }

                            // Step 4, only when requested: stored outgoing messages are sent, and
                            // the call receives the run's token.
                            UpdateLabels(xaml_labels, "Enviando mensajes pendientes ...");
                            await ahelper.sendStoredMessagesAsync(options.Cancellation);
                        }
                    }
                }
                finally
                {
                    //Se ocultan los textos de estado
                    UpdateLabels(options.StatusLabels, ""); ;
                    //Ejecutamos la acción final
                    await options.Cancellation.MarkAsFinished();
                    // The slot is released only after the token is marked finished. This finally
                    // block runs on every exit from the try, including cancellation returns and
                    // exceptions; MarkAsFinished runs on caller-supplied tokens as well.
                    await ReleaseControl(identifier);

                    // The manual-sync prompt flag is cleared after every run that obtained the
                    // slot, including cancelled and failed ones.
                    using (Options options_db = new Options())
                    {
                        options_db.PromptDoManualSync = false;
                    }

                    MessagingCenter.Send<DTONotificationStatus>(new DTONotificationStatus() { Message = "Inactivo" }, "sendLocalNotification");
                }
            }
            else
            {
                // Another sync owns the slot: nothing runs and the stats come back marked as
                // cancelled.
                s.Cancelled = true;
            }

            return s;
        }

        /// <summary>
        /// Sets the text of each non-null label to message, with null turned into an empty string;
        /// a null list is ignored. Each change is queued on the main thread with
        /// BeginInvokeOnMainThread, so it can be called from background threads and returns before
        /// the text actually changes.
        /// </summary>
        private void UpdateLabels(List<Label> l, string message)
        {
            if (l == null)
                return;

            if(message == null)
            {
                message = "";
            }

            foreach (var label in l)
            {
                if (label != null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        label.Text = message;
                    });
                }
            }
        }

        /*
         * UPDATE STATUS ON API
         */
        private async Task UpdateStatus(int idremote, string uidprovider)
        {
            // Fetches the current EMensajes status identifier of one appointment from the provider
            // and keeps it in the local DTOStatus table: the row is updated when present and
            // inserted when the update reports false. It opens its own connection rather than
            // using the sync's one.
            using (DataBase db = createDataBaseConnection())
            {
                Providers phelper = new Providers(db);
                DTOProvider provider = await phelper.getByUID(uidprovider);
                WebServiceWebAPI webService = await WebServiceWebAPI.create(provider.Endpoint, provider.IdProvider, false);
                webService.Token = provider.LastToken;
                // Callback the client can use to renew the token, asking the provider for a fresh
                // one with the locally registered user's credentials.
                webService.CreateNewTokenEvent = new WebServiceWebAPI.EventTaskString(async () =>
                {
                    Users uhelper = new Users(db);
                    DTOUserRegistration user = await uhelper.getUserLocalAsync(true);
                    return await phelper.forceUpdateTokenFromProvider(provider, user.Identifier, user.User, user.Password);
                });

                var new_status = await webService.getStatus(EPGAStatusType.EMensajes, idremote);

                //update
                bool resultado = await db.Statement.updateAsync(new DTOStatus()
                {
                    Identifier = new_status.response.Status.Identifier,
                    IdRegistry = idremote,
                    StatusType = EPGAStatusType.EMensajes,
                    UIDProvider = uidprovider
                }, true);

                if (resultado == false)
                {
                    await db.Statement.insertAsync(new DTOStatus()
                    {
                        Identifier = new_status.response.Status.Identifier,
                        IdRegistry = idremote,
                        StatusType = EPGAStatusType.EMensajes,
                        UIDProvider = uidprovider
                    });
                }
            }
        }

        /// <summary>
        /// Deletes the local EMensajes status row of one appointment for one provider, matched on
        /// IDRegistry, UIDProvider and StatusType. Only the first match is removed, and when
        /// nothing matches it does nothing.
        /// </summary>
        private async Task DeleteStatus(int idremote, string uidprovider)
        {
            using(DataBase db = createDataBaseConnection())
            {
                //delete
                DTOStatus statusObj = await db.Statement.selectFirstIfExistsAsync<DTOStatus>(new StatementOptions()
                {
                    Filters = new List<Filter>() {
                            new Filter() { Name="IDRegistry" , ObjectValue = idremote , Type = EFilterType.EQUAL },
                            new Filter() { Name="UIDProvider" , ObjectValue = uidprovider , Type = EFilterType.EQUAL },
                            new Filter() { Name="StatusType" , ObjectValue = (int)EPGAStatusType.EMensajes , Type = EFilterType.EQUAL }
                        }
                });

                if (statusObj != null)
                {
                    await db.Statement.deleteAsync(statusObj);
                }
            }
        }
                
        /// <summary>
        /// Refreshes one local appointment from the API when its remote message status changed, or
        /// regardless when force is true. Returns the saved new version, or null when the token
        /// cannot take or keep control, nothing changed, the status check or the download failed,
        /// or the remote appointment is not found. Outgoing messages still undelivered locally are
        /// carried into the new version before it replaces the local copy.
        /// </summary>
        public async Task<DTOAppointment> SynchronizeAppointmentAsync(DTOAppointment a, bool force = false, CancelToken cancel = null)
        {
            if(cancel == null)
            {
                IFileHelper fileHelper = DependencyService.Get<IFileHelper>();
                // A token created here uses tag SYNC_APP, which later decides whether this method
                // marks it finished.
                cancel = new CancelToken(fileHelper.getDataStoragePath(), "SYNC_APP");
                if (!await cancel.TakeControl())
                    return null;
            }

            if (!await cancel.HaveControl())
                return null;

            string new_status = "1";

            //Detectar si se tiene que actualizar
            using (DataBase db = createDataBaseConnection())
            {
                FetchAndFill fetch_helper = new FetchAndFill(db);

                try
                {
                    // "0" means the stored and remote identifiers match; any other value is the
                    // identifier to store once the update is saved. Example: stored "a7" and
                    // remote "a7" give "0", and without force the method returns null.
                    new_status = await GetNewStatus(a.IDRemote, a.UIDProvider);

                    if (!force && new_status == "0")
                        return null;
                }
                catch { return null; };
            }

            //If CANCEL
            if (!await cancel.HaveControl())
                return null;

            //Descarga la última versión del parte
            DTOAppointment new_version_appointment;
            using (DataBase db = createDataBaseConnection())
            {
                FetchAndFill fetch_helper = new FetchAndFill(db);

                try
                {
                    // Full download, with messages, thirds and firm data, not header-only.
                    new_version_appointment = await fetch_helper.GetAppointmentFromAPIAsync(a.IDRemote, a.UIDProvider, false);
                }
                catch { return null; };
            }

            if (new_version_appointment == null)
                return null;

            //If CANCEL
            if (!await cancel.HaveControl())
                return null;

            //Recupera los mensajes que se pudieron quedar pendientes en envíos anteriores del local y los añade al nuevo objeto descargado
            List<DTOAppointmentDetail> detail_local = a.Detail.Where(reg => reg.Direction == EAppointmentDetailDirection.Out && (reg.DeliveryStatus == EDeliveryStatus.Outbox || reg.DeliveryStatus == EDeliveryStatus.PendingToGrab)).ToList();

            // detail_local holds outgoing messages of the local copy still in Outbox or
            // PendingToGrab. They are appended to the downloaded messages and the list is
            // re-sorted by TemporaryMark. Example: downloaded messages at 09:00 and 11:00 plus a
            // local pending one at 10:00 end up ordered 09:00, 10:00, 11:00.
            if (detail_local.Count > 0)
            {
                new_version_appointment.Detail.AddRange(detail_local);
                new_version_appointment.Detail = new_version_appointment.Detail.OrderBy(reg => reg.TemporaryMark).ToList();
            }

            //If CANCEL
            if (!await cancel.HaveControl())
                return null;

            // The local ID is kept so modifyLocalAsync overwrites the existing row, and
            // RequireUpdate is cleared.
            new_version_appointment.ID = a.ID;
            new_version_appointment.RequireUpdate = false;
            using (DataBase db = createDataBaseConnection())
            {
                //Modifica el parte local por el recien descargado
                Appointments appointment_helper = new Appointments(db);
                await appointment_helper.modifyLocalAsync(new_version_appointment);

                // Stores new_status as the EMensajes identifier, updating the row or inserting it
                // when the update reports false, so the next GetNewStatus compares against this
                // value.
                bool resultado = await db.Statement.updateAsync(new DTOStatus()
                {
                    Identifier = new_status,
                    IdRegistry = a.IDRemote,
                    StatusType = EPGAStatusType.EMensajes,
                    UIDProvider = a.UIDProvider
                }, true);

                if (resultado == false)
                {
                    await db.Statement.insertAsync(new DTOStatus()
                    {
                        Identifier = new_status,
                        IdRegistry = a.IDRemote,
                        StatusType = EPGAStatusType.EMensajes,
                        UIDProvider = a.UIDProvider
                    });
                }
            }

            // Only a token created by this method, tagged SYNC_APP, is marked finished; a
            // caller-supplied token is left to the caller.
            if (cancel.Tag == "SYNC_APP")
            {
                await cancel.MarkAsFinished();
            }

                return new_version_appointment;
        }

        /// <summary>
        /// Compares the locally stored status identifier of an appointment with the remote one.
        /// Returns the remote identifier when nothing is stored or the two differ, and "0" when
        /// they are equal. Example: stored "x1" with remote "x1" gives "0"; stored "x1" with remote
        /// "x2" gives "x2"; nothing stored with remote "x2" gives "x2".
        /// </summary>
        private async Task<string> GetNewStatus(int idremote, string uidprovider)
        {
            string status_local = "";
            string status_remote = "";

            using (DataBase db = new DataBase(false))
            {
                // The lookup filters on IDRegistry and UIDProvider only; unlike DeleteStatus, the
                // status type is not part of the filter.
                DTOStatus status_db = await db.Statement.selectFirstIfExistsAsync<DTOStatus>(new StatementOptions()
                {
                    Filters = new List<Filter>() {
                            new Filter() { Name="IDRegistry" , ObjectValue = idremote , Type = EFilterType.EQUAL },
                            new Filter() { Name="UIDProvider" , ObjectValue = uidprovider , Type = EFilterType.EQUAL }
                        }
                });

                // A missing row and a blank identifier both count as no local status.
                if (status_db == null) {
                    status_local = null;
                }
                else if (String.IsNullOrWhiteSpace(status_db.Identifier))
                {
                    status_local = null;
                }
                else
                {
                    status_local = status_db.Identifier;
                }
            }
            
            // The provider is read through a Providers helper built without the connection used
            // above.
            Providers phelper = new Providers();
            DTOProvider prov = await phelper.getByUID(uidprovider);

            // Below MINOR_API_VERSION_FOR_GET_UPDATE_STATUS, or when the response has no status,
            // the remote value is "F_" followed by a value from Token.getRandomID, compared like
            // any other identifier.
            if (prov.APIVersion >= Parameters.MINOR_API_VERSION_FOR_GET_UPDATE_STATUS)
            {
                WebServiceWebAPI webService = await WebServiceWebAPI.create(prov.Endpoint, prov.IdProvider, false);
                webService.Token = prov.LastToken;
                webService.CreateNewTokenEvent = new WebServiceWebAPI.EventTaskString(async () =>
                {
                    using (DataBase db = createDataBaseConnection())
                    {
                        Users uhelper = new Users();
                        DTOUserRegistration user = await uhelper.getUserLocalAsync(true);

                        Providers phelper_local = new Providers(db);
                        return await phelper_local.forceUpdateTokenFromProvider(prov, user.Identifier, user.User, user.Password);
                    }
                });

                //Get status of statement from API (short version)
                var new_status = await webService.getStatus(EPGAStatusType.EMensajes, idremote);

                if (new_status.response.Status != null)
                    status_remote = new_status.response.Status.Identifier;

                else
                    status_remote = "F_" + Token.getRandomID(false);
            }
            else
            {
                status_remote = "F_" + Token.getRandomID(false);
            }

            string result = null;

            // A blank local status always yields the remote value, so the first check of an
            // appointment reports it as changed.
            if (String.IsNullOrWhiteSpace(status_local))
                result = status_remote;
            else if (status_local.Equals(status_remote))
                result = "0";
            else
                result = status_remote;

            return result;
        }

        /// <summary>
        /// Collects the appointment IDs each active provider currently reports. Online providers
        /// are queried for up to 1000 claim-linked entries and, from
        /// MINOR_API_VERSION_FOR_GET_NOT_CLAIMS_WORKORDERS, up to 1000 unlinked ones, filtered on
        /// status 1, pgamobilestatus below 3 and pendingfinalizeinpgawebcol 0. Providers failing
        /// the online check go to UIDsNotOnLine. A query exception is not caught here and leaves
        /// the method without writing the log.
        /// </summary>
        private async Task<DTOSyncIDs> GetAppointmentsIDFromAPIAsync()
        {
            string text_log = "Getting remote ids:" + Environment.NewLine;

            //Creamos los helpers necesarios
            List<DTOProvider> list_providers = null;
            using (DataBase db = createDataBaseConnection())
            {
                Providers phelper = new Providers(db);
                list_providers = await phelper.getActiveEndpointsLocal();
            }

            DTOSyncIDs list = new DTOSyncIDs();

            //Obtenemos los IDs disponibles en los proveedores online y añadimos los UID de los proveedores offline a la lista apropiada
            foreach (DTOProvider item in list_providers)
            {
                text_log += $"{item.Name}: ";

                WebServiceWebAPI ws = await WebServiceWebAPI.create(item.Endpoint, item.IdProvider, false);
                ws.Token = item.LastToken;
                ws.CreateNewTokenEvent = new WebServiceWebAPI.EventTaskString(async () =>
                {
                    using (DataBase db = createDataBaseConnection())
                    {
                        Users uhelper = new Users();
                        DTOUserRegistration user = await uhelper.getUserLocalAsync(true);

                        Providers phelper_local = new Providers(db);
                        return await phelper_local.forceUpdateTokenFromProvider(item, user.Identifier, user.User, user.Password);
                    }
                });

                //Revisar si proveedor está online
                bool is_online = await ws.isOnline(false);
                // isOnline decides whether this provider's IDs are fetched or the provider is
                // recorded as offline.
                if (is_online) 
                {
                    List<DTOAppointmentDate> appointments_by_provider = new List<DTOAppointmentDate>();

                    Stopwatch stopwatch = new Stopwatch();
                    stopwatch.Start();

                    try
                    {
                        //GET WORKORDERS LINKED WITH CLAIMS
                        appointments_by_provider.AddRange((await ws.getQuery<DTOAppointmentDate>(new DTOQuery()
                        {
                            Limit = 1000,
                            Start = 1,
                            Query = "workorderbyemploy",
                            LiteIfAvailable = true,
                            NotLinkWithClaims = false,
                            Filters = new DTOQueryFilter[] {
                                new DTOQueryFilter<int>() { Filter = "status", Type="equal", Value = 1},
                                new DTOQueryFilter<int>() { Filter = "pgamobilestatus", Type="less than", Value = 3},
                                new DTOQueryFilter<int>() { Filter = "pendingfinalizeinpgawebcol", Type="equal", Value = 0}
                            },
                            Fields = new string[] {
                            "idmasterdetail", //DTOAppointmentDate
                            "idclaim", //DTOAppointmentDate
                            "pgamobilestatus", //DTOAppointmentDate (android)
                            "hour", //DTOAppointmentDate (api)
                            "appointmentdate" //DTOAppointmentDate (api)
                            }
                        }
                        )).response.WorkorderByEmploy);

                        // stopwatch is not restarted between the two queries, so each logged
                        // figure is cumulative. Example: 300 ms after the first query and 700 ms
                        // after the second means the second took about 400 ms.
                        text_log += $"Query linked with claims: {stopwatch.ElapsedMilliseconds.ToString()} ms ";

                        //GET ONLY WORKORDRES (WITHOUT CLAIMS LINKED)
                        if (item.APIVersion >= Parameters.MINOR_API_VERSION_FOR_GET_NOT_CLAIMS_WORKORDERS)
                        {
                            appointments_by_provider.AddRange((await ws.getQuery<DTOAppointmentDate>(new DTOQuery()
                            {
                                Limit = 1000,
                                Start = 1,
                                Query = "workorderbyemploy",
                                LiteIfAvailable = true,
                                NotLinkWithClaims = true,
                                Filters = new DTOQueryFilter[] {
                                    new DTOQueryFilter<int>() { Filter = "status", Type="equal", Value = 1},
                                    new DTOQueryFilter<int>() { Filter = "pgamobilestatus", Type="less than", Value = 3},
                                    new DTOQueryFilter<int>() { Filter = "pendingfinalizeinpgawebcol", Type="equal", Value = 0}
                                },
                                Fields = new string[] {
                                        "idmasterdetail", //DTOAppointmentDate
                                        "idclaim", //DTOAppointmentDate
                                        "pgamobilestatus", //DTOAppointmentDate (android)
                                        "hour", //DTOAppointmentDate (api)
                                        "appointmentdate" //DTOAppointmentDate (api)
                                }
                            }
                            )).response.WorkorderByEmploy);

                            text_log += $"Query NOT linked with claims: {stopwatch.ElapsedMilliseconds.ToString()} ms ";
                        }
                    }
                    finally
                    {
                        stopwatch.Stop();
                    }

                    text_log += $" Total: {stopwatch.ElapsedMilliseconds.ToString()} ms{Environment.NewLine}";

                    // Each row is stamped with this provider's UID, which SynchronizeAsync uses to
                    // split the combined list per provider.
                    foreach (DTOAppointmentDate item_app in appointments_by_provider)
                    {
                        item_app.UIDProvider = item.Uid;
                    }

                    list.IDsAvailables.AddRange(appointments_by_provider);
                }
                else
                {
                    text_log += $"Not online{Environment.NewLine}";
                    list.UIDsNotOnLine.Add(item.Uid);
                }
            }

            await Log.WriteAsync(ETypeLog.INFO, GetType().Name, text_log.Trim(), true);

            return list;
        }

        /// <summary>
        /// Downloads the image a message detail refers to, by its ExternalID, as base64 from the
        /// provider's documents query, writes it to the image directory under the image's name and
        /// marks the detail as locally copied. An empty result leaves d unchanged. Errors propagate
        /// to the caller, while the finally block still logs the outcome and elapsed time.
        /// </summary>
        internal async Task DownloadImageFromAPIAsync(DTOAppointmentDetail d)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            string log = "";

            try
            {
                List<DTODocument> documents = null;
                DTOAppointmentDetailImage img = d.ValueDetailImage;

                using (DataBase db = createDataBaseConnection())
                {
                    Appointments ahelper = new Appointments(db);
                    // The appointment that d.RefAppointment points to gives the provider UID,
                    // which selects the endpoint and token.
                    var appointment = await ahelper.getLocalAsync(d.RefAppointment, true);

                    Providers phelper = new Providers(db);
                    DTOProvider provider = await phelper.getByUID(appointment.UIDProvider);

                    log = "[FetchV3.Image] Provider: " + provider.Name;

                    WebServiceWebAPI webService = await WebServiceWebAPI.create(provider.Endpoint, provider.IdProvider, false);
                    webService.Token = provider.LastToken;
                    webService.CreateNewTokenEvent = new WebServiceWebAPI.EventTaskString(async () =>
                    {
                        Users uhelper = new Users(db);
                        DTOUserRegistration user = await uhelper.getUserLocalAsync(true);
                        return await phelper.forceUpdateTokenFromProvider(provider, user.Identifier, user.User, user.Password);
                    });

                    DTOQuery query = new DTOQuery();
                    query.Fields = new string[] { "id", "base64" };
                    // The query is filtered on the image's ExternalID and asks only for the id and
                    // base64 columns.
                    query.Filters = new DTOQueryFilter[] { new DTOQueryFilter<int>() { Filter = "id", Type = "equal", Value = img.ExternalID } };
                    query.Query = "documents";

                    documents = (await webService.getQuery<DTODocument>(query)).response.Documents;
                }

                if (documents.Count() > 0)
                {
                    var document = documents[0];

                    es.talsaro.pgamobile.v2.dataaccess.Path path_func = new es.talsaro.pgamobile.v2.dataaccess.Path();

                    // Target file is the image directory path joined directly with the image name;
                    // WriteAllBytes overwrites an existing file of that name.
                    string path = path_func.ImagePath + img.Name;

                    // A blank base64 value and the value "0" are both logged as not downloadable,
                    // and d is left unchanged.
                    if (!String.IsNullOrWhiteSpace(document.Base64))
                    {
                        if (document.Base64 != "0")
                        {
                            // Convert.FromBase64String throws FormatException on invalid input,
                            // which reaches the caller after the finally log.
                            byte[] decoded_img = Convert.FromBase64String(document.Base64);

                            // Writes are serialized across all instances, and the semaphore is
                            // released even if the write throws.
                            await SemaphoreFileWriter.WaitAsync();

                            try
                            {
                                File.WriteAllBytes(path, decoded_img);
                            }
                            finally
                            {
                                SemaphoreFileWriter.Release();
                            }


                            // LocalCopy is set and ObjectValue reassigned before the detail is
                            // saved on a new connection and acceptTransaction is called on it.
                            d.LocalCopy = true;

                            d.ObjectValue = img;

                            using (DataBase db = createDataBaseConnection())
                            {
                                await db.Statement.updateAsync(d, true);

                                db.acceptTransaction();
                            }

                            // Raises a change notification for MessageString so views bound to the
                            // detail re-read it.
                            d.NotifyPropertyChanged("MessageString");

                            log += " Downloaded document with ID: " + img.ExternalID.ToString();
                        }
                        else
                        {
                            log += " Cant download document with ID: " + img.ExternalID.ToString();
                        }
                    }
                    else
                    {
                        log += " Cant download document with ID: " + img.ExternalID.ToString();
                    }
                }
            }
            finally
            {
                stopwatch.Stop();
                
                await Log.WriteAsync(ETypeLog.INFO, GetType().Name, log + " Total elapsed: " + stopwatch.ElapsedMilliseconds.ToString() + " ms", true);
            }
        }

        /// <summary>
        /// Builds one appointment from the API by its remote ID. It first queries claim-linked
        /// appointments with FieldsClaim; if none matches and the provider's API version allows it,
        /// it queries unlinked ones with FieldsNotClaim, returning null when neither finds the ID.
        /// Only the first row is used. Unless only_header is set, messages, third parties and firm
        /// data are fetched concurrently and merged in; the finally block logs the outcome and
        /// elapsed time even on failure.
        /// </summary>
        private async Task<DTOAppointment> GetAppointmentFromAPIAsync(int idremote, string uidprovider, bool only_header = false)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            string log = "[FetchV3.Appointment]";

            try
            {
                DTOProvider provider = null;

                using (DataBase db = createDataBaseConnection())
                {
                    Providers phelper = new Providers(db);
                    provider = await phelper.getByUID(uidprovider);
                }

                log += $" Provider: {provider.Name}";

                DTOAppointment new_appointment = null;

                WebServiceWebAPI ws = await WebServiceWebAPI.create(provider.Endpoint, provider.IdProvider, false);
                ws.Token = provider.LastToken;
                ws.CreateNewTokenEvent = new WebServiceWebAPI.EventTaskString(async () =>
                {
                    using (DataBase db = createDataBaseConnection())
                    {
                        Users uhelper = new Users();
                        DTOUserRegistration user = await uhelper.getUserLocalAsync(true);

                        Providers phelper_local = new Providers(db);
                        return await phelper_local.forceUpdateTokenFromProvider(provider, user.Identifier, user.User, user.Password);
                    }
                });

                //Nueva consulta
                //GET WORKORDERS LINKED WITH CLAIMS
                var response = await ws.getQuery<DTOAppointment>(new DTOQuery()
                {
                    Limit = 1000,
                    Start = 1,
                    Query = "workorderbyemploy",
                    NotLinkWithClaims = false,
                    LinkWithClients = true,
                    Filters = new DTOQueryFilter[] {
                        new DTOQueryFilter<int>() { Filter = "idmasterdetail", Type="equal", Value = idremote },
                        new DTOQueryFilter<int>() { Filter = "pendingfinalizeinpgawebcol", Type="equal", Value = 0}
                    },
                    Fields = FieldsClaim
                }
                );

                if(response.response.WorkorderByEmploy.Count == 0)
                {
                    if (provider.APIVersion >= Parameters.MINOR_API_VERSION_FOR_GET_NOT_CLAIMS_WORKORDERS)
                    {
                        // Fallback for appointments without a claim, only from
                        // MINOR_API_VERSION_FOR_GET_NOT_CLAIMS_WORKORDERS; on older APIs an ID
                        // missing from the claim-linked query yields null.
                        response = await ws.getQuery<DTOAppointment>(new DTOQuery()
                        {
                            Limit = 1000,
                            Start = 1,
                            Query = "workorderbyemploy",
                            NotLinkWithClaims = true,
                            LinkWithClients = true,
                            Filters = new DTOQueryFilter[] {
                                new DTOQueryFilter<int>() { Filter = "idmasterdetail", Type="equal", Value = idremote },
                                new DTOQueryFilter<int>() { Filter = "pendingfinalizeinpgawebcol", Type="equal", Value = 0 }
                            },
                            Fields = FieldsNotClaim
                        }
                        );

                        if (response.response.WorkorderByEmploy.Count > 0)
                        {
                            new_appointment = response.response.WorkorderByEmploy[0];
                        }
                        else
                        {
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    new_appointment = response.response.WorkorderByEmploy[0];
                }

                // The result carries the provider UID, since callers store and look up
                // appointments by IDRemote and provider together.
                new_appointment.UIDProvider = provider.Uid;

                int linenumber = 0;
                new_appointment.Phones = new List<DTOPhone>();
                if (!String.IsNullOrWhiteSpace(new_appointment.Tel1Aux))
                {
                    new_appointment.Phones.Add(new DTOPhone()
                    {
                        LineNumber = linenumber++,
                        Number = new_appointment.Tel1Aux
                    });
                }

                if (!String.IsNullOrWhiteSpace(new_appointment.Tel2Aux))
                {
                    new_appointment.Phones.Add(new DTOPhone()
                    {
                        LineNumber = linenumber++,
                        Number = new_appointment.Tel2Aux
                    });
                }

                if (!String.IsNullOrWhiteSpace(new_appointment.Tel3Aux))
                {
                    new_appointment.Phones.Add(new DTOPhone()
                    {
                        LineNumber = linenumber++,
                        Number = new_appointment.Tel3Aux
                    });
                }

                if (!String.IsNullOrWhiteSpace(new_appointment.TelFaxAux))
                {
                    new_appointment.Phones.Add(new DTOPhone()
                    {
                        LineNumber = linenumber++,
                        Number = new_appointment.TelFaxAux
                    });
                }

                log += $" Appointment: {new_appointment.Address} Only header: {only_header.ToString()}";

                if (!only_header)
                {
                    // Each request is started through Task.Factory.StartNew with an async lambda;
                    // awaiting the returned outer task waits only until the lambda reaches its
                    // first await, so the messages, thirds and firm requests run concurrently.
                    // Results and exceptions travel back through TaskCompletionSource objects and
                    // surface when their Task is awaited below.
                    var detailTask = new TaskCompletionSource<DTOResponse<List<DTOAppointmentDetail>>>();
                    await Task.Factory.StartNew(async () =>
                    {
                        try
                        {
                            var messages = await ws.getMessages(new_appointment.IDRemote);
                            detailTask.SetResult(messages);
                        }
                        catch (Exception e)
                        {
                            detailTask.SetException(e);
                        }

                    });

                    TaskCompletionSource<DTOResponse<DTOResponseGetQuery<DTOResponseThird>>> thirdTask = null;
                    // Third parties are requested only for claim-linked appointments, IDClaim
                    // above 0, and from MINOR_API_VERSION_FOR_GET_THIRDS; otherwise thirdTask
                    // stays null and Thirds is not set here.
                    if (new_appointment.IDClaim > 0 && provider.APIVersion >= Parameters.MINOR_API_VERSION_FOR_GET_THIRDS)
                    {
                        thirdTask = new TaskCompletionSource<DTOResponse<DTOResponseGetQuery<DTOResponseThird>>>();

                        await Task.Factory.StartNew(async () =>
                        {
                            try
                            {
                                var query = await ws.getQuery<DTOResponseThird>(new DTOQuery()
                                {
                                    Fields = new string[] { "id", "name", "dni", "address", "postalcode", "province", "population", "phone1", "phone2", "phone3", "fax" },
                                    Filters = new DTOQueryFilter[] { new DTOQueryFilter<int>() { Filter = "idclaim", Type = "equal", Value = new_appointment.IDClaim } },
                                    Limit = 100,
                                    Start = 1,
                                    Query = "thirds"
                                });

                                thirdTask.SetResult(query);
                            }
                            catch (Exception e)
                            {
                                thirdTask.SetException(e);
                            }

                        });
                    }

                    // Firm lookup by the appointment's IDFirm, limited to one row.
                    var firmTask = new TaskCompletionSource<DTOResponse<DTOResponseGetQuery<DTOResponseFirm>>>();
                    await Task.Factory.StartNew(async () =>
                    {
                        try
                        {
                            var query = await ws.getQuery<DTOResponseFirm>(new DTOQuery()
                            {
                                Fields = new string[] { "id", "name", "dni", "address", "postalcode", "province", "population", "phone1", "phone2", "phone3", "fax" },
                                Filters = new DTOQueryFilter[] { new DTOQueryFilter<int>() { Filter = "id", Type = "equal", Value = new_appointment.IDFirm } },
                                Limit = 1,
                                Start = 1,
                                Query = "firms"
                            });

                            firmTask.SetResult(query);
                        }
                        catch (Exception e)
                        {
                            firmTask.SetException(e);
                        }

                    });

                    // A failure in any of the concurrent requests is rethrown here or on the
                    // awaits below and reaches the caller. A null message list becomes an empty
                    // one; otherwise messages are sorted by TemporaryMark.
                    var detail = (await detailTask.Task).response;
                    new_appointment._detail = (detail == null) ? new List<DTOAppointmentDetail>() : detail.OrderBy(reg => reg.TemporaryMark).ToList();
                    if (thirdTask != null) new_appointment.Thirds = (await thirdTask.Task).response.Thirds;
                    var firms = (await firmTask.Task).response.Firms;

                    // Firm fields are copied only when the firm query returned a row; otherwise
                    // they are not set here.
                    if (firms.Count > 0)
                    {
                        var f = firms[0];

                        new_appointment.FirmName = f.Name;
                        new_appointment.FirmAddress = f.Address;
                        new_appointment.FirmPopulation = f.Population;
                        new_appointment.FirmProvince = f.Province;
                        new_appointment.FirmPostalCode = f.PostalCode;
                        new_appointment.FirmIdentityCard = f.DNI;
                        new_appointment.FirmPhone1 = f.Phone1;
                        new_appointment.FirmPhone2 = f.Phone2;
                        new_appointment.FirmPhone3 = f.Phone3;
                        new_appointment.FirmFax = f.Fax;
                    }
                }
                else
                {
                    // Header-only result: the appointment gets an empty message list and no third
                    // or firm data.
                    new_appointment.Detail = new List<DTOAppointmentDetail>();
                }

                return new_appointment;
            }
            finally
            {
                stopwatch.Stop();
                
                await Log.WriteAsync(ETypeLog.INFO, GetType().Name, log + " Total elapsed: " + stopwatch.ElapsedMilliseconds.ToString() + " ms", true);
            }
        }
    }
}
