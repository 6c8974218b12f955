/*
 * Sends an appointment's outgoing detail messages to a provider's web API, records the outcome in
 * the local database, and downloads images the device does not yet hold.
 * _sendMessageFromAppointment reads any attached photo from disk into Base64. It then calls
 * sendMessage on a second Appointments instance bound to a transactional connection. sendMessage
 * uploads the image first, through sendMessageImagetoAPI, and then posts the message through
 * sendMessageToAPI. A failure is written back to the message row with a retry time and can open an
 * issue. Every WebServiceWebAPI client built here gets a CreateNewTokenEvent that logs in again
 * with the locally stored user credentials. downloadLostDataFromAppointment fetches images
 * concurrently and serialises the file writes through SemaphoreFileWriter.
 */
using System;
using System.Collections.Generic;
using es.talsaro.pgamobile.v2.core.dto;
using es.talsaro.utils.dataaccess;
using es.talsaro.pgamobile.v2.interfaces;
using System.Threading.Tasks;
using es.talsaro.utils.debug;
using es.talsaro.pgamobile.v2.core.exceptions;
using es.talsaro.pgamobile.v2.dataaccess;
using System.Linq;
using System.IO;
using static es.talsaro.pgamobile.v2.dataaccess.WebServiceWebAPI;

namespace es.talsaro.pgamobile.v2.core
{
    public partial class Appointments : Base
    {
        /// <summary>
        /// The result is true when the remote call raised no exception; the bool that sendMessage
        /// returns is discarded. When report is given, the provider's entry in it counts sends and
        /// errors. When report is null, a single failure opens an issue whatever the attempt count.
        /// </summary>
        internal async Task<bool> _sendMessageFromAppointment(DTOAppointmentDetail msg, DTOAppointmentBase appointment, DTOSentReport report = null)
        {
            // send starts true and every failure path clears it. It decides whether the network is
            // reached and whether the row update at the end runs, and it is the return value.
            bool send = true;
            string filename = null;

            DTOAppointmentDetailImage imgaux = null;
            DTOAppointmentDetailCheckin checkinaux = null;

            if (msg.Type == EAppointmentDetailType.Image)
            {
                imgaux = msg.ValueDetailImage;
            }
            else if (msg.Type == EAppointmentDetailType.CheckIn)
            {
                // For a check-in the photo sits inside the check-in object. A null Name, not an
                // empty one, is what marks a check-in without a photo, so the check-in is then
                // sent without an attachment.
                checkinaux = msg.ValueDetailAppointmentCheckin;
                imgaux = checkinaux.Image;
                if (imgaux.Name == null) { imgaux = null; }
            }
            // Image messages always enter this block; check-ins enter only when they carry a
            // photo.
            if (msg.Type == EAppointmentDetailType.Image || (msg.Type == EAppointmentDetailType.CheckIn && imgaux!=null))
            {
                // An Image message without an image object returns false straight away. The stored
                // row is not touched and no issue is opened.
                if (imgaux == null)
                {
                    send = false;
                }
                else
                {
                    es.talsaro.pgamobile.v2.dataaccess.Path p = new es.talsaro.pgamobile.v2.dataaccess.Path();

                    // The path is plain string concatenation; no separator is inserted between
                    // ImagePath and the name.
                    filename = p.ImagePath + imgaux.Name;
                    try
                    {
                        // The throw goes to the catch below, which logs the error and leaves send
                        // false. The row is therefore not updated and nothing is scheduled.
                        if (!File.Exists(filename))
                        {
                            send = false;
                            throw new FileNotFoundException("File " + filename + " not exists");
                        }


                        // The file is copied in 8192-byte chunks into memory and encoded as a
                        // whole, so the Base64 text is about 4/3 the size of the file. For
                        // example, a 3 MB photo becomes about 4 MB of text.
                        using (FileStream fs = new FileStream(filename, FileMode.Open))
                        {
                            byte[] arrFilebytes = new byte[8192];
                            int read;
                            using (MemoryStream ms = new MemoryStream())
                            {
                                while ((read = fs.Read(arrFilebytes, 0, arrFilebytes.Length)) > 0)
                                {
                                    ms.Write(arrFilebytes, 0, read);
                                }
                                imgaux.Base64 = Convert.ToBase64String(ms.ToArray());
                            }
                        }
                        // The encoded image is written back into ObjectValue so that it travels
                        // with the message; for a check-in it is nested again inside the check-in
                        // object.
                        if (msg.Type == EAppointmentDetailType.Image)
                        {
                            msg.ObjectValue = imgaux;
                        }
                        else
                        {
                            checkinaux.Image = imgaux;
                            msg.ObjectValue = checkinaux;
                        }


                    }
                    catch (Exception ex)
                    {
                        send = false;
                        await Log.WriteAsync(ETypeLog.Error, GetType().Name, "When try to build base64 encoe from the following image " + filename + " error ocurred " + ex.Message, true);
                    }
                }
            }
            if (send)
            {
                // The remote appointment id is copied onto the message before it is posted.
                msg.IdRemote = appointment.IDRemote;

                DTOProviderSentReport report_provider = null;
                if (report != null)
                {
                    // Entries are found or created by UIDProvider, so several appointments from
                    // one provider add up in a single entry of the report.
                    report_provider = report.Reports.Where(reg => reg.UIDProvider.Equals(appointment.UIDProvider)).FirstOrDefault();
                    if (report_provider == null)
                    {
                        report_provider = new DTOProviderSentReport() { UIDProvider = appointment.UIDProvider };
                        report.Reports.Add(report_provider);
                    }
                }
                DataBase db;
                try
                {
                    DTOAppointment auxappointment;
                    // Only a close message loads the full stored appointment. That same object is
                    // written back at the end with just LocalStatus changed. Other types are sent
                    // against a small object carrying the three identifying fields.
                    if (msg.Type == EAppointmentDetailType.CloseAppointment)
                    {
                        using (db = this.createDataBaseConnection(false))
                        {
                            auxappointment = await db.Statement.selectFirstIfExistsAsync<DTOAppointment>($"id = { appointment.ID }");
                        }
                    }
                    else
                    {
                        auxappointment = new DTOAppointment { ID = appointment.ID, IDRemote = appointment.IDRemote, UIDProvider = appointment.UIDProvider };
                    }
                    
                    // filename is null for messages without an image, so these log lines then show
                    // no file name.
                    await Log.WriteAsync(ETypeLog.Normal, GetType().Name, "Try to send: " + filename, true);
                    using (db = this.createDataBaseConnection(true))
                    {
                        // The send runs on an Appointments built on the transactional connection.
                        // If sendMessage throws, acceptTransaction below is skipped.
                        Appointments hmsg = new Appointments(db);
                        // The DeliveryStatus that sendMessage sets on msg (Sent, Outbox, Error or
                        // LockedByError) is what the update at the end of this method stores.
                        _ = await hmsg.sendMessage(auxappointment, msg);
                        db.acceptTransaction();
                    }
                    await Log.WriteAsync(ETypeLog.Normal, GetType().Name, "Sent: " + filename, true);

                    // The appointment is marked Finished locally only after the close message went
                    // out without an exception, and in its own transaction.
                    if (msg.Type == EAppointmentDetailType.CloseAppointment)
                    {
                        auxappointment.LocalStatus = EAppointmentState.Finished;
                        using (db = this.createDataBaseConnection(true))
                        {
                            _ = await db.Statement.updateAsync(auxappointment);
                            db.acceptTransaction();
                        }
                    }

                    // MessagesSent counts calls that did not throw, including ones that
                    // sendMessage recorded as Outbox or Error.
                    if (report_provider != null)
                    {
                        report_provider.MessagesSent++;
                    }
                }
                catch (WSException ex)
                {
                    // msg goes through loadAsync on a read-only connection first. The error fields
                    // are set after it, so they are what the final update writes.
                    using (db = this.createDataBaseConnection(false))
                    {
                        await db.Statement.loadAsync(msg);
                    }
                    // An offline web service does not set Error, so the message keeps its status.
                    // It still counts an attempt and is rescheduled.
                    if (!(ex is ExceptionWebServiceNotOnline)) { msg.DeliveryStatus = EDeliveryStatus.Error; }
                    msg.ErrorDescription = ex.Error.Code.ToString() + " - " + ex.Error.Message;
                    msg.AttemptToSend++;
                    // The retry time is 60 seconds ahead of local time; a failure at 10:00:00 is
                    // scheduled for 10:01:00.
                    msg.ScheduledDelivery = DateTime.Now.AddSeconds(60);
                    if (report_provider != null)
                    {
                        report_provider.WithError++;
                        report_provider.LastError = ex.Message;
                    }
                    send = false;
                }
                catch (Exception ex)
                {
                    using (db = this.createDataBaseConnection(false))
                    {
                        await db.Statement.loadAsync(msg);
                    }
                    // Any other exception always sets Error and stores the plain exception
                    // message.
                    msg.DeliveryStatus = EDeliveryStatus.Error;
                    msg.ErrorDescription = ex.Message;
                    msg.AttemptToSend++;
                    msg.ScheduledDelivery = DateTime.Now.AddSeconds(60);
                    if (report_provider != null)
                    {
                        report_provider.WithError++;
                        report_provider.LastError = ex.Message;
                    }
                    send = false;
                }

                // The message row is written on success and on failure alike, in one transaction
                // together with any issue opened below.
                using (db = this.createDataBaseConnection(true))
                {

                    _ = await db.Statement.updateAsync(msg);
                    // An issue is raised when the send failed and either AttemptToSend has reached
                    // MAX_ATTEMPT_TO_SEND_MESSAGE or no report was passed in.
                    if (send == false && (msg.AttemptToSend >= Parameters.MAX_ATTEMPT_TO_SEND_MESSAGE || report==null))
                    {
                        // notificar fallo del envio de mensaje
                        DTOAppointment aux = await db.Statement.selectFirstIfExistsAsync<DTOAppointment>("id = " + msg.RefAppointment);
                        
                        // The appointment is read from the same transaction so that the
                        // user-facing Spanish text can name its address and claim code.
                        Issues hissue = new Issues(db);
                        DTOIssue issue = new DTOIssue();
                        issue.RefAppointment = msg.RefAppointment;
                        issue.Type = EIssueType.UploadWithErrors;
                        issue.Description = "El parte de la dirección: " + aux.Address + " y número de aviso: " + aux.ClaimInternalCode + " está pendiente de ser enviado en su totalidad. Pulse aquí para intentar solucionar la incidencia.";
                        await hissue.open(issue);
                    }
                    db.acceptTransaction();
                }
            }
            return send;
        }
        
