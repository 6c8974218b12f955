/*
 * Fetches an appointment's documents from the provider's web API, fills in notification counts on
 * appointments, removes appointments already awaiting local close from a list, and resends or
 * checks for outgoing appointment messages left in the outbox or in error. The document download
 * reads the provider and its token from a local connection, closes it, and then builds the web
 * client; the client's token-refresh callback opens its own connection. The outgoing-message
 * methods first collect the IDs of appointments that have a provider and are in progress or
 * pending completion, then query detail rows limited to those IDs.
 */
using es.talsaro.pgamobile.v2.core.dto;
using es.talsaro.pgamobile.v2.dataaccess;
using es.talsaro.pgamobile.v2.interfaces;
using es.talsaro.utils.dataaccess;
using es.talsaro.utils.debug;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace es.talsaro.pgamobile.v2.core
{
    public partial class Appointments : Base
    {
        /// <summary>
        /// Returns null when any step throws. On the newer API path it returns an empty list when
        /// nothing is found. On the older path it also returns null when the first page is empty.
        /// </summary>
        public async Task<List<DTODocument>> getDocumentsFromRemote (IDTOAppointment a, EImageType type) {
            try
            {
                List<DTODocument> result = null;

                // Photo and Sketch map to 0, Sign maps to 3, and any other type maps to
                // int.MinValue; only the paged query below filters on this value.
                int typeint = (type == EImageType.Photo || type == EImageType.Sketch ? 0 : (type == EImageType.Sign ? 3 : int.MinValue));
                DTOProvider prov;
                string token;
                // The connection is only needed to read the provider and token, which are copied
                // into locals so the web calls run after it is closed.
                using (var db = this.createDataBaseConnection(true))
                {
                    var providersHelper = new Providers(db);
                    prov = await providersHelper.getByUID(a.UIDProvider);
                    token = await providersHelper.getTokenFromUidProvider(a.UIDProvider);
                }

                var gwebapi = await WebServiceWebAPI.create(prov.Endpoint, prov.IdProvider, true);
                
                // The callback reloads the provider, reassigning the captured prov, and forces a
                // new token using the credentials of the locally registered user. It opens a fresh
                // connection because the one above is already disposed.
                gwebapi.CreateNewTokenEvent = async () =>
                {
                    using (var db = this.createDataBaseConnection(true))
                    {
                        var providersHelper = new Providers(db);
                        prov = await providersHelper.getByUID(a.UIDProvider);
                        var i = new Users (db);
                        DTOUserRegistration user = await i.getUserLocalAsync (true);
                        return await providersHelper.forceUpdateTokenFromProvider(prov, user.Identifier, user.User, user.Password);
                    }
                };

                gwebapi.Token = token;

                // Providers at or above the version constant get a single unpaged query of the
                // work-order documents, filtered by the appointment's IDRemote. Older providers
                // are paged through the documents query by claim and type. The requested type only
                // affects the older branch.
                if (prov.APIVersion >= Parameters.MINOR_API_VERSION_FOR_GET_PHOTO_PREVIOUS)
                {
                   result = new List<DTODocument>();
                   var p = await gwebapi.getQuery<DTOResponseDocumentsSending>(new DTOQuery()
                   {
                       Limit = 0,
                       Start = 1,
                       Fields = new string[] { "id","base64" },
                       Filters = new DTOQueryFilter[] {
                            new DTOQueryFilter<int> () { Filter = "idDate", Value =  a.IDRemote }
                        },
                       Query = "documents_sending_in_workorder"
                   });
                    // Only the document list is null-checked; a null response or DocumentsSending
                    // would throw and end in the null return below.
                    if (p.response.DocumentsSending.Documents != null)
                    {
                        result.AddRange(p.response.DocumentsSending.Documents);
                    }
                }
                else
                {
                    // Paging stops when the reported page count equals the current page. For
                    // example, with Pages = 3, pages 1, 2 and 3 are requested and the loop exits
                    // after the third.
                    bool exit = false;
                    int page = 1;

                    do
                    {
                        var e = await gwebapi.getQuery<DTODocument>(new DTOQuery()
                        {
                            Limit = 25,
                            Start = page,
                            Query = "documents",
                            Pixels = 250,
                            Reduce = true,
                            Fields = new string[] { "id", "base64" },
                            Filters = new DTOQueryFilter[] {
                            new DTOQueryFilter<int> () { Filter = "idclaim", Type = "equal", Value = a.IDClaim },
                            new DTOQueryFilter<int> () { Filter = "type", Type = "equal", Value = typeint }
                        }
                        });
                        // The list is created only when page 1 has documents, so a claim with no
                        // documents of this type yields null rather than an empty list.
                        if (page == 1 && e.response.Documents.Count > 0)
                        {
                            result = new List<DTODocument>();
                        }

                        if (e.response.Pages == page)
                        {
                            exit = true;
                        }
                        else
                        {
                            page++;
                        }

                        if (e.response.Documents.Count > 0)
                        {
                            result.AddRange(e.response.Documents);
                        }



                    } while (exit == false);
                }

                //Añadimos la referencia del web service a la clase
                if(result != null)
                {
                    // Each returned document keeps a reference to the client built here, together
                    // with its token and refresh callback.
                    foreach (var item in result)
                    {
                        item.WS = gwebapi;
                    }
                }
                return result;

            }
            catch (Exception ex)
            {
                // The exception is neither logged nor rethrown, so callers see the same null as
                // for "no documents" on the older path.
                return null;
            }

        }


        /// <summary>
        /// Loads every notification row once and matches them to each appointment in memory by
        /// IDRemote and provider UID, using an ordinal, case-sensitive comparison. The appointments
        /// are updated in place.
        /// </summary>
        internal async Task updateNotificationStatusAsync(IList<DTOAppointment> l) {
            try
            {
                // Recogemos las appointments que pasamos y los distintos mensajes que hay
                List<DTONotification> list = null;
                using (var db = new DataBase(false))
                {
                    list = await db.Statement.selectAsync<DTONotification>();
                }
                
                foreach(DTOAppointment item in l)
                {
                    var tmp = list.Where(reg => reg.IDRemote == item.IDRemote && String.Equals(reg.UIDPRovider, item.UIDProvider)).ToList();
                    if (tmp.Count > 0)
                    {
                        // Example: matching rows with counts 2 (NewMessage) and 3 (another type)
                        // give a total of 5 and a message count of 2, so the type becomes
                        // NewMessage. With only the 3, it becomes Pending; if all counts are 0, it
                        // becomes None.
                        item.NotificationsCount = tmp.Sum (reg => reg.Count);
                        item.NotificationsCountTypeMessage = tmp.Sum(reg => (reg.Type == ENotificationType.NewMessage ? reg.Count : 0));
                        item.NotificationType = (item.NotificationsCount > 0 ? (item.NotificationsCountTypeMessage > 0 ? ENotificationType.NewMessage : ENotificationType.Pending) : ENotificationType.None);
                    }
                    else
                    {
                        item.NotificationsCount = 0;
                        item.NotificationsCountTypeMessage = 0;
                        item.NotificationType = ENotificationType.None;
                    }
                }

            }
            catch (Exception ex)
            {
                // The error is logged and then rethrown, so the caller still sees the failure and
                // the appointments may be left partly updated.
                await Log.WriteAsync(ETypeLog.Error, this.GetType().Name, "The following error has occurred in the function Appointments.updateNotificationStatusAsync: " + ex.Message, true);
                throw;
            }
            

        }

        /// <summary>
        /// Takes the provider from the first element only, so every appointment in the list is
        /// treated as belonging to that provider. An empty list does nothing.
        /// </summary>
        internal async Task deletePendingToCloseAppointmentsFromList(List<DTOAppointment> l)
        {
            if (l.Count > 0)
            {
                using (var db = this.createDataBaseConnection(true))
                {
                    //Seleccionamos los elementos pendientes de cerrar
                    var list = await db.Statement.selectAsync<DTOAppointment>("       status = " + ((int)EAppointmentState.PendingCompletion).ToString() + " AND uid_provider = '" + (l[0].UIDProvider ?? "").Replace("'", "''") + "'");
                    foreach (var item in list)
                    {
                        //Buscamos el elemento en el listado de appointments
                        var found = l.Where(reg => reg.IDRemote == item.IDRemote).FirstOrDefault();
                        if (found != null)
                        {
                            //Lo quitamos del listado
                            l.Remove(found);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Sends every outgoing CloseAppointment message still in the outbox or in error for active
        /// appointments. It returns true on every path, including when there is nothing to send, so
        /// a send that fails inside the helper is not reflected in the result.
        /// </summary>
        public async Task<bool> sendClosePendings()
        {
            List<DTOAppointmentDetail> list = null;
            List<string> ids = new List<string>();
            List<DTOAppointment> appointments;
            // The appointments are kept in a local list so each message can be paired with its
            // appointment after the connection closes.
            using (var db = this.createDataBaseConnection(false))
            {

                appointments = await db.Statement.selectAsync<DTOAppointment>("     uid_provider <> ''  AND status IN (" + ((int)EAppointmentState.InProgress).ToString() + ", " + ((int)EAppointmentState.PendingCompletion).ToString() + ", " + ((int)EAppointmentState.PendingCompletion).ToString() + ")");

                foreach (DTOAppointment appointment in appointments)
                {
                    ids.Add(appointment.ID.ToString());
                }
                if (ids.Count == 0)
                {
                    return true;
                }

                // Ordering by appointment descending and then by temporary_mark ascending sends
                // each appointment's messages in mark order.
                list = await db.Statement.selectAsync<DTOAppointmentDetail>("     direction = " + ((int)EAppointmentDetailDirection.Out).ToString() + " AND delivery_status IN (" + ((int)EDeliveryStatus.Outbox).ToString() + ", " + ((int)EDeliveryStatus.Error).ToString() + ")  AND type = " + ((int)EAppointmentDetailType.CloseAppointment).ToString() + " AND ref_appointment IN (" + es.talsaro.utils.dataaccess.Utils.buildInString(ids.ToArray(), false) + ") ", "ref_appointment DESC, temporary_mark ASC");
            }

            if (list.Count > 0)
            {
                Appointments ahelper = new Appointments();

                foreach (DTOAppointmentDetail msg in list)
                    {
                    // The appointment is looked up by RefAppointment. Because the query was
                    // limited to these IDs, a match is expected; if there is none, null is passed.
                    await ahelper.sendMessageFromAppointmentV2(msg, appointments.Where(reg => reg.ID == msg.RefAppointment).FirstOrDefault(), null);
                }
                return true;
            } else { 
                return true;
            }
        }

        /// <summary>
        /// Counts outgoing details of any type in the outbox or in error, regardless of the
        /// appointment's state or provider.
        /// </summary>
        public async Task<bool> ExistsStoredMessagesToSend()
        {
            using (var db = this.createDataBaseConnection(false))
            {
               return (await db.Statement.selectAsync<DTOAppointmentDetail>("     direction = " + ((int)EAppointmentDetailDirection.Out).ToString() + " AND delivery_status IN (" + ((int)EDeliveryStatus.Outbox).ToString() + ", " + ((int)EDeliveryStatus.Error).ToString() + ") ")).Count > 0;
            }
        }

        /// <summary>
        /// Like the method above, but only counts messages belonging to appointments that have a
        /// provider and are in progress or pending completion. It returns false when no such
        /// appointment exists and, unlike sendClosePendings, includes every detail type.
        /// </summary>
        public async Task<bool> ExistsStoredMessagesToSendV2()
        {
            List<string> ids = new List<string>();
            using (var db = this.createDataBaseConnection(false))
            {
                foreach (DTOAppointmentBase appointment in await db.Statement.selectAsync<DTOAppointmentBase>("     uid_provider <> ''  AND status IN (" + ((int)EAppointmentState.InProgress).ToString() + ", " + ((int)EAppointmentState.PendingCompletion).ToString() + ", " + ((int)EAppointmentState.PendingCompletion).ToString() + ")"))
                {
                    ids.Add(appointment.ID.ToString());
                }
                if (ids.Count == 0)
                {
                    return false;
                }

                return (await db.Statement.selectAsync<DTOAppointmentDetail>("     direction = " + ((int)EAppointmentDetailDirection.Out).ToString() + " AND delivery_status IN (" + ((int)EDeliveryStatus.Outbox).ToString() + ", " + ((int)EDeliveryStatus.Error).ToString() + ")  AND ref_appointment IN (" + es.talsaro.utils.dataaccess.Utils.buildInString(ids.ToArray(), false) + ") ", "ref_appointment DESC, temporary_mark ASC")).Count > 0;
            }
        }
    }
}
