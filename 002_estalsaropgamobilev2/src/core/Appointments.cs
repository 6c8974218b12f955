/*
 * Stores appointments in the local database and reads them back, together with their phones,
 * detail entries, third-party responses and per-appointment notification counters. Write methods
 * open a connection through createDataBaseConnection(true) and call acceptTransaction only after
 * the steps they check have succeeded. Errors are logged and rethrown. modifyByIdRemoteLocalAsync
 * links the remote and local sides: it looks up a stored row by remote id and provider UID, then
 * either updates it through modifyLocalAsync or inserts it through insertLocalAsync.
 * sendReceiveStatusAsync reads the provider's endpoint and token locally and then reports a
 * work-order state to the web service.
 */
using es.talsaro.pgamobile.v2.core.dto;
using es.talsaro.pgamobile.v2.dataaccess;
using es.talsaro.utils.dataaccess;
using es.talsaro.utils.debug;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using static es.talsaro.pgamobile.v2.core.dto.DTOAppointmentDetailVehicle;

namespace es.talsaro.pgamobile.v2.core
{
    public partial class Appointments : Base
    {
        /// <summary>
        /// Hands the given DataBase to Base so handlers built inside another handler's work can
        /// share its connection; the public constructor passes null instead.
        /// </summary>
        internal Appointments(DataBase database = null) : base(database)
        {

        }
        public Appointments() : base(null)
        {

        }