        /// <summary>
        /// Uploads the image of a package's detail as a remote document, stores the returned id on
        /// the image, then posts the detail and returns the API's flag. The image is either the
        /// detail itself or a check-in photo. One transactional connection is held for the whole
        /// call, and the token-refresh callback also uses it.
        /// </summary>
        private async Task<bool> sendMessageV2(DTOAppointmentDetailPackageToSend d)
        {

            using (DataBase db = this.createDataBaseConnection(true))
            {
                WebServiceWebAPI ws = await WebServiceWebAPI.create(d.EndPoint, d.IDProvider, false);
                Providers phelper = new Providers(db);
                DTOProvider prov = await phelper.getByUID(d.UIDProvider);
                // The provider's last known token is reused; a new one is requested through
                // CreateNewTokenEvent.
                ws.Token = prov.LastToken;
                ws.CreateNewTokenEvent = new es.talsaro.pgamobile.v2.dataaccess.WebServiceWebAPI.EventTaskString(async () =>
                {
                    Users uhelper = new Users(db);
                    DTOUserRegistration userdata = await uhelper.getUserLocalAsync(true);
                    return await phelper.forceUpdateTokenFromProvider(prov, userdata.Identifier, userdata.User, userdata.Password);
                });
                DTOAppointmentDetail img = null;
                if (d.Detail.Type == EAppointmentDetailType.CheckIn)
                {
                    DTOAppointmentDetailCheckin checkinaux = d.Detail.ValueDetailAppointmentCheckin;
                    if (!string.IsNullOrWhiteSpace(checkinaux.Image.Name))
                    {
                        // A check-in photo is wrapped in an Image detail that copies direction,
                        // encoding, status and appointment reference, so both cases share the
                        // upload code below.
                        img = new DTOAppointmentDetail() { Type = EAppointmentDetailType.Image, ObjectValue = checkinaux.Image, Direction = d.Detail.Direction, EncodeType = d.Detail.EncodeType, DeliveryStatus = d.Detail.DeliveryStatus, RefAppointment = d.Detail.RefAppointment};
                    }
                }
                else if(d.Detail.Type == EAppointmentDetailType.Image)
                {
                    img = d.Detail;
                }
                if(img!=null)
                {
                    DTOAppointmentDetailImage imgaux = img.ValueDetailImage;
                    DTORequestAddDocument dad = new DTORequestAddDocument()
                    {
                        Base64 = imgaux.Base64,
                        Category = imgaux.Category,
                        Description = imgaux.Description,
                        IdRemote = d.IDRemote,
                        Filename = imgaux.Name,
                        IdRemoteClaim = 0,
                        Reduce = false
                    };
                    // The local image type is mapped to the remote document type. Image types not
                    // listed leave dad.Type at its default.
                    switch (imgaux.Type)
                    {
                        case EImageType.Photo:
                            dad.Type = ERemoteDocumentType.Photography;
                            break;
                        case EImageType.Sketch:
                            dad.Type = ERemoteDocumentType.Canvas;
                            break;
                        case EImageType.Sign:
                            // The insured, owner, occupant and injured signatures all go up as
                            // InsuredSign, and an operator signature goes up as a photograph. Any
                            // other signature type throws before anything is sent.
                            if (imgaux.SignType == ESignType.Insured || imgaux.SignType==ESignType.Owner || imgaux.SignType==ESignType.Occupant || imgaux.SignType==ESignType.Injured)
                            {
                                dad.Type = ERemoteDocumentType.InsuredSign;
                            }
                            else if(imgaux.SignType == ESignType.Agent)
                            {
                                dad.Type = ERemoteDocumentType.AgentSign;
                            }
                            else if (imgaux.SignType == ESignType.Operator)
                            {
                                dad.Type = ERemoteDocumentType.Photography;
                            }
                            else
                            {
                                throw new Exception("Sign type is not suported");
                            }
                            break;
                    }


                    // When no Base64 was prepared earlier, the file is read here. There is no
                    // existence check, so a missing file throws out of the method.
                    if (string.IsNullOrWhiteSpace(dad.Base64))
                    {
                        es.talsaro.pgamobile.v2.dataaccess.Path p = new es.talsaro.pgamobile.v2.dataaccess.Path();

                        using (FileStream fs = new FileStream(p.ImagePath + imgaux.Name, FileMode.Open))
                        {
                            byte[] arrFilebytes = new byte[8192];
                            int read;
                            using (MemoryStream ms = new MemoryStream())
                            {
                                while ((read = fs.Read(arrFilebytes, 0, arrFilebytes.Length)) > 0)
                                {
                                    ms.Write(arrFilebytes, 0, read);
                                }
                                dad.Base64 = Convert.ToBase64String(ms.ToArray());
                            }
                        }
                    }
                    try
                    {
                        DTOResponse<int> r2 = await ws.addDocument(dad);
                        // A document id of 0 counts as a failed upload. sendMessage matches this
                        // exact message text to decide between retrying and locking.
                        if (r2.response == 0)
                        {
                            throw new Exception("The attachment could not be delivered");
                        }
                        // ExternalID is the id that downloadLostDataFromAppointment later uses to
                        // query the document back.
                        imgaux.ExternalID = r2.response;
                    }
                    catch (Exception ex)
                    {
                        string s = ex.Message;
                        throw;
                    }
                }
                // The detail is posted only after its attachment was accepted; a failed upload
                // throws before reaching this call.
                DTOResponse<bool> r = await ws.sendMessage(d.Detail);
                return r.response;
            }
        }

