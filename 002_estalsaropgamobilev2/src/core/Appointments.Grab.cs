using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using es.talsaro.pgamobile.v2.dataaccess;
using es.talsaro.pgamobile.v2.core.exceptions;
using System.Net;
using es.talsaro.utils.dataaccess;
using es.talsaro.pgamobile.v2.core.dto;
using System.Runtime.Serialization.Json;
using es.talsaro.utils.debug;
using es.talsaro.pgamobile.v2.interfaces;
using System.Threading;
using System.Net.Http.Headers;
using es.talsaro.utils;
using Xamarin.Forms;

namespace es.talsaro.pgamobile.v2.core
{
    public partial class Appointments : Base
    {
        /// <summary>
        /// Comprueba que la cita existe y realiza una serie de comprobaciones. Inserta en la tabla detalles
        /// </summary>
        internal async Task<bool> grabMessage(DTOAppointment a, DTOAppointmentDetail d, EGrabType type)
        {
            // Set only when the provider's API version is at least
            // MINOR_API_VERSION_FOR_SEND_CHECKIN. The check-in branch further down throws when
            // this stays false.
            bool allow_send_chekin = false;

            try
            {
                #region Chequeo de errores
                // Look up the local ID among appointments open for operation. If none is found, a
                // second lookup without that filter separates "exists but not open", which is
                // logged and returns false, from "does not exist at all", which throws.
                d.RefAppointment = await getIDByIDRemote(a.IDRemote, a.UIDProvider, true);
                if (d.RefAppointment == int.MinValue)
                {
                    if (await getIDByIDRemote(a.IDRemote, a.UIDProvider, false) != int.MinValue)
                    {
                        await Log.WriteAsync(ETypeLog.Error, GetType().Name, "Appointment with IDREMOTE " + a.IDRemote + " and UIDPROVIDER " + a.UIDProvider + " not open for operate", true);
                        return false;
                    }

                    throw new Exception("Appointment with IDREMOTE " + a.IDRemote + " and UIDPROVIDER " + a.UIDProvider + " not found");
                }

                /*Si hay una cita cerrada y además la marca de temporal en vez de ser Packing Close Appointment es Close Appointment, no se
                    pueden introducir más registros. Si por el contrario la nueva marca es Packing Close Appointment se puede dejar escribir*/
                DTOAppointmentDetail close_detail;
                using (DataBase db = createDataBaseConnection())
                {
                    // The newest CloseAppointment detail by temporary_mark. It is reused below by
                    // the forced check-in rule, so this query must stay ahead of that block.
                    close_detail = await db.Statement.selectFirstIfExistsAsync<DTOAppointmentDetail>("type = " + ((short)EAppointmentDetailType.CloseAppointment).ToString() + " AND ref_appointment = " + d.RefAppointment.ToString(), "temporary_mark DESC");
                    // Once a close exists and the appointment is no longer InProgress, writing is
                    // allowed only if a PackingCloseAppointment is newer than that close. With no
                    // packing close, or an older one, the method throws.
                    if (close_detail != null && a.LocalStatus != EAppointmentState.InProgress)
                    {
                        DTOAppointmentDetail PCA = (await db.Statement.selectFirstIfExistsAsync<DTOAppointmentDetail>
                                ("type = " + ((short)EAppointmentDetailType.PackingCloseAppointment).ToString() + " AND ref_appointment = " + d.RefAppointment.ToString(), "temporary_mark DESC"));
                        if (PCA == null)
                            throw new Exception("A closed appointment does not allow to send more information");
                        else if (close_detail.TemporaryMark > PCA.TemporaryMark)
                            throw new Exception("A closed appointment does not allow to send more information");
                    }
                }
                #endregion

                #region Gestión de datos internos de la cita y detalle
                // Every detail saved here is outgoing by default. Only
                // RequestToUnassignAppointment switches it back to In further down.
                d.Direction = EAppointmentDetailDirection.Out;
                d.IdRemote = a.IDRemote;

                if (!string.IsNullOrWhiteSpace(a.UIDProvider))
                {
                    using (DataBase db = createDataBaseConnection())
                    {
                        Providers b = new Providers(db);
                        DTOProvider p = await b.getByUID(a.UIDProvider);

                        // Providers at or above the encode threshold get Base64string64 values,
                        // older ones get plain values. With no provider UID the detail is always
                        // Base64string64. RequestToUnassignAppointment can later override this to
                        // Normal when it fills in its own text.
                        if (p.APIVersion >= Parameters.MINOR_API_VERSION_FOR_ENCODE_DATA_DETAIL)
                            d.EncodeType = EEncodeType.Base64string64;
                        else
                            d.EncodeType = EEncodeType.Normal;

                        if(p.APIVersion >= Parameters.MINOR_API_VERSION_FOR_SEND_CHECKIN)
                            allow_send_chekin = true;

                        /*En las siguientes condiciones si hay que mandar check in, y NO estamos mandando un check in, y además vamos a mandar un cierre NO 
                            rechazado, o un open appointment, y tampoco SON UN CAMBIO DE SERVICIO, ni UNA PETICION DE BAJA, hay que comprobar que exista el check in y no
                            esté pendiente de enviar*/
                        if (allow_send_chekin && (d.ObjectValue is DTOAppointmentDetailCloseAppointment ? d.ValueDetailCloseAppointment.CompletionType != ECompletionType.Rejected : true) && d.Type == EAppointmentDetailType.CloseAppointment && d.ValueDetailCloseAppointment.CompletionType != ECompletionType.Rejected && d.Type != EAppointmentDetailType.OpeningAppointment && d.Type != EAppointmentDetailType.AppointmentChange && d.Type != EAppointmentDetailType.RequestToUnassignAppointment)
                        {
                            DTOOption option;
                            using(Options opt = new Options(db)) {
                                // The force check-in option is stored per provider under the key
                                // FORCE_CHECKIN + "_" + provider UID.
                                option = await opt.getOptionAsync(Options.FORCE_CHECKIN + "_" + a.UIDProvider);
                            }
                            if (option.ValueBool)
                            {
                                // The newest check-in decides the outcome. Its send time is
                                // compared with the close's, and it is rejected while it still
                                // sits in Outbox so that no message overtakes an undelivered
                                // check-in.
                                DTOAppointmentDetail checkin = (await db.Statement.selectFirstIfExistsAsync<DTOAppointmentDetail>("type = " + ((short)EAppointmentDetailType.CheckIn).ToString() + " AND ref_appointment = " + d.RefAppointment.ToString(), "temporary_mark DESC"));
                                //En caso de estar cerrado sí debe haber un check-in forzado aunque sea retroactivo
                                if (close_detail != null)
                                {
                                    // On a closed appointment, a check-in older than the close
                                    // blocks every detail type except a new check-in. That new
                                    // check-in is the retroactive forced one.
                                    if (close_detail.TemporaryMark > checkin.TemporaryMark && d.Type != EAppointmentDetailType.CheckIn)
                                        throw new Exception("The service provider requires sending a chekin before any message");
                                    else if (checkin.DeliveryStatus == EDeliveryStatus.Outbox)
                                        throw new Exception("There is a check pending delivery, wait for it to be sent");
                                }
                                /*En el caso de que la cita esté abierta, el checkin es el mensaje a enviar y no hay checkin no es un error, es que la cita sólo se abrió y no se hizo nada con ella.
                                 El cierre del estado Open a dicha cita no abre la necesidad de prerequisito de checkin*/
                                else if (checkin == null)
                                {
                                    // With no close and no check-in at all, only the check-in
                                    // itself may be written.
                                    if(d.Type != EAppointmentDetailType.CheckIn)
                                        throw new Exception("It is mandatory to send a checkin before any action");
                                }
                                else if (checkin.DeliveryStatus == EDeliveryStatus.Outbox)
                                    throw new Exception("There is a check pending delivery, wait for it to be sent");
                            }
                        }
                    }
                }
                else
                    d.EncodeType = EEncodeType.Base64string64;

                // Blocks the calling thread for 10 ms before the temporary marks below are taken
                // from DateTime.Now.Ticks.
                Thread.Sleep(10);
                // do_insert false means the detail already has a row and is updated in place.
                // result carries the outcome of that write and becomes the return value.
                bool do_insert = true;
                bool result = false;
                //Si el UID del proveedor viene vacío en un mensaje pendiente de envío, la marca de hora para que entre el proceso no puede ser errónea ya que la primera propiedad siempre será el proveedor
                //Esto volverá a provocar un bucle infinito en el servicio. Para evitar esto, si no se puede enviar a través de WebService se establece que la fecha temporal sea la adecuada
                //Esto sólo entraría así en el caso de que el webservice no estuviera online y hubiera que mandar el mensaje por correo con su instancia de imagen para enviarse.
                //Por este motivo esta instancia de img sí habrá llegado entera no como cuando llega por WebService sin la imagen a esta aplicación
                if (!string.IsNullOrWhiteSpace(a.UIDProvider))
                {
                    if (d.Type == EAppointmentDetailType.Image)
                    {
                        if (d.ValueDetailImage.Type == EImageType.Sign)
                        {
                            // Signatures are queued for immediate delivery. ExternalID is reset to
                            // 0 so the image is treated as not yet known to the provider.
                            d.TemporaryMark = DateTime.Now.Ticks;
                            d.ScheduledDelivery = DateTime.Now;
                            d.ValueDetailImage.ExternalID = 0;
                            d.DeliveryStatus = EDeliveryStatus.Outbox;
                        }
                        else
                        {
                            // Una foto nunca puede mandarse en el momento que se geenra, hay que construirla y enviarla por ello el tiempo de envio siempre se pindera con dos minutos y se mete en LIFO

                            d.TemporaryMark = DateTime.Now.Ticks;
                            d.DeliveryStatus = EDeliveryStatus.Outbox;
                            d.ValueDetailImage.ExternalID = 0;
                            // Photos are queued, but their delivery is scheduled two minutes
                            // ahead, so the sender skips them until then.
                            d.ScheduledDelivery = DateTime.Now.AddMinutes(2);
                        }
                    }
                    else if (d.Type == EAppointmentDetailType.Scales)
                    {
                        //Cuando se aña el detalle de las scales, falta los medios y le asigna ya un delivery status, lo cual impide que se actualicen motivos
                        // Modificacion 09/06/2020 - Si el delivery status es pending to grab, es que no está confirmado de la pantalla superior por 'Has añadido 0 elementos', por ello hay que
                        // volver a dejarlo como stored por defecto, para que pueda volver a ser actualizado en caso de confirmación de nuevo en la pantalla de seleección de elemento
                        if (d.DeliveryStatus == EDeliveryStatus.PendingToGrab)
                            d.DeliveryStatus = EDeliveryStatus.Stored;
                        else if (d.DeliveryStatus == EDeliveryStatus.Unknown)
                        {
                            // A scales detail arriving with Unknown status already has a row. It
                            // is moved to Outbox and updated rather than inserted again.
                            d.DeliveryStatus = EDeliveryStatus.Outbox;
                            do_insert = false;
                        }

                        //Situar la descripción y bucle para que se construya la descripción que se enviara luego como obligatoria si el código es -1
                        foreach (DTOMasterDetailLine scl in d.ValueDetailScale.ListDTOScales)
                        {
                            // Lines with IDScale -1 have no master code. Their description is
                            // rebuilt with quantity, code, old description and amount. For
                            // example, "2 x A1 - Tubo. Importe: 15.5".
                            if (scl.IDScale == -1)
                                scl.Description = scl.QuantityStr + " x " + scl.Code + " - " + scl.Description + ". Importe: " + scl.TotalAmount.ToString();
                        }

                        // A zero mark means a first save, so the detail gets a mark and is
                        // inserted. Any existing mark means an update of the existing row.
                        if (d.TemporaryMark == 0)
                        {
                            d.TemporaryMark = DateTime.Now.Ticks;
                            d.ScheduledDelivery = DateTime.Now;
                        }
                        else
                            do_insert = false;

                    }
                    else
                    {
                        if (d.Type == EAppointmentDetailType.CloseAppointment)
                        {
                            // Closing moves both the in-memory appointment and its stored row to
                            // PendingCompletion. The row only becomes Finished once the close is
                            // actually sent.
                            d.TemporaryMark = DateTime.Now.Ticks;
                            d.ScheduledDelivery = DateTime.Now;
                            d.DeliveryStatus = EDeliveryStatus.Outbox;
                            a.LocalStatus = EAppointmentState.PendingCompletion;
                            using (DataBase db = createDataBaseConnection(true))
                            {
                                // Reads the appointment row by local ID. The row is assumed to
                                // exist, because the lookup at the start of the method succeeded.
                                DTOAppointment b = await db.Statement.selectFirstIfExistsAsync<DTOAppointment>("id = " + d.RefAppointment.ToString());
                                b.LocalStatus = EAppointmentState.PendingCompletion;

                                await db.Statement.updateAsync(b, true);
                                db.acceptTransaction();
                            }
                        }
                        else if (d.Type == EAppointmentDetailType.CheckIn)
                        {
                            if (allow_send_chekin)
                            {
                                // A check-in travels as a photo image in the Begin category,
                                // signed by the operator, with the check-in's own text as its
                                // description.
                                DTOAppointmentDetailCheckin check = d.ValueDetailAppointmentCheckin;
                                DTOAppointmentDetailImage image = check.Image;
                                image.Category = ECategoryImageType.Begin;
                                image.SignType = ESignType.Operator;
                                image.Type = EImageType.Photo;
                                image.Description = check.ToString();
                                check.Image = image;
                                d.ObjectValue = check;

                                d.TemporaryMark = DateTime.Now.Ticks;
                                d.ScheduledDelivery = DateTime.Now;
                                d.DeliveryStatus = EDeliveryStatus.Outbox;
                            }
                            else
                                throw new Exception("It's not possible send chekin to provider");
                        }
                        else if (d.Type == EAppointmentDetailType.RequestToUnassignAppointment)
                        {
                            // When no text is supplied, a fixed notice is stored as plain text, so
                            // the detail screen has something to show.
                            if (d.Value == null)
                            {
                                d.EncodeType = EEncodeType.Normal;
                                d.Value = "Esta cita ha sido cerrada por su proveedor de servicios";
                            }
                            /*El proveedor puede dar de baja la cita y nosotros debemos reflejarlo con la baja de la cita. El guardado del detalle ya se ha producido hace poco y es correcto
                            que se haya insertado como PendingCompletion, ya que le cliente no ve estos detalles. Hay que insertar este tipo de detalle para que la pantalla
                            de detalle de cita muestre la información adecuada del cambio de estado forzado enviado por el proveedor*/
                            d.Direction = EAppointmentDetailDirection.In;
                            d.TemporaryMark = DateTime.Now.Ticks;
                            d.ScheduledDelivery = DateTime.Now;
                            // This detail records an event that came from the provider. It is
                            // stored only and never queued for sending.
                            d.DeliveryStatus = EDeliveryStatus.Stored;
                            
                                
                            if (a != null)
                            {
                                // Reloads the appointment from the database and marks it
                                // Unassigned, so only the status field is taken from this call.
                                DTOAppointment b = await getLocalAsync(d.RefAppointment, true);
                                b.LocalStatus = EAppointmentState.Unassigned;
                                using (DataBase db = createDataBaseConnection(true))
                                {
                                    await db.Statement.updateAsync(b, true);
                                    db.acceptTransaction();
                                }
                            }
                            else
                                throw new Exception("Incorrect appointment type to mark it as unassigned");
                        }
                        else if (d.Type == EAppointmentDetailType.AppointmentChange)
                        {
                            DTOAppointment b;
                            // The new date is copied onto the appointment before saving.
                            // AgreedAppointmentInt 1 marks that date as agreed.
                            a.FromDateTime = d.ValueDetailAppointmentchange.NewAppointment;
                            if ((b = a as DTOAppointment) != null)
                            {
                                // Con la fecha de inicio de la cita se realiza una actualización del campo agreed appointment int 
                                b.AgreedAppointmentInt = 1;
                                using (DataBase db = createDataBaseConnection(true))
                                {
                                    await db.Statement.updateAsync(a, true);
                                    db.acceptTransaction();
                                }
                            }
                            else
                                throw new Exception("Type " + a.GetType().Name + " not support for this operation");
                            // Cita cerrada, abierta y con message de confirmación de recibido, se envía pero nunca se abre, cuidado. Esto es retroactividad correcta pero
                            // hay que decidir en el futuro si estos detalles se podrían enviar sin necesidad de abrir las citas.
                            d.TemporaryMark = DateTime.Now.Ticks;
                            d.ScheduledDelivery = DateTime.Now;
                            d.DeliveryStatus = EDeliveryStatus.Outbox;
                        }
                        // Cita cerrada, abierta y con message de confirmación de recibido, se envía pero nunca se abre, cuidado. Esto es retroactividad correcta pero
                        // hay que decidir en el futuro si estos detalles se podrían enviar sin necesidad de abrir las citas.
                        else if (d.Type == EAppointmentDetailType.SendReceivedStatus)
                        {
                            d.TemporaryMark = DateTime.Now.Ticks;
                            d.ScheduledDelivery = DateTime.Now;
                            d.DeliveryStatus = EDeliveryStatus.Outbox;
                        }
                        else
                        {
                            d.TemporaryMark = DateTime.Now.Ticks;
                            d.ScheduledDelivery = DateTime.Now;
                            d.DeliveryStatus = EDeliveryStatus.Outbox;
                        }
                    }
                }
                else
                {
                    // Without a provider there is nowhere to send. The detail is stored locally
                    // with a mark but no scheduled delivery.
                    d.TemporaryMark = DateTime.Now.Ticks;
                    d.DeliveryStatus = EDeliveryStatus.Stored;
                    if(d.Type == EAppointmentDetailType.AppointmentChange)
                    {
                        a.FromDateTime = d.ValueDetailAppointmentchange.NewAppointment;
                        // Changes the appointment date locally. A failed update throws, and the
                        // detail is then never inserted.
                        a.AgreedAppointment = true;

                        using (DataBase db = createDataBaseConnection(true))
                        {
                            if (!await db.Statement.updateAsync(a, true))
                                throw new Exception("Ha ocurrido un error al actualizar la fecha de la cita.");

                            db.acceptTransaction();
                        }
                    }
                }
                #endregion

                #region Certificar Inserción y Actualización de datos como local
                // LocalCopy is set before the write, so the stored row always carries it.
                d.LocalCopy = true;
                using (DataBase db = createDataBaseConnection(true))
                {
                    // Update is used for details that already have a row, meaning scales with an
                    // existing mark or Unknown status.
                    if (do_insert)
                        result = await db.Statement.insertAsync(d);
                    else
                        result = await db.Statement.updateAsync(d, true);

                    db.acceptTransaction();
                }
                #endregion

                #region Grab & Send
                if (result) {
                    // Sending is attempted only after a successful save, only for Outbox details,
                    // and never for JustSave. Send failures are swallowed here, because the
                    // detail stays stored with its status for a later retry.
                    if (type != EGrabType.JustSave && d.DeliveryStatus == EDeliveryStatus.Outbox) {
                        if (type == EGrabType.SaveAndTrySendInBackground) {
                            // The background variant awaits only the start of the task, not the
                            // send. A fresh Appointments instance is used for it.
                            await Task.Factory.StartNew(async () => {
                                Appointments sender = new Appointments();
                                // A successfully sent close broadcasts "refresh" through
                                // MessagingCenter so the screens reload.
                                try { if (await sender.sendMessageFromAppointmentV2(d, a)) if (d.Type == EAppointmentDetailType.CloseAppointment) MessagingCenter.Send(Parameters.get(), "refresh"); } catch {}
                                return;
                            });


                        }
                        else
                        {
                            Appointments sender = new Appointments();
                            try { if (await sender.sendMessageFromAppointmentV2(d, a)) if (d.Type == EAppointmentDetailType.CloseAppointment) MessagingCenter.Send(Parameters.get(), "refresh"); } catch { }
                        }
                    }

                    // Keeps the in-memory detail list in step without adding the same object
                    // twice.
                    if (a.Detail != null && !a.Detail.Contains(d))
                        a.Detail.Add(d);
                }
                #endregion

                return result;
            }
            catch (Exception e)
            {
                // Every failure is logged and then rethrown to the caller.
                await Log.WriteAsync(ETypeLog.Error, this.GetType().Name, "The following error has occurred in the function Appointments.grabMessage: " + e.Message, true);
                throw;
            }
        }