        /// <summary>
        /// Builds a fixed sample appointment with one phone and five outgoing detail entries (three
        /// texts, a location and a vehicle), stores it through insertLocalAsync, and then sets the
        /// CreatedSample option. Any exception is swallowed and reported as false.
        /// </summary>
        internal async Task<Boolean> CreateAppointmentDemo()
        {
            try
            {
                // Create a new demonstration sample and inserted it to database.
                DateTime now = new DateTime(DateTime.Now.Ticks);
                // This location object becomes the ObjectValue of the Location detail entry below;
                // it is not stored on its own.
                DTOAppointmentDetailLocation loc = new DTOAppointmentDetailLocation() { CompleteAddress = "https://www.google.es/maps/place/Calle+Ficticia+1,+00000+Villaejemplo,+Provincia+Ejemplo", Name = "[DEMO] Calle Ficticia 1, Provincia Ejemplo" };

                DTOAppointment n = new DTOAppointment()
                {
                    Address = "[DEMO] Calle Ficticia",
                    Description = "[DEMO] Descripción de prueba generada al crear una nueva cita: Sustitución de cerradura por daños en el mecanismo.",
                    Name = "Cliente demostración",
                    Population = "Villaejemplo",
                    PostalCode = "00000",
                    Province = "Provincia Ejemplo",
                    ClaimCode = "Número demostración",
                    GuildDescription = "CERRAJERÍA",
                    FromDateTime = now,
                    ToDateTime = now.AddHours(1),
                    ProviderName = "[DEMO] Talsaro SL",
                    WorkOrderCode = "",
                    Phones = new List<DTOPhone>()
                    {
                        new DTOPhone(){ Number = "900 000 000" }
                    },
                    Detail = new List<DTOAppointmentDetail>()
                    {
                        new DTOAppointmentDetail()
                        {
                            // Every entry gets a TemporaryMark here, so insertLocalAsync keeps
                            // these marks instead of assigning its own, because it only replaces
                            // marks of zero or less.
                            Direction = EAppointmentDetailDirection.Out,
                            Type = EAppointmentDetailType.Text,
                            TemporaryMark = DateTime.Now.Ticks,
                            ObjectValue = "[DEMO] Esto es un mensaje de texto enviado desde la barra de abajo, la cual, indica 'Escribe un mensaje', luego puede pulsar al ícono del sobre para enviarlo."
                        },
                        new DTOAppointmentDetail()
                        {
                            Direction = EAppointmentDetailDirection.Out,
                            Type = EAppointmentDetailType.Text,
                            TemporaryMark = DateTime.Now.Ticks,
                            ObjectValue = "[DEMO] Puede enviar más datos además de mensajes de texto a la cita, como por ejemplo: fotos, dibujos, cambiar la fecha de la cita, entre otros, para ello, pulse abajo en el ícono + y elija la opción que desee."
                        },
                        new DTOAppointmentDetail()
                        {
                            Direction = EAppointmentDetailDirection.Out,
                            Type = EAppointmentDetailType.Text,
                            TemporaryMark = DateTime.Now.Ticks,
                            ObjectValue = "[DEMO] A continuación agregaremos otros tipos de envíos."
                        },
                        new DTOAppointmentDetail()
                        {    Direction = EAppointmentDetailDirection.Out,
                             Type = EAppointmentDetailType.Location,
                            DeliveryStatus= EDeliveryStatus.Sent,
                            ObjectValue = loc,
                            TemporaryMark = DateTime.Now.Ticks
                        },
                         new DTOAppointmentDetail()
                        {
                            Direction= EAppointmentDetailDirection.Out,
                            Type= EAppointmentDetailType.Vehicle,
                             TemporaryMark = DateTime.Now.Ticks,
                            ObjectValue = new DTOAppointmentDetailVehicle()
                            {
                                Vehicles = new List<DTOVehicle>() {
                                    new DTOVehicle(){ Description= "[DEMO] Mercedes-Benz Vito", Plate="AAA 0000" }
                                }
                            }
                        }
                    }
                };

                // insertLocalAsync assigns n.ID and commits only when the appointment row and all
                // its child rows were inserted, so the option below is touched only after a full
                // insert.
                if (await insertLocalAsync(n))
                {
                    // A separate connection is used because insertLocalAsync has already closed
                    // its own.
                    using (DataBase db = createDataBaseConnection(true))
                    {
                        using (Options hanlder = new Options(db))
                        {
                            hanlder.CreatedSample = false;
                        }
                    }
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                // Unlike the other methods here, failures do not propagate; the caller only sees
                // false.
                return false;
            }
        }

        /// <summary>
        /// Deletes an appointment created on the device (one with no provider UID), its image
        /// files, phones and detail rows. An appointment that came from a provider is refused with
        /// a logged exception.
        /// </summary>
        internal async Task<Boolean> DeleteLocalAsync(DTOAppointment pAppointment)
        {
            try
            {
                // A non-blank UIDProvider marks an appointment that belongs to a provider, and
                // those are never deleted here.
                if (String.IsNullOrWhiteSpace(pAppointment.UIDProvider))
                {
                    Boolean _result = false;
                    using (DataBase db = createDataBaseConnection(true))
                    {
                        // Borrado físico de imágenes
                        List<DTOAppointmentDetail> _details = await db.Statement.selectAsync<DTOAppointmentDetail>("ref_appointment = " + pAppointment.ID, "", null);
                        // The image files on disk are removed before the rows that point to them,
                        // because their paths are only reachable through ValueDetailImage.
                        foreach (DTOAppointmentDetail elem in _details.Where(reg => reg.Type == EAppointmentDetailType.Image))
                        {
                            System.IO.File.Delete(elem.ValueDetailImage.LocalPath);
                        }

                        // Children are removed before the appointment row. Each step overwrites
                        // _result, so the commit below depends on the appointment delete at the
                        // end.
                        _result = (await db.Statement.deleteAsync<DTOPhone>("ref_appointment = " + pAppointment.ID, null)) > 0;
                        _result = (await db.Statement.deleteAsync<DTOAppointmentDetail>("ref_appointment = " + pAppointment.ID, null)) > 0;
                        _result = await db.Statement.deleteAsync(pAppointment);
                        if (_result)
                        {
                            db.acceptTransaction();
                        }
                    }
                    return _result;
                }
                else
                {
                    // This exception is caught by the handler below, so this case is logged twice
                    // before it reaches the caller.
                    await Log.WriteAsync(ETypeLog.ERROR, TAG, "Has occurred in the function Appointments.DeleteLocalAsync al convert IDTOAPPOINTMENT", true);
                    throw new Exception("Has occurred in the function Appointments.DeleteLocalAsync al convert IDTOAPPOINTMENT");
                }
            }
            catch (Exception ex)
            {
                await Log.WriteAsync(ETypeLog.ERROR, TAG, "The following error has occurred in the function Appointments.DeleteLocalAsync: " + ex.Message, true);
                throw;
            }
        }

        /// <summary>
        /// Reads the provider record and its stored token for the appointment's UIDProvider, builds
        /// a web-service client for that provider's endpoint, and sends a work-order state for the
        /// appointment's remote id.
        /// </summary>
        internal async Task sendReceiveStatusAsync(DTOAppointmentBase p_datos)
        {
            DTOProvider _pdata = null;
            String aux_token;
            using (DataBase db = createDataBaseConnection(true))
            {
                Providers handlerp = new Providers(db);
                DTOProvider _pdatalocal = await handlerp.getByUID(p_datos.UIDProvider);
                _pdata = _pdatalocal;
                aux_token = await handlerp.getTokenFromUidProvider(p_datos.UIDProvider);
                // The transaction is accepted even though this block only reads, so the connection
                // ends in the same way as the write paths.
                db.acceptTransaction();
            }
            // _pdata comes from the lookup above; the provider must exist locally or this
            // dereference fails.
            WebServiceWebAPI ws = await WebServiceWebAPI.create(_pdata.Endpoint, _pdata.IdProvider, true);
            // The client calls this callback when it needs a fresh token. It re-reads the
            // provider, which updates the captured _pdata, and forces a token refresh with the
            // stored user's identifier, user name and password.
            ws.CreateNewTokenEvent = async delegate ()
            {
                using (DataBase db = createDataBaseConnection(true))
                {
                    try
                    {
                        Providers handlerp = new Providers(db);
                        _pdata = await handlerp.getByUID(p_datos.UIDProvider);
                        Users handlerusers = new Users(db);
                        DTOUserRegistration user = await handlerusers.getUserLocalAsync(true);
                        return await handlerp.forceUpdateTokenFromProvider(_pdata, user.Identifier, user.User, user.Password);
                    }
                    finally
                    {
                        // The accept runs in finally, so the connection is committed even when the
                        // token refresh throws.
                        db.acceptTransaction();
                    }
                }
            };
            // The stored token is set after the callback is installed, so the callback is in place
            // before the first request.
            ws.Token = aux_token;
            await ws.setWorkOrderState(new DTOWorkOrderState
            {
                IDMasterDetail = p_datos.IDRemote,
                PGAMobileStatus = 2,
            });
        }

        /// <summary>
        /// Inserts the appointment and then its phones, detail entries and optional Thirds, all
        /// under one connection. It commits only when every insert reported success.
        /// </summary>
        internal async Task<Boolean> insertLocalAsync(DTOAppointment p_datos)
        {
            try
            {
                // Phones get LineNumber values in list order: with three phones they get 0, 1 and
                // 2.
                Int32 line = 0;
                Boolean _result = false;
                using (DataBase db = createDataBaseConnection(true))
                {
                    Boolean _r;
                    // Children are written only if the appointment row was inserted, because they
                    // need its new ID from lastID.
                    if (_result = _r = await db.Statement.insertAsync(p_datos))
                    {
                        p_datos.ID = db.Statement.lastID;
                        foreach (DTOPhone p in p_datos.Phones)
                        {
                            p.RefAppointment = p_datos.ID;
                            p.LineNumber = line++;
                            _r = await db.Statement.insertAsync(p);
                            // A failed child insert clears _result but the loop continues; the
                            // missing commit is what keeps the partial rows from being accepted.
                            _result &= _r;
                        }
                        foreach (DTOAppointmentDetail p in p_datos.Detail)
                        {
                            p.RefAppointment = p_datos.ID;
                            // Marks of zero or less are treated as unset and replaced with the
                            // current ticks.
                            if (p.TemporaryMark <= 0)
                            {
                                p.TemporaryMark = DateTime.Now.Ticks;
                            }
                            _r = await db.Statement.insertAsync(p);
                            _result &= _r;
                        }
                        // Thirds may be null and is skipped, but Phones and Detail are enumerated
                        // without a check and must not be null.
                        if (p_datos.Thirds != null)
                        {
                            foreach (DTOResponseThird r in p_datos.Thirds)
                            {
                                r.RefAppointment = p_datos.ID;
                                _r = await db.Statement.insertAsync(r);
                                _result &= _r;
                            }
                        }

                        // For a local appointment the ID is copied into IDRemote and UIDProvider
                        // becomes an empty string. This lets the idremote and uid_provider lookups
                        // find it as well. The result of this update is not part of _result.
                        if (String.IsNullOrWhiteSpace(p_datos.UIDProvider))
                        {
                            p_datos.IDRemote = p_datos.ID;
                            p_datos.UIDProvider = "";
                            await db.Statement.updateAsync(objSource: p_datos, throwchanges: true);
                        }

                        if (_result)
                        {
                            db.acceptTransaction();
                        }
                    }
                }
                // Returns false without touching any child rows when the appointment row itself
                // was not inserted.
                return _result;
            }
            catch (Exception ex)
            {
                await Log.WriteAsync(ETypeLog.ERROR, GetType().Name, "The following error has occurred in the function Appointments.insertLocalAsync: " + ex.Message, true);
                throw;
            }
        }

        /// <summary>
        /// Returns null when no row has this id. Otherwise it loads the detail entries and phones
        /// unless without_details is set.
        /// </summary>
        internal async Task<DTOAppointment> getLocalAsync(Int32 id, Boolean without_details = false)
        {
            try
            {
                DTOAppointment dataresult;
                using (DataBase db = createDataBaseConnection(false))
                {
                    dataresult = await db.Statement.selectFirstIfExistsAsync<DTOAppointment>(" AND id = " + id, "", null);
                    if (!without_details && dataresult != null)
                    {
                        // The backing field _detail is assigned directly rather than through the
                        // Detail property.
                        dataresult._detail = await db.Statement.selectAsync<DTOAppointmentDetail>(" AND ref_appointment = " + id, "", null);
                        dataresult.Phones = await db.Statement.selectAsync<DTOPhone>(" AND ref_appointment = " + id, "", null);
                    }
                }
                return dataresult;
            }
            catch (Exception ex)
            {
                await Log.WriteAsync(ETypeLog.ERROR, GetType().Name, "The following error has occurred in the function Appointments.getLocalAsync: " + ex.Message, true);
                throw;
            }
        }

        /// <summary>
        /// Only the provider UID is passed as a parameter; the remote id and the status are
        /// integers concatenated into the filter. By default only InProgress rows match.
        /// </summary>
        internal async Task<Int32> getIDByIDRemote(Int32 idremote, String uid, Boolean onlyinprogress = true)
        {
            try
            {
                using (DataBase db = createDataBaseConnection(false))
                {
                    String where = "idremote = " + idremote + " AND uid_provider = @uid";
                    if (onlyinprogress)
                    {
                        where += " AND status = " + (Int32)EAppointmentState.InProgress;
                    }
                    // getByIdRemote treats Int32.MinValue from this call as "not found", so
                    // callers should check for that value.
                    return await db.Statement.getIDAsync<DTOAppointment>(where, new List<StatementParameter>() { new StatementParameter("@uid", ParamType.PARAM_STRING, uid) });
                }
            }
            catch (Exception ex)
            {
                await Log.WriteAsync(ETypeLog.ERROR, GetType().Name, "The following error has occurred in the function Appointments.getIDByIDRemote: " + ex.Message, true);
                throw;
            }
        }

        /// <summary>
        /// Upserts by remote id: it looks for stored rows with the same IDRemote, provider UID and
        /// status, ordered newest first.
        /// </summary>
        internal async Task<DTOAppointment> modifyByIdRemoteLocalAsync(DTOAppointment appo, EAppointmentState status = EAppointmentState.InProgress, int position = 0)
        {
            try
            {
                DTOAppointmentBase actual = null;
                using (DataBase db = createDataBaseConnection(false))
                {
                    List<DTOAppointmentBase> lappo = null;
                    lappo = await db.Statement.selectAsync<DTOAppointmentBase>("idremote = " + appo.IDRemote + " AND uid_provider = @uid AND status = " + ((int)status).ToString(), "id DESC", new List<StatementParameter>() { new StatementParameter("@uid", ParamType.PARAM_STRING, appo.UIDProvider) });
                    if (lappo != null && lappo.Count > 0)
                    {
                        // position indexes the matches ordered by id descending, so the default 0
                        // picks the most recently inserted row.
                        actual = lappo[position];
                    }
                }
                if (actual != null)
                {
                    // The incoming object takes the local ID of the matched row, and its children
                    // are repointed to it, so modifyLocalAsync updates that row and its children
                    // instead of creating new ones.
                    appo.ID = actual.ID;
                    foreach (DTOPhone p in appo.Phones)
                    {
                        p.RefAppointment = appo.ID;
                    }
                    foreach (DTOAppointmentDetail p in appo._detail)
                    {
                        p.RefAppointment = appo.ID;
                    }
                    await modifyLocalAsync(appo);
                }
                else
                {
                    // With no match, the appointment is inserted, and insertLocalAsync sets
                    // appo.ID on success. The Boolean results of both branches are discarded.
                    await insertLocalAsync(appo);
                }
                return appo;
            }
            catch (Exception ex)
            {
                await Log.WriteAsync(ETypeLog.ERROR, GetType().Name, "The following error has occurred in the function Appointments.modifyByIdRemoteLocalAsync: " + ex.Message, true);
                throw;
            }
        }

        /// <summary>
        /// Unlike getIDByIDRemote, this lookup has no status filter, so it also finds appointments
        /// that are not InProgress.
        /// </summary>
        internal async Task<DTOAppointment> getByIdRemote(Int32 id, String uid)
        {
            try
            {
                DTOAppointment _r = null;
                // A DataBase is opened directly instead of through createDataBaseConnection, and
                // is handed to a new Appointments instance for the detail load.
                using (DataBase db = new DataBase(false))
                {
                    Int32 aux = await db.Statement.getIDAsync<DTOAppointment>("idremote = " + id + " AND uid_provider = @u", new List<StatementParameter>() { new StatementParameter("@u", ParamType.PARAM_STRING, uid) });
                    if (aux != Int32.MinValue)
                    {
                        Appointments appo = new Appointments(db);
                        _r = await appo.getLocalAsync(id: aux, without_details: false);
                    }
                }
                return _r;
            }
            catch (Exception ex)
            {
                await Log.WriteAsync(ETypeLog.ERROR, GetType().Name, "The following error has occurred in the function Appointments.getByIdRemote: " + ex.Message, true);
                throw;
            }
        }

        /// <summary>
        /// When the appointment is InProgress, its notification counters are reset to zero;
        /// otherwise they are deleted. Each counter matches on the appointment's remote id and
        /// provider UID.
        /// </summary>
        internal async Task<Boolean> deleteNotificationsCountAsync(DTOAppointment a)
        {
            // Starts as true, so an empty result list still commits and returns true.
            Boolean _result = true;
            try
            {
                using (DataBase db = createDataBaseConnection(true))
                {
                    List<DTONotification> lresults = await db.Statement.selectAsync<DTONotification>("     id_remote = " + a.IDRemote + " AND uid_provider = @uid", null, new List<StatementParameter>() { new StatementParameter("@uid", ParamType.PARAM_STRING, a.UIDProvider) });
                    if (lresults != null)
                    {
                        if ((Int32)a.LocalStatus == (Int32)EAppointmentState.InProgress)
                        {
                            foreach (DTONotification n in lresults)
                            {
                                n.Count = 0;
                                _result &= await db.Statement.updateAsync(n, true);
                            }
                        }
                        else
                        {
                            foreach (DTONotification n in lresults)
                            {
                                _result &= await db.Statement.deleteAsync(n);
                            }
                        }
                        if (_result)
                        {
                            db.acceptTransaction();
                        }
                        // The refresh message is sent whenever the query returned a list, even if
                        // an update or delete failed and nothing was committed.
                        MessagingCenter.Send<Parameters>(Parameters.get(), "refresh");
                    }
                }
            }
            catch (Exception ex)
            {
                await Log.WriteAsync(ETypeLog.ERROR, GetType().Name, "The following error has occurred in the function Appointments.deleteNotificationsCountAsync: " + ex.Message, true);
                throw;
            }

            return _result;
        }

        /// <summary>
        /// Adds n.Count to the stored counter for the same remote id, provider UID and type, or
        /// creates that counter. For example, a stored count of 3 plus an incoming 2 becomes 5.
        /// </summary>
        internal async Task<Boolean> incrementNotificationsCountAsync(DTONotification n)
        {
            try
            {
                // Counts of zero or less return false without opening the database.
                if (n.Count > 0)
                {
                    using (DataBase db = createDataBaseConnection(true))
                    {
                        DTONotification o = await db.Statement.selectFirstIfExistsAsync<DTONotification>(" id_remote = " + n.IDRemote + " AND uid_provider = @uid  AND type = " + ((Int32)n.Type), null, new List<StatementParameter>() { new StatementParameter("@uid", ParamType.PARAM_STRING, n.UIDPRovider) });
                        if (o == null)
                        {
                            // A new record is built from n's fields rather than inserting n
                            // itself, so n is left unchanged.
                            o = new DTONotification() { IDRemote = n.IDRemote, UIDPRovider = n.UIDPRovider, Count = n.Count, Type = n.Type };
                            Boolean _r1 = await db.Statement.insertAsync(o);
                            if (_r1)
                            {
                                db.acceptTransaction();
                            }
                            return _r1;
                        }
                        else
                        {
                            o.Count += n.Count;
                            Boolean _r2 = await db.Statement.updateAsync(o, true);
                            if (_r2)
                            {
                                db.acceptTransaction();
                            }
                            return _r2;
                        }
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                await Log.WriteAsync(ETypeLog.ERROR, GetType().Name, "The following error has occurred in the function Appointments.incrementNotificationsCountAsync: " + ex.Message, true);
                throw;
            }
        }

        /// <summary>
        /// Updates the appointment row and then brings its detail and phone tables in line with the
        /// in-memory lists. It commits unconditionally once all calls return, and reports failures
        /// by throwing.
        /// </summary>
        internal async Task<Boolean> modifyLocalAsync(DTOAppointment appo)
        {
            try
            {
                Int32 maxlinenumber = 0;
                using (DataBase db = createDataBaseConnection(true))
                {

                    await db.Statement.updateAsync(objSource: appo, throwchanges: true);
                    if (appo.Phones.Count > 0)
                    {
                        maxlinenumber = appo.Phones.Max(p => p.LineNumber);
                    }
                    foreach (DTOPhone p in appo.Phones)
                    {
                        if (p.LineNumber == -1)
                        {
                            p.LineNumber = ++maxlinenumber;
                            p.RefAppointment = appo.ID;
                        }
                    }
                    foreach (DTOAppointmentDetail p in appo.Detail)
                    {
                        // Only an exact 0 counts as unset here, while insertLocalAsync also
                        // replaces negative marks.
                        if (p.TemporaryMark == 0)
                        {
                            p.TemporaryMark = DateTime.Now.Ticks;
                            // The short pause spaces out consecutive DateTime.Now readings, so new
                            // entries in one pass are less likely to share a mark.
                            System.Threading.Thread.Sleep(10);
                        }
                        p.RefAppointment = appo.ID;
                    }

                    // An empty list deletes every stored detail row of the appointment, because
                    // synchronizeListAsync is only called with items. The phones below are handled
                    // the same way.
                    if (appo.Detail.Count > 0)
                        await db.Statement.synchronizeListAsync(tablename: "appointments_detail_ref_appointment_to_appoinments", items: appo.Detail, throwchanges: true);
                    else
                        await db.Statement.deleteAsync<DTOAppointmentDetail>(fwhere: "ref_appointment = " + appo.ID, fparams: null);


                    if (appo.Phones.Count > 0)
                        await db.Statement.synchronizeListAsync(tablename: "phones_ref_appointment_to_appoinments", items: appo.Phones, throwchanges: true);
                    else
                        await db.Statement.deleteAsync<DTOPhone>(fwhere: "ref_appointment = " + appo.ID, fparams: null);

                    db.acceptTransaction();
                }
                return true;
            }
            catch (Exception ex)
            {
                await Log.WriteAsync(ETypeLog.ERROR, GetType().Name, "The following error has occurred in the function Appointments.modifyLocalAsync: " + ex.Message, true);
                throw;
            }
        }

        /// <summary>
        /// Shortcut for the InProgress appointments of one provider.
        /// </summary>
        internal async Task<List<DTOAppointment>> getOpenAppointmentsByUIDLocal(String uid) => await getAppointmentsByUIDLocal(uid);

        /// <summary>
        /// The log message in the handler names the wrapper method, so errors from either entry
        /// point are reported under that name.
        /// </summary>
        internal async Task<List<DTOAppointment>> getAppointmentsByUIDLocal(String uid, EAppointmentState s = EAppointmentState.InProgress)
        {
            try
            {
                using (DataBase db = createDataBaseConnection(false))
                {
                    return await db.Statement.selectAsync<DTOAppointment>("uid_provider = @uid AND status = " + ((Int32)s).ToString(), "", new List<StatementParameter>() { new StatementParameter("@uid", ParamType.PARAM_STRING, uid) });
                }
            }
            catch (Exception ex)
            {
                await Log.WriteAsync(ETypeLog.ERROR, GetType().Name, "The following error has occurred in the function Appointments.getOpenAppointmentsByUIDLocal: " + ex.Message, true);
                throw;
            }
        }

        /// <summary>
        /// Same status filter as above but across all providers.
        /// </summary>
        internal async Task<List<DTOAppointment>> getOpenAppointments(EAppointmentState s = EAppointmentState.InProgress)
        {
            try
            {
                using (DataBase db = createDataBaseConnection(true))
                {
                    return await db.Statement.selectAsync<DTOAppointment>("status = " + ((Int32)s).ToString(), "", null);
                }
            }
            catch (Exception ex)
            {
                await Log.WriteAsync(ETypeLog.ERROR, GetType().Name, "The following error has occurred in the function Appointments.getOpenAppointments: " + ex.Message, true);
                throw;
            }
        }

        /// <summary>
        /// Maps the matching appointment rows onto DTOPendingDownload. This method has no
        /// try/catch, so errors reach the caller without being logged.
        /// </summary>
        internal async Task<List<DTOPendingDownload>> GetAllIDsFromAppointments(EAppointmentState state)
        {
            using (DataBase db = createDataBaseConnection(true))
            {
                return await db.Statement.selectAsync<DTOPendingDownload>("status = " + ((Int32)state).ToString(), "", null);
            }
        }
    }
}