        /// <summary>
        /// AttemptToSend is raised before anything is tried, so the count includes the current try.
        /// The method returns true when the message was handled, which includes the two recognised
        /// errors below that lock or mark it instead of rethrowing.
        /// </summary>
        private async Task<bool> sendMessage(IDTOAppointment a, DTOAppointmentDetail d)
        {
            try
            {
                ++d.AttemptToSend;
                if (d.Type == EAppointmentDetailType.Image)
                {
                    await sendMessageImagetoAPI(a, d);
                }
                else if (d.Type == EAppointmentDetailType.CheckIn)
                {
                    DTOAppointmentDetailCheckin aux = d.ValueDetailAppointmentCheckin;
                    // A check-in photo is uploaded as its own Image detail. The image that
                    // results, with the id the server assigned, is copied back into the check-in
                    // before the check-in itself is posted.
                    if (aux.Image.Name != null)
                    {
                        DTOAppointmentDetail daux = new DTOAppointmentDetail() { Type = EAppointmentDetailType.Image, ObjectValue = aux.Image, Direction = d.Direction, EncodeType = d.EncodeType, DeliveryStatus = d.DeliveryStatus, RefAppointment = d.RefAppointment };
                        await sendMessageImagetoAPI(a, daux);
                        aux.Image = daux.ValueDetailImage;
                        d.ObjectValue = aux;
                    }
                }
                bool r = await sendMessageToAPI(a.IDRemote, a.UIDProvider, d);
                if (r)
                {
                    d.DeliveryStatus = EDeliveryStatus.Sent;
                }
                else
                {
                    // A false answer from the API leaves the message in Outbox rather than Error.
                    d.DeliveryStatus = EDeliveryStatus.Outbox;
                }
                return r;
            }
            catch (Exception ex)
            {
                // Errors are recognised only by exact message text. An appointment no longer
                // assigned to this user locks the message and returns true, so the caller records
                // no failure and no retry.
                if (ex.Message.Equals("Appointment is not assigned with this user<br>")
                    || ex.Message.Equals("Appointment is not assigned with this user"))
                {
                    d.DeliveryStatus = EDeliveryStatus.LockedByError;
                    d.ErrorDescription = ex.Message;
                    await Log.WriteAsync(ETypeLog.Error, GetType().Name,
                        "El mensaje no ha podido ser entregado debido a que el usuario ha sido desasignado del parte:" + Environment.NewLine +
                        d.Value, true);
                    return true;
                }
                else if(ex.Message.Equals("The attachment could not be delivered"))
                {
                    // A failed attachment is marked Error while attempts stay within the limit and
                    // LockedByError after it. If the limit were 3, tries 1 to 3 give Error and the
                    // 4th locks. Both cases return true, so _sendMessageFromAppointment counts a
                    // success but stores the error status.
                    if (d.AttemptToSend <= Parameters.MAX_ATTEMPT_TO_SEND_MESSAGE)
                    {
                        d.DeliveryStatus = EDeliveryStatus.Error;
                        d.ErrorDescription = ex.Message;
                        await Log.WriteAsync(ETypeLog.Error, GetType().Name,
                            "La imagen no ha podido ser enviada (" + d.AttemptToSend +"/"+ Parameters.MAX_ATTEMPT_TO_SEND_MESSAGE +"):"+ Environment.NewLine +
                            d.Value, true);
                    }
                    else {
                        d.DeliveryStatus = EDeliveryStatus.LockedByError;
                        d.ErrorDescription = ex.Message;
                        await Log.WriteAsync(ETypeLog.Error, GetType().Name,
                            "Envio de imagen bloqueado por superar el número mñaximo de intentos de envio" + Environment.NewLine +
                            d.Value, true);
                    }
                    return true;


                }
                else
                {
                    // Any other error is logged and rethrown, and the caller records it as Error
                    // with a retry time.
                    await Log.WriteAsync(ETypeLog.Error, GetType().Name, "The following error has occurred in the function Appointments.sendMessage: " + ex.Message, true);
                    throw;
                }
            }
            
        }