        /// <summary>
        /// Open appointments stored locally that are missing from open_list, matched by IDRemote
        /// plus provider UID, become Unassigned. If their newest detail is an outgoing close that
        /// was already sent, they become Finished instead. With uid_provider null, every open
        /// appointment whose provider UID is not empty is checked.
        /// </summary>
        internal async Task updateStatusToUnassigned(List<DTOAppointment> open_list, string uid_provider = null)
        {
            // Comparing one provider's server list against all stored appointments would unassign
            // the other providers' appointments. So a given provider UID must cover the whole
            // list.
            if (uid_provider != null && open_list.Where(reg => !reg.UIDProvider.Equals(uid_provider)).Count() > 0)
                throw new Exception("To check if any part has been deallocated everyone must belong to the same provider");

            List<DTOAppointment> db_list;

            using (DataBase db = new DataBase())
            {
                if (uid_provider == null)
                {
                    db_list = (await db.Statement.selectAsync<DTOAppointment>("     status = " + ((int)EAppointmentState.InProgress).ToString() + " AND uid_provider <> @uid", parameters: new List<StatementParameter>() { new StatementParameter("@uid", ParamType.STRING, "") }));
                }
                else
                {
                    db_list = (await db.Statement.selectAsync<DTOAppointment>("     status = " + ((int)EAppointmentState.InProgress).ToString() + " AND uid_provider = @uid", parameters: new List<StatementParameter>() { new StatementParameter("@uid", ParamType.STRING, uid_provider) }));
                }
            }

            foreach (DTOAppointment item in db_list)
            {
                if (open_list.Where(r => r.IDRemote == item.IDRemote && r.UIDProvider.Equals(item.UIDProvider)).Count() == 0)
                {
                    item.LocalStatus = EAppointmentState.Unassigned;

                    //Modification: 9/1/2020 | Confirm if previous appointment was closed to finish instead of unassign appointment
                    DTOAppointmentDetail last_detail;
                    using (DataBase db = new DataBase())
                    {
                        // Only the newest detail by temporary_mark counts. A later detail after
                        // the close keeps the appointment as Unassigned.
                        last_detail = await db.Statement.selectFirstIfExistsAsync<DTOAppointmentDetail>("ref_appointment = " + item.ID.ToString(), "temporary_mark DESC");
                    }

                    if (last_detail != null && last_detail.Type == EAppointmentDetailType.CloseAppointment && last_detail.Direction == EAppointmentDetailDirection.Out && last_detail.DeliveryStatus == EDeliveryStatus.Sent)
                    {
                        item.LocalStatus = EAppointmentState.Finished;
                        using (DataBase db = new DataBase())
                        {
                            Appointments a = new Appointments(db);
                            // A finished appointment also has its notification count cleared.
                            await a.deleteNotificationsCountAsync(item);
                        }
                    }

                    using (DataBase db = new DataBase())
                    {
                        db.Statement.update(item, true);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when the message must be treated as handled, either delivered or given up
        /// on. The detail is always saved afterwards, with AttemptToSend increased by one. When a
        /// report is passed, counters are kept per provider, and a missing provider entry is
        /// created on first use.
        /// </summary>
        public async Task<bool> sendMessageFromAppointmentV2(DTOAppointmentDetail msg, IDTOAppointment a, DTOSentReport report = null) {
            bool send = true;
            msg.IdRemote = a.IDRemote;

            DTOProviderSentReport report_provider = null;
            if(report != null)
            {
                report_provider = report.Reports.Where(reg => reg.UIDProvider.Equals(a.UIDProvider)).FirstOrDefault();
                if(report_provider == null)
                {
                    report_provider = new DTOProviderSentReport() { UIDProvider = a.UIDProvider };
                    report.Reports.Add(report_provider);
                }
            }

            await Log.WriteAsync(ETypeLog.Info, GetType().Name, "Trying to send message type '" + msg.Type.ToString() + "' from workorder: " + a.Address, true);

            try {
                using (DataBase db = createDataBaseConnection(true))
                {
                    Providers b = new Providers(db);
                    DTOProvider p = await b.getByUID(a.UIDProvider);

                    Appointments sm = new Appointments(db);
                    send = await sm.sendMessageV2(new DTOAppointmentDetailPackageToSend()
                                                                    {
                                                                        Detail = msg, 
                                                                        IDRemote = a.IDRemote,
                                                                        UIDProvider = a.UIDProvider,
                                                                        EndPoint = p.Endpoint,
                                                                        IDProvider = p.IdProvider
                                                                    });

                    db.acceptTransaction();
                }

                if (report_provider != null)
                    report_provider.MessagesSent++;

            } catch (WSException ex) {
                // The server says the appointment no longer belongs to this user. Retrying cannot
                // succeed, so the message is locked and counted as handled, and an issue is raised
                // below.
                if (ex.Message.Equals("Appointment is not assigned with this user<br>") ||
                    ex.Message.Equals("Appointment is not assigned with this user")) {

                    msg.DeliveryStatus = EDeliveryStatus.LockedByError;
                    send = true;

                } else if (ex.Message.Equals("The attachment could not be delivered")) {

                    // An attachment failure is retried until the attempt limit is reached, then
                    // locked. For example, with a limit of 5, the attempt whose counter is 4 is
                    // logged as "(5/5)" and left in Error, and the next failure locks it. In both
                    // cases send is true, but the status set here overrides Sent further down only
                    // when the message is locked.
                    if (msg.AttemptToSend < Parameters.MAX_ATTEMPT_TO_SEND_MESSAGE) {
                        msg.DeliveryStatus = EDeliveryStatus.Error;
                        await Log.WriteAsync(ETypeLog.Error, GetType().Name, "Image from " + a.Address + " can't be sent (" + (msg.AttemptToSend + 1).ToString() + "/" + Parameters.MAX_ATTEMPT_TO_SEND_MESSAGE.ToString() + ")", true);
                    } else {
                        msg.DeliveryStatus = EDeliveryStatus.LockedByError;
                        await Log.WriteAsync(ETypeLog.Error, GetType().Name, "Image from " + a.Address + " has exceeded the maximum sending attempt", true);
                    }
                    send = true;

                } else if (ex is ExceptionWebServiceNotOnline) {
                    msg.DeliveryStatus = EDeliveryStatus.Error;
                        
                    // When the service is offline the status is Error and send is false, so the
                    // message is retried no earlier than 60 seconds later.
                    send = false;

                } else {
                    send = false;
                }

                // Any web service error reschedules the message 60 seconds ahead, even when it is
                // then counted as handled.
                msg.ErrorDescription = ex.Error.Code.ToString() + " - " + ex.Error.Message;
                msg.ScheduledDelivery = DateTime.Now.AddSeconds(60);

                if(report_provider != null)
                {
                    report_provider.WithError++;
                    report_provider.LastError = ex.Message;
                }

            } catch (Exception ex) {
                // Unexpected errors leave the message in Error and reschedule it 60 seconds later.
                msg.DeliveryStatus = EDeliveryStatus.Error;
                msg.ErrorDescription = ex.Message;
                msg.ScheduledDelivery = DateTime.Now.AddSeconds(60);
                if (report_provider != null)
                {
                    report_provider.WithError++;
                    report_provider.LastError = ex.Message;
                }
                send = false;
            }

            msg.AttemptToSend++;

            // A handled close marks the appointment Finished. Any handled message ends as Sent
            // unless a branch above locked it.
            if (send) {
                await Log.WriteAsync(ETypeLog.OK, GetType().Name, "Sent message type '" + msg.Type.ToString() + "' from workorder: " + a.Address, true);

                if (msg.Type == EAppointmentDetailType.CloseAppointment) {
                    using (DataBase db = createDataBaseConnection(true)) {
                        DTOAppointment ap = await db.Statement.selectFirstIfExistsAsync<DTOAppointment>("id = " + msg.RefAppointment.ToString());
                        ap.LocalStatus = EAppointmentState.Finished;
                        await db.Statement.updateAsync(ap, true);
                        db.acceptTransaction();
                    }
                    await Log.WriteAsync(ETypeLog.OK, GetType().Name, "Workorder from: " + a.Address + " change her status to Finished", true);
                }

                if (msg.DeliveryStatus != EDeliveryStatus.LockedByError) msg.DeliveryStatus = EDeliveryStatus.Sent;
            }

            using (DataBase db = createDataBaseConnection(true)) {
                // The status, error text, schedule and attempt count are saved whatever the
                // outcome.
                await db.Statement.updateAsync(msg, true);
                db.acceptTransaction();
            }

            // A locked message opens an UploadWithErrors issue linked to the appointment, so the
            // user can act on it.
            if (msg.DeliveryStatus == EDeliveryStatus.LockedByError)
            {
                using (DataBase db = createDataBaseConnection(true))
                {
                    Issues i = new Issues(db);
                    DTOIssue issue = new DTOIssue();
                    issue.RefAppointment = msg.RefAppointment;
                    issue.Type = EIssueType.UploadWithErrors;
                    issue.Description = "El parte de la dirección: " + a.Address + " y número de aviso: " + a.ClaimInternalCode + " está pendiente de ser enviado en su totalidad. Pulse aquí para intentar solucionar la incidencia.";
                    await i.open(issue);
                    db.acceptTransaction();
                }
            }

            return send;
        }
    }
}
