/*
 * Gathers appointments from the local database, filtered by status and by provider, and can then
 * fill in each one's messages, third parties and phones. It also talks to a provider's web API: it
 * uploads an image detail as a remote document, reads a master-detail record, and deletes or
 * inserts scale lines through a load, lock, modify and save sequence. Every database access opens
 * its own short-lived connection through createDataBaseConnection. Each web call first gets a
 * token on a connection that is accepted and disposed. It then sets a callback that
 * re-authenticates with the locally stored user registration.
 */
using es.talsaro.pgamobile.v2.core.dto;
using es.talsaro.pgamobile.v2.dataaccess;
using es.talsaro.pgamobile.v2.interfaces;
using es.talsaro.utils.dataaccess;
using es.talsaro.utils.debug;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace es.talsaro.pgamobile.v2.core
{
    public partial class Appointments : Base
    {
        /// <summary>
        /// Retorna una lista de las citas del sistema
        /// </summary>
        /// <returns>Lista de citas</returns>
        internal async Task<List<DTOAppointment>> GetAllAppointments(bool open = true, bool onlyAppointmentsLocal = false, bool load_detail_from_each_appointment = true)
        {
            // Results from up to three queries are appended here. A query that returns null is
            // skipped, so the method returns an empty list, never null, when nothing matches.
            List<DTOAppointment> list = new List<DTOAppointment>();
            // When onlyAppointmentsLocal is true, the provider-bound queries are skipped. Only
            // rows whose provider UID is the empty string are loaded below.
            if (!onlyAppointmentsLocal)
            {
                // Open appointments are fetched one select per active endpoint from
                // getActiveEndpointsLocal, so providers missing from that list contribute nothing.
                // Example: active providers A and B give two selects, with A's rows appended
                // before B's.
                if (open)
                {
                    using (DataBase db = createDataBaseConnection())
                    {
                        // The Providers helper reuses this same connection to read the active
                        // endpoints before the per-provider selects run.
                        Providers phelper = new Providers(db);
                        List<DTOProvider> lp = await phelper.getActiveEndpointsLocal();
                        foreach (DTOProvider p in lp)
                        {
                            List<DTOAppointment> lstmp = await db.Statement.selectAsync<DTOAppointment>(new StatementOptions
                            {
                                Filters = new List<Filter>() {
                                new Filter { Name = "DTOAppointmentStatus", Type = EFilterType.Equal, ObjectValue = EAppointmentState.InProgress },
                                new Filter { Name = "DTOAppointmentBaseUIDProvider", Type = EFilterType.Equal, ObjectValue = p.Uid }
                            }
                            });
                            if (lstmp != null)
                            {
                                list.AddRange(lstmp);
                            }
                        }
                    }
                }
                else
                {
                    using (DataBase db = createDataBaseConnection())
                    {
                        // With the Distinct filter type, this keeps rows whose status is not
                        // InProgress and whose provider UID is not empty. Unlike the open branch,
                        // it does not loop over active endpoints.
                        List<DTOAppointment> lstmp = await db.Statement.selectAsync<DTOAppointment>(new StatementOptions
                        {
                            Filters = new List<Filter>() {
                            new Filter { Name = "DTOAppointmentStatus", Type = EFilterType.Distinct, ObjectValue = EAppointmentState.InProgress },
                            new Filter { Name = "DTOAppointmentBaseUIDProvider", Type = EFilterType.Distinct, ObjectValue = "" }
                        }
                        });
                        if (lstmp != null)
                        {
                            list.AddRange(lstmp);
                        }
                    }
                }
            }
            // Cargamos las citas locales
            if (open)
            {
                // Local appointments are the rows with an empty provider UID. This query runs
                // whatever onlyAppointmentsLocal is, so local rows always come after any provider
                // rows in the list.
                using (DataBase db = createDataBaseConnection())
                {
                    List<DTOAppointment> lstmp = await db.Statement.selectAsync<DTOAppointment>(new StatementOptions
                    {
                        Filters = new List<Filter>() {
                            new Filter { Name = "DTOAppointmentStatus", Type = EFilterType.Equal, ObjectValue = EAppointmentState.InProgress },
                            new Filter { Name = "DTOAppointmentBaseUIDProvider", Type = EFilterType.Equal, ObjectValue = "" }
                        }
                    });
                    if (lstmp != null)
                    {
                        list.AddRange(lstmp);
                    }
                }
            }
            else
            {
                // This is the closed counterpart of the local query: status other than InProgress,
                // with an empty provider UID.
                using (DataBase db = createDataBaseConnection())
                {
                    List<DTOAppointment> lstmp = await db.Statement.selectAsync<DTOAppointment>(new StatementOptions
                    {
                        Filters = new List<Filter>() {
                            new Filter { Name = "DTOAppointmentStatus", Type = EFilterType.Distinct, ObjectValue = EAppointmentState.InProgress },
                            new Filter { Name = "DTOAppointmentBaseUIDProvider", Type = EFilterType.Equal, ObjectValue = "" }
                        }
                    });
                    if (lstmp != null)
                    {
                        list.AddRange(lstmp);
                    }
                }
            }
            // Details are loaded on a new connection through a new Appointments helper bound to
            // it. The three Complete calls fill in the same DTOAppointment objects in place, one
            // after another: messages, then thirds, then phones.
            if (load_detail_from_each_appointment)
            {
                using (DataBase db = createDataBaseConnection())
                {
                    Appointments ahelper = new Appointments(db);
                    await ahelper.CompleteMessagesFromAppointment(list);
                    await ahelper.CompleteThirdsFromAppointment(list);
                    await ahelper.CompletePhonesFromAppointment(list);
                }
            }
            // Notification status is refreshed even when details were not loaded and when the list
            // is empty.
            await updateNotificationStatusAsync(list);
            return list;
        }
        public async Task CompleteAppointment(DTOAppointment a)
        {
            // Wrapping the single appointment in a list lets it reuse the list-based Complete
            // helpers. The argument itself is filled in, and nothing is returned.
            List<DTOAppointment> list = new List<DTOAppointment> { a };

            using (DataBase db = createDataBaseConnection())
            {
                Appointments ahelper = new Appointments(db);
                await ahelper.CompleteMessagesFromAppointment(list);
                await ahelper.CompleteThirdsFromAppointment(list);
                await ahelper.CompletePhonesFromAppointment(list);
            }
        }
        internal async Task<DTOAppointment> getAppointmentDemo()
        {
            try
            {
                using (DataBase db = createDataBaseConnection())
                {
                    // Returns the first appointment whose provider_name equals a fixed demo name,
                    // passed as a parameter. Any exception during connection or query is swallowed
                    // and turned into null.
                    return await db.Statement.selectFirstIfExistsAsync<DTOAppointment>("provider_name = @pn", null, new List<StatementParameter> { new StatementParameter("@pn", ParamType.String, "[DEMO] Talsaro SL") });
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
        internal async Task<List<DTOAppointmentDetail>> getNotSentDetail(int id)
        {
            try
            {
                using (DataBase db = createDataBaseConnection(false))
                {
                    // The where clause is built from the integer id and the numeric values of the
                    // enums. Example: id 42 gives "ref_appointment = 42 AND delivery_status IN
                    // (Outbox, Error) AND direction = Out", with each enum written as its number.
                    // Only outgoing details that are still queued or that failed are returned.
                    return await db.Statement.selectAsync<DTOAppointmentDetail>(@"     ref_appointment = " + id.ToString() +
                                                                    @" AND delivery_status IN (" + ((int)EDeliveryStatus.Outbox).ToString() + @", " + ((int)EDeliveryStatus.Error).ToString() + @") AND direction = " + ((int)EAppointmentDetailDirection.Out).ToString()
                                                                    , "");
                }
            }
            catch (Exception e)
            {
                // The error is logged with the function name and then rethrown, so callers still
                // see the original exception.
                await Log.WriteAsync(ETypeLog.Error, GetType().Name, "The following error has occurred in the function Appointments.getNotSentDetail: " + e.Message);
                throw;
            }
        }

        /// <summary>
        /// Sends the message data to the web API.
        /// </summary>
        /// <exception cref="System.Exception">Sign type is not suported</exception>
        private async Task sendMessageImagetoAPI(IDTOAppointment a, DTOAppointmentDetail d)
        {
            try
            {
                // The path is only used to find the image file on disk when the detail holds no
                // inline Base64.
                dataaccess.Path path = new dataaccess.Path();
                DTOAppointmentDetailImage imgDetail = d.ValueDetailImage;
                // The remote document is built from the stored image's Base64, name and category,
                // against the appointment's IDRemote. IdRemoteClaim is 0 and Reduce is false.
                DTORequestAddDocument document = new DTORequestAddDocument
                {
                    Base64 = imgDetail.Base64,
                    Description = "Enviado desde PGA-Mobile",
                    IdRemoteClaim = 0,
                    IdRemote = a.IDRemote,
                    Filename = imgDetail.Name,
                    Reduce = false,
                    Category = imgDetail.Category
                };
                DTOAppointmentDetailImage imageDetail = d.ValueDetailImage;

                // When no inline Base64 is present, the file at ImagePath plus Name is read in
                // 8192-byte chunks into memory and then encoded. A missing file makes the
                // FileStream constructor throw, and that exception propagates before any network
                // call.
                if (string.IsNullOrWhiteSpace(document.Base64))
                {
                    using (FileStream inputStream = new FileStream(path.ImagePath + imgDetail.Name, FileMode.Open))
                    {
                        byte[] buffer = new byte[8192];
                        int bytesRead;
                        using (MemoryStream ms = new MemoryStream())
                        {
                            // Read returns 0 only at the end of the stream, which ends the loop. A
                            // short read just writes fewer bytes.
                            while ((bytesRead = inputStream.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                ms.Write(buffer, 0, bytesRead);
                            }
                            document.Base64 = System.Convert.ToBase64String(ms.ToArray());
                        }
                    }
                }

                // Photo maps to Photography and Sketch to Canvas. Any EImageType other than Photo,
                // Sketch and Sign leaves document.Type at whatever default it had.
                switch (imageDetail.Type)
                {
                    case EImageType.Photo:
                        document.Type = ERemoteDocumentType.Photography;
                        break;
                    case EImageType.Sketch:
                        document.Type = ERemoteDocumentType.Canvas;
                        break;
                    case EImageType.Sign:
                        // Insured, owner, occupant and injured signatures all upload as
                        // InsuredSign. Agent uploads as AgentSign and operator as Photography. Any
                        // other sign type throws before the token is requested.
                        if (imageDetail.SignType == ESignType.Insured || imageDetail.SignType == ESignType.Owner || imageDetail.SignType == ESignType.Occupant || imageDetail.SignType == ESignType.Injured)
                        {
                            document.Type = ERemoteDocumentType.InsuredSign;
                        }
                        else if (imageDetail.SignType == ESignType.Agent)
                        {
                            document.Type = ERemoteDocumentType.AgentSign;
                        }
                        else if (imageDetail.SignType == ESignType.Operator)
                        {
                            document.Type = ERemoteDocumentType.Photography;
                        }
                        else
                        {
                            throw new Exception("Sign type is not suported");
                        }
                        break;
                }

                // The token is obtained on its own connection, which is accepted and disposed
                // right away. wsTmp outlives that connection, so the refresh callback below must
                // open a fresh one.
                WebServiceWebAPI wsTmp = null;
                using (DataBase db = createDataBaseConnection())
                {
                    wsTmp = await WebServiceWebAPI.createAndGetToken(db, a.UIDProvider);
                    db.acceptTransaction();
                }
                // When wsTmp invokes this callback, it loads the appointment's provider and the
                // local user registration. It then forces a token update with that registration's
                // identifier, user and password. acceptTransaction sits in finally, so it runs
                // even if the refresh throws.
                wsTmp.CreateNewTokenEvent = async delegate
                {
                    using (DataBase db = createDataBaseConnection())
                    {
                        try
                        {
                            Providers phelper = new Providers(db);
                            DTOProvider prov = await phelper.getByUID(a.UIDProvider);
                            Users uhelper = new Users(db);
                            DTOUserRegistration ur = await uhelper.getUserLocalAsync(true);
                            return await phelper.forceUpdateTokenFromProvider(prov, ur.Identifier, ur.User, ur.Password);
                        }
                        finally
                        {
                            db.acceptTransaction();
                        }
                    }
                };

                DTOResponse<int> response_attach = await wsTmp.addDocument(document);
                // A response of 0 counts as a failed upload and throws. Any other value is the
                // remote id of the document.
                if (response_attach.response == 0)
                {
                    throw new Exception("The attachment could not be delivered");
                }
                else
                {
                    // After a successful upload the Base64 payload is dropped and the remote id is
                    // kept as ExternalID. The image object is assigned back to d.ObjectValue. d is
                    // only changed in memory here and is not written to the database.
                    imgDetail.Base64 = null;
                    imgDetail.ExternalID = response_attach.response;
                    d.ObjectValue = imgDetail;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Gets the master detail.
        /// </summary>
        internal async Task<DTOMasterDetail> getMasterDetailAsync(IDTOAppointment a)
        {
            try
            {
                DTOMasterDetail md = null;

                // An appointment without a provider UID, such as a local one, gets null back
                // without any remote call.
                if (!string.IsNullOrWhiteSpace(a.UIDProvider))
                {
                    WebServiceWebAPI wsTmp = null;
                    using (DataBase db = createDataBaseConnection())
                    {
                        wsTmp = await WebServiceWebAPI.createAndGetToken(db, a.UIDProvider);
                        db.acceptTransaction();
                    }
                    wsTmp.CreateNewTokenEvent = async delegate
                    {
                        using (DataBase db = createDataBaseConnection())
                        {
                            try
                            {
                                Providers phelper = new Providers(db);
                                DTOProvider prov = await phelper.getByUID(a.UIDProvider);
                                Users uhelper = new Users(db);
                                DTOUserRegistration ur = await uhelper.getUserLocalAsync(true);
                                return await phelper.forceUpdateTokenFromProvider(prov, ur.Identifier, ur.User, ur.Password);
                            }
                            finally
                            {
                                db.acceptTransaction();
                            }
                        }
                    };
                    // The record is requested with the Add operation code. If the response or its
                    // inner object is null, the resulting exception reaches the catch below, where
                    // it is logged and rethrown.
                    DTOResponse<DTOResponseMasterDetail> response = await wsTmp.getMasterDetail(a.IDRemote, (int)EOperation.Add);
                    md = response.response.MasterDetail;
                }

                return md;
            }
            catch (Exception e)
            {
                await Log.WriteAsync(ETypeLog.Error, GetType().Name, "The following error has occurred in the function Appointments.getMasterDetailAsync: " + e.Message);
                throw;
            }
        }

        /// <summary>
        /// Removes one scale line from the remote master-detail record and returns the saved
        /// record. It returns null when the appointment has no provider UID or when the lock is
        /// refused.
        /// </summary>
        internal async Task<DTOMasterDetail> deleteScaleAsync(IDTOAppointment a, int posline)
        {
            try
            {
                DTOMasterDetail result = null;

                if (!string.IsNullOrWhiteSpace(a.UIDProvider))
                {
                    WebServiceWebAPI wsTmp = null;
                    using (DataBase db = createDataBaseConnection())
                    {
                        wsTmp = await WebServiceWebAPI.createAndGetToken(db, a.UIDProvider);
                        db.acceptTransaction();
                    }
                    wsTmp.CreateNewTokenEvent = async delegate
                    {
                        using (DataBase db = createDataBaseConnection())
                        {
                            try
                            {
                                Providers phelper = new Providers(db);
                                DTOProvider prov = await phelper.getByUID(a.UIDProvider);
                                Users uhelper = new Users(db);
                                DTOUserRegistration ur = await uhelper.getUserLocalAsync(true);
                                return await phelper.forceUpdateTokenFromProvider(prov, ur.Identifier, ur.User, ur.Password);
                            }
                            finally
                            {
                                db.acceptTransaction();
                            }
                        }
                    };

                    DTOResponse<DTOResponseMasterDetail> responseMasterDetail = await wsTmp.loadMasterDetail(a.IDRemote, (int)EOperation.Add);
                    // The temporary id of the loaded copy identifies that copy for the following
                    // lock, modify and save calls.
                    int idtmp = responseMasterDetail.response.TMPIDMasterDetail;
                    DTOResponse<Boolean> responseLock = await wsTmp.lockMasterDetail(idtmp);
                    // The line is only changed if the lock is granted. A refused lock skips modify
                    // and save and returns null, without an exception.
                    if (responseLock.response)
                    {
                        // detail_lines carries a single line made of a delete_line entry with no
                        // Value and the position to delete.
                        responseMasterDetail = await wsTmp.modifyMasterDetail(idtmp, new DTORequestValue[]
                        { new DTORequestValue<List<List<DTORequestValue>>>{ Name = "detail_lines", Value = new List<List<DTORequestValue>> { new List<DTORequestValue>
                            {
                                // posline is taken as 1-based and sent 0-based. Example: posline 3
                                // is sent as "2".
                                new DTORequestValue<string> { Name = "delete_line" },
                                new DTORequestValue<string> { Name = "pos_line", Value = (posline - 1).ToString() }
                            }}}});
                        responseMasterDetail = await wsTmp.saveMasterDetail(idtmp);
                        result = responseMasterDetail.response.MasterDetail;
                    }
                }

                return result;
            }
            catch (Exception e)
            {
                await Log.WriteAsync(ETypeLog.Error, GetType().Name, "The following error has occurred in the function Appointments.deleteScaleAsync: " + e.Message);
                throw;
            }
        }
        /// <summary>
        /// Adds one scale line to the remote master-detail record. It uses the same load, lock,
        /// modify and save sequence as deleteScaleAsync and returns the saved record, or null when
        /// there is no provider or the lock is refused.
        /// </summary>
        internal async Task<DTOMasterDetail> insertScaleAsync(IDTOAppointment a, DTOScale s, double quantity)
        {
            try
            {
                DTOMasterDetail result = null;

                if (!string.IsNullOrWhiteSpace(a.UIDProvider))
                {
                    WebServiceWebAPI wsTmp = null;
                    using (DataBase db = createDataBaseConnection())
                    {
                        wsTmp = await WebServiceWebAPI.createAndGetToken(db, a.UIDProvider);
                        db.acceptTransaction();
                    }
                    wsTmp.CreateNewTokenEvent = async delegate
                    {
                        using (DataBase db = createDataBaseConnection())
                        {
                            try
                            {
                                Providers phelper = new Providers(db);
                                DTOProvider prov = await phelper.getByUID(a.UIDProvider);
                                Users uhelper = new Users(db);
                                DTOUserRegistration ur = await uhelper.getUserLocalAsync(true);
                                return await phelper.forceUpdateTokenFromProvider(prov, ur.Identifier, ur.User, ur.Password);
                            }
                            finally
                            {
                                db.acceptTransaction();
                            }
                        }
                    };
                    DTOResponse<DTOResponseMasterDetail> responseMasterDetail = await wsTmp.loadMasterDetail(a.IDRemote, (int)EOperation.Add);
                    int idtmp = responseMasterDetail.response.TMPIDMasterDetail;
                    DTOResponse<Boolean> responseLock = await wsTmp.lockMasterDetail(idtmp);
                    if (responseLock.response)
                    {
                        responseMasterDetail = await wsTmp.modifyMasterDetail(idtmp, new DTORequestValue[]
                        { new DTORequestValue<List<List<DTORequestValue>>>{ Name = "detail_lines", Value = new List<List<DTORequestValue>> { new List<DTORequestValue>
                            {
                                // Every field of the new line is sent as a string.
                                // quantity.ToString() uses the current culture, so 1.5 becomes
                                // "1,5" under a culture that uses a comma as its decimal
                                // separator.
                                new DTORequestValue<string> { Name = "id_scale", Value = s.IDRemote.ToString() },
                                new DTORequestValue<string> { Name = "linequantity", Value = quantity.ToString() },
                                new DTORequestValue<string> { Name = "idtype", Value = s.IDType.ToString() },
                                new DTORequestValue<string> { Name = "type", Value = s.Type },
                                new DTORequestValue<string> { Name = "assign_id_employ_from_apiuser", Value = "1" }
                            }}}});
                        responseMasterDetail = await wsTmp.saveMasterDetail(idtmp);
                        result = responseMasterDetail.response.MasterDetail;
                    }
                }

                return result;
            }
            catch (Exception e)
            {
                await Log.WriteAsync(ETypeLog.Error, GetType().Name, "The following error has occurred in the function Appointments.insertScaleAsync: " + e.Message);
                throw;
            }
        }
        internal async Task<Boolean> markMessageToSend(DTOAppointmentDetail d)
        {
            try
            {
                // Only a detail with at least one scale is queued. Without scales the method
                // returns false and touches neither d nor the database.
                if (d.ValueDetailScale.ListDTOScales.Count > 0)
                {
                    // The status is set before the update. If updateAsync returns false, d still
                    // shows Outbox in memory while the method returns false. Outbox is one of the
                    // statuses that getNotSentDetail selects.
                    d.DeliveryStatus = EDeliveryStatus.Outbox;

                    using (DataBase db = createDataBaseConnection())
                    {
                        if (await db.Statement.updateAsync(d))
                        {
                            // acceptTransaction is only called after a successful update. On the
                            // false path the connection is disposed without it.
                            db.acceptTransaction();
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                await Log.WriteAsync(ETypeLog.Error, GetType().Name, "The following error has occurred in the function Appointments.markMessageToSend: " + e.Message);
                throw;
            }
        }
    }
}