        /// <summary>
        /// Posts one detail to the provider's API and returns its response flag. The client and its
        /// stored token are created in a committed transaction that is already disposed when the
        /// post happens.
        /// </summary>
        private async Task<bool> sendMessageToAPI(int idremote, string uidprovider, DTOAppointmentDetail d)
        {
            DataBase db;
            try
            {
                WebServiceWebAPI ws = null;
                using (db = this.createDataBaseConnection(true))
                {
                    ws = await WebServiceWebAPI.createAndGetToken(db, uidprovider);
                    db.acceptTransaction();
                }
                // The callback may run later, during the post, so it opens its own transactional
                // connection. It commits in finally whether or not the token refresh succeeded.
                ws.CreateNewTokenEvent = new EventTaskString(async () => {

                    using (DataBase intdb = this.createDataBaseConnection(true))
                    {
                        try
                        {
                            Providers phelper = new Providers(intdb);
                            DTOProvider prov = await phelper.getByUID(uidprovider);                            
                            Users uhelper = new Users(intdb);
                            DTOUserRegistration userdata = await uhelper.getUserLocalAsync(true);
                            return await phelper.forceUpdateTokenFromProvider(prov,userdata.Identifier,userdata.User,userdata.Password);
                        }
                        catch
                        {
                            throw;
                        }
                        finally
                        {
                            intdb.acceptTransaction();
                        }
                    }
                });
                
                DTOResponse<bool> r = await ws.sendMessage(d);
                return r.response ;
            }
            catch (Exception)
            {
                throw;
            }

        }

        /// <summary>
        /// Marks the items of a fetched list that already exist locally with local_copy = 1 and
        /// gives them the stored ObjectValue, so the locally held image data is kept.
        /// </summary>
        internal async Task updateLocalDetailFromFetch(List<DTOAppointmentDetail> d)
        {
            try
            {
                // The query uses the first item's RefAppointment only, so all items are expected
                // to belong to one appointment. An empty list throws here, and the error is logged
                // and rethrown.
                DTOAppointmentDetail x = d[0];

                List<DTOAppointmentDetail> l;
                using (DataBase db = this.createDataBaseConnection(false))
                {
                    l = await db.Statement.selectAsync<DTOAppointmentDetail>("     ref_appointment = " + x.RefAppointment + " AND local_copy = 1 ");
                }
                foreach (DTOAppointmentDetail item in d)
                {
                    // Local rows are matched to fetched items by appointment reference and
                    // TemporaryMark; unmatched items stay as fetched.
                    DTOAppointmentDetail aux = l.Where(reg => reg.RefAppointment == item.RefAppointment && reg.TemporaryMark == item.TemporaryMark).FirstOrDefault();
                    if (aux != null)
                    {
                        item.LocalCopy = true;
                        item.ObjectValue = aux.ObjectValue;
                    }
                }
            }
            catch (Exception ex)
            {
                await Log.WriteAsync(ETypeLog.Error, GetType().Name, "The following error has occurred in the function Appointments.updateLocalDetailFromFetch: " + ex.Message, true);
                throw;
            }
        }


        /// <summary>
        /// An appointment without a provider returns true with no work. Otherwise each Image detail
        /// without a local copy is downloaded by its ExternalID, saved to the image folder and
        /// marked LocalCopy in its own transaction.
        /// </summary>
        internal async Task<bool> downloadLostDataFromAppointment(IDTOAppointment a)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(a.UIDProvider))
                {
                    WebServiceWebAPI ws;
                    using (DataBase db = this.createDataBaseConnection(true))
                    {
                        ws = await es.talsaro.pgamobile.v2.dataaccess.WebServiceWebAPI.createAndGetToken(db, a.UIDProvider);
                        db.acceptTransaction();
                    }
                    // The token-refresh callback opens its own connection because the one that
                    // created the client is already disposed.
                    ws.CreateNewTokenEvent = new es.talsaro.pgamobile.v2.dataaccess.WebServiceWebAPI.EventTaskString(async () =>
                    {

                        using (DataBase intdb = this.createDataBaseConnection(true))
                        {
                            try
                            {
                                Providers phelper = new Providers(intdb);
                                DTOProvider prov = await phelper.getByUID(a.UIDProvider);
                                Users uhelper = new Users(intdb);
                                DTOUserRegistration userdata = await uhelper.getUserLocalAsync(true);
                                return await phelper.forceUpdateTokenFromProvider(prov, userdata.Identifier, userdata.User, userdata.Password);
                            }
                            catch
                            {
                                throw;
                            }
                            finally
                            {
                                intdb.acceptTransaction();
                            }
                        }
                    });

                    List<Task> l = new List<Task>();
                    foreach (DTOAppointmentDetail item in a.Detail.Where(reg => reg.Type == EAppointmentDetailType.Image && reg.LocalCopy == false))
                    {
                        // StartNew with an async lambda yields a Task of Task; awaiting it returns
                        // the inner download task. The loop therefore starts every download before
                        // WaitAll waits for them together.
                        Task aux = await Task.Factory.StartNew(async () => {
                            
                            DTOAppointmentDetailImage imgdetail = item.ValueDetailImage;
                            DTOResponse<DTOResponseGetQuery<DTODocument>> r = await ws.getQuery<DTODocument>(new DTOQuery
                            {
                                Fields = new string[] { "id", "base64" },
                                Filters = new DTOQueryFilter[]
                                                {new es.talsaro.pgamobile.v2.core.dto.DTOQueryFilter<int>
                                                { Filter = "id", Type = "equal", Value = imgdetail.ExternalID} },
                                Query = "documents"
                            });
                            // When the server returns no document, the item stays unmarked and is
                            // tried again on the next call.
                            if (r.response.Documents.Count > 0)
                            {
                                // Only a bare file name is accepted, so the write cannot leave the
                                // image folder. A rejected item is logged and stays unmarked.
                                if (!isPlainFileName(imgdetail.Name))
                                {
                                    await Log.WriteAsync(ETypeLog.Error, GetType().Name, "Image name is not a valid file name: " + imgdetail.Name, true);
                                    return;
                                }

                                es.talsaro.pgamobile.v2.dataaccess.Path p = new es.talsaro.pgamobile.v2.dataaccess.Path();

                                String path = p.ImagePath + imgdetail.Name;
                                // Empty Base64 or the text "0" writes no file, yet the item is
                                // still marked as a local copy below.
                                if (!string.IsNullOrWhiteSpace(r.response.Documents[0].Base64) && r.response.Documents[0].Base64 !="0")
                                {
                                    byte[] bytes = Convert.FromBase64String(r.response.Documents[0].Base64);
                                     
                                    // The semaphore allows the concurrent downloads to write files
                                    // only one at a time and is released in finally even when the
                                    // write fails.
                                    await SemaphoreFileWriter.WaitAsync();
                                    try
                                    {
                                        File.WriteAllBytes(path, bytes);
                                    }
                                    finally
                                    {
                                        SemaphoreFileWriter.Release();
                                    }
                                }
                                
                               
                                item.LocalCopy = true;
                                item.ObjectValue = imgdetail;

                                using (DataBase db = this.createDataBaseConnection(true))
                                {
                                    await db.Statement.updateAsync(item);
                                    db.acceptTransaction();
                                }
                            }

                        });
                        l.Add(aux);
                    }
                    // This blocks the calling thread inside the async method. An exception from
                    // any download arrives as an AggregateException, which is logged and rethrown.
                    Task.WaitAll(l.ToArray());
                    return true;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                await Log.WriteAsync(ETypeLog.Error, GetType().Name, "The following error has occurred in the function Appointments.downloadLostDataFromAppointment: " + ex.Message, true);
                throw;
            }
        }

        /// <summary>
        /// Rejects blank names, ".", "..", and any name holding a slash, backslash or colon, then
        /// requires GetFileName to return the name unchanged. For example "photo.jpg" passes, while
        /// "a/b.jpg" and "C:x.jpg" fail.
        /// </summary>
        private static bool isPlainFileName(string name)
        {
            if (string.IsNullOrWhiteSpace(name) || name == "." || name == "..")
            {
                return false;
            }
            if (name.IndexOf('/') >= 0 || name.IndexOf('\\') >= 0 || name.IndexOf(':') >= 0)
            {
                return false;
            }
            return name == System.IO.Path.GetFileName(name);
        }

        /// <summary>
        /// Writes the given detail row on a transactional connection and returns the result of
        /// updateAsync.
        /// </summary>
        internal async Task<bool> updateRequiresAttention(DTOAppointmentDetail d)
        {
            using (DataBase db = this.createDataBaseConnection(true))
            {
                return await db.Statement.updateAsync(d);
            }
        }

        /// <summary>
        /// Loads every stored detail of the appointment by its ID. It then copies DeliveryStatus
        /// onto each in-memory detail from the outgoing stored row with the same TemporaryMark.
        /// Details with no such row keep their current status.
        /// </summary>
        public async Task UpdateDeliveryStatus(DTOAppointment a)
        {
            List<DTOAppointmentDetail> l = null;
            using (DataBase db = this.createDataBaseConnection(true))
            {
                l = await db.Statement.selectAsync<DTOAppointmentDetail>(new StatementOptions { Filters = new List<Filter> { new Filter { Name = "DTOAppointmentDetailRefAppointment", Type = EFilterType.And, ObjectValue = a.ID } } });
            }
            if (l != null)
            {
                foreach (DTOAppointmentDetail item in a.Detail)
                {
                    DTOAppointmentDetail aux = l.Where(reg => reg.Direction == EAppointmentDetailDirection.Out && reg.TemporaryMark == item.TemporaryMark).FirstOrDefault();
                    if (aux != null)
                    {
                        item.DeliveryStatus = aux.DeliveryStatus;
                    }
                }
            }

        }

    }
}
