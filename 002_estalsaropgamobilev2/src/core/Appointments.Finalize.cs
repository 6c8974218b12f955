/*
 * Finalizes appointments and loads their related data from the local database. finalize first runs
 * grabNotGrabedMessages, which sorts the appointment's details into updates, deletions and sends.
 * It then checks the provider's photograph rule, saves a CloseAppointment detail, writes the
 * appointment back and bumps a finished counter in Options. getSummary groups an already loaded
 * detail list by kind. The Complete* helpers fill Detail, Thirds and Phones for a batch of
 * appointments with one IN query each. getDocumentFromRemote fetches a single document through the
 * web service carried on the document itself.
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
        #region Return
        /// <summary>
        /// Returns true only when every pending detail was grabbed without failure. Details are
        /// first sorted into separate lists, and each non-empty list is then processed with its own
        /// connection and its own acceptTransaction call. The four lists are built fully before any
        /// change is made to a.Detail, because removing items while the Where queries are still
        /// enumerating it would invalidate them.
        /// </summary>
        internal async Task<Boolean> grabNotGrabedMessages(DTOAppointment a, EGrabType grab_Type = EGrabType.SaveAndTrySendInBackground)
        {
            bool p = true;
            List<DTOAppointmentDetail> list_to_grab = new List<DTOAppointmentDetail>();
            List<DTOAppointmentDetail> list_to_delete = new List<DTOAppointmentDetail>();
            List<DTOAppointmentDetail> list_to_update = new List<DTOAppointmentDetail>();
            List<DTOAppointmentDetail> list_to_ungrab = new List<DTOAppointmentDetail>();
            try
            {
                // Stored scale details that hold at least one scale are rewritten later. Stored
                // details of any other type, or stored scales with an empty list, are left alone.
                foreach (DTOAppointmentDetail reg in a.Detail.Where(reg => reg.DeliveryStatus == EDeliveryStatus.Stored))
                {
                    if (reg.Type == EAppointmentDetailType.Scales && reg.ValueDetailScale.ListDTOScales.Count > 0)
                    {
                        list_to_update.Add(reg);
                    }
                }
                // A PendingToGrab detail whose collection (scales, vehicles, employees or injured)
                // is empty is dropped instead of sent. For example, a Vehicle detail with 0
                // vehicles goes to list_to_delete, while a Vehicle detail with 1 vehicle, or any
                // Image detail, goes to list_to_grab.
                foreach (DTOAppointmentDetail reg in a.Detail.Where(reg => reg.DeliveryStatus == EDeliveryStatus.PendingToGrab))
                {
                    if (reg.Type == EAppointmentDetailType.Scales && reg.ValueDetailScale.ListDTOScales.Count == 0)
                    {
                        list_to_delete.Add(reg);
                    }
                    else
                    if (reg.Type == EAppointmentDetailType.Vehicle && reg.ValueDetailVehicle.Vehicles.Count == 0)
                    {
                        list_to_delete.Add(reg);
                    }
                    else
                    if (reg.Type == EAppointmentDetailType.Employee && reg.ValueDetailEmployee.Employees.Count == 0)
                    {
                        list_to_delete.Add(reg);
                    }
                    else
                    if (reg.Type == EAppointmentDetailType.Injured && reg.ValueDetailInjured.Injureds.Count == 0)
                    {
                        list_to_delete.Add(reg);
                    }
                    else
                    {
                        list_to_grab.Add(reg);
                    }
                }
                // Each dropped detail always leaves the in-memory list. It is deleted from the
                // database only when TemporaryMark is greater than zero; with a mark of zero or
                // below it is only removed from a.Detail.
                if (list_to_delete.Count > 0)
                {
                    using (DataBase db = createDataBaseConnection(true))
                    {
                        foreach (DTOAppointmentDetail reg in list_to_delete)
                        {
                            a.Detail.Remove(reg);
                            if (reg.TemporaryMark > 0)
                            {
                                await db.Statement.deleteAsync(reg);
                            }
                        }
                        db.acceptTransaction();
                    }
                }
                // A fresh Appointments instance bound to this connection does the sending, so all
                // grabMessage calls in this loop share one connection and one transaction.
                if (list_to_grab.Count > 0)
                {
                    using (DataBase db = createDataBaseConnection(true))
                    {
                        Appointments app = new Appointments(db);
                        foreach (DTOAppointmentDetail reg in list_to_grab)
                        {
                            try
                            {
                                EGrabType grt = grab_Type;
                                // A signature image is always saved with JustSave, whatever
                                // grab_Type the caller passed. Every other detail uses the
                                // caller's grab type, which defaults to
                                // SaveAndTrySendInBackground.
                                if (reg.Type == EAppointmentDetailType.Image && reg.ValueDetailImage.Type == EImageType.Sign)
                                {
                                    grt = EGrabType.JustSave;
                                }
                                Boolean grb = await app.grabMessage(a, reg, grt);
                                // A detail that grabMessage reports as not grabbed is remembered
                                // here so it can be taken out of a.Detail once all loops have
                                // finished.
                                if (!grb)
                                {
                                    list_to_ungrab.Add(reg);
                                }
                                // The result is combined with a logical AND, so a single false
                                // stays false for the rest of the loop while the remaining details
                                // are still attempted.
                                p = grb && p;
                            }
                            catch
                            {
                                // An exception from one detail is swallowed so the loop continues
                                // with the next one. It marks the whole result false, but that
                                // detail is not added to list_to_ungrab, so it stays in a.Detail.
                                p = false;
                            }
                        }
                        db.acceptTransaction();
                    }
                }
                // The rewrite of stored scale details runs after the grab loop and in its own
                // transaction, so a failed grab does not stop these updates.
                if (list_to_update.Count > 0)
                {
                    using (DataBase db = createDataBaseConnection(true))
                    {
                        foreach (DTOAppointmentDetail reg in list_to_update)
                        {
                            await db.Statement.updateAsync(reg, true);
                        }
                        db.acceptTransaction();
                    }
                }
                // Only details whose grab returned false are removed here, after all database work
                // is done. They are taken out of the in-memory appointment and not deleted from
                // the database.
                if (list_to_ungrab.Count > 0)
                {
                    foreach (DTOAppointmentDetail reg in list_to_ungrab)
                    {
                        a.Detail.Remove(reg);
                    }
                }
                return p;
            }
            catch (Exception e)
            {
                // Only errors outside the per-detail try, such as the delete or update steps,
                // reach this handler. They are logged and rethrown, so a transaction whose
                // acceptTransaction was not yet reached is disposed without it.
                await Log.WriteAsync(ETypeLog.ERROR, GetType().Name, "The following error has occurred in the function Appointments.grabNotGrabedMessages: " + e.Message, true);
                throw;
            }
        }
        /// <summary>
        /// Does nothing unless the appointment has a provider UID. In that case it obtains a web
        /// service client with a token and attaches a CreateNewTokenEvent handler to it. The value
        /// returned is p, which starts true and is not reassigned here.
        /// </summary>
        internal async Task<Boolean> checkIfCanFinalizeAppoinment(IDTOAppointment a)
        {
            bool p = true;
            if (!String.IsNullOrWhiteSpace(a.UIDProvider))
            {
                WebServiceWebAPI ws;
                using (DataBase db= createDataBaseConnection(true) )
                {
                    ws = await WebServiceWebAPI.createAndGetToken(db, a.UIDProvider);
                    db.acceptTransaction();
                }
                // When a new token is needed, the handler opens its own connection, loads the
                // provider and the locally stored user, and asks the provider to refresh the token
                // with that user's identifier, user name and password. The finally block calls
                // acceptTransaction even when the refresh throws.
                ws.CreateNewTokenEvent = async () =>
                {
                    using (DataBase db = createDataBaseConnection(true))
                    {
                        try
                        {
                            Providers provhelper = new Providers(db);
                            DTOProvider p = await provhelper.getByUID(a.UIDProvider);
                            Users uhelper = new Users(db);
                            DTOUserRegistration us = await uhelper.getUserLocalAsync(true);
                            return await provhelper.forceUpdateTokenFromProvider(p, us.Identifier, us.User, us.Password);
                        }
                        finally
                        {
                            db.acceptTransaction();
                        }
                    }
                };
            }
            return p;
        }
        /// <summary>
        /// Returns false only when the provider-specific option is true, Detail is not null, and
        /// fewer than three Image details have type Photo. For example, with the option on and two
        /// photos plus one signature, the count is 2 and the result is false. With a null Detail
        /// the check passes.
        /// </summary>
        internal async Task<Boolean> verifyIfMustSendingPhotographiesToFinalize(DTOAppointment a)
        {
            Boolean requierePhotography = false;
            using (Options ohelper = new Options(this.createDataBaseConnection(true)))
            {
                // The option key is the constant name joined to the provider UID with an
                // underscore, so each provider has its own setting.
                requierePhotography = (await ohelper.getOptionAsync(Options.DRANONIXREQUIRE_THREE_PHOTOGRAPHY + "_" + a.UIDProvider, "")).ValueBool;
            }
            if (requierePhotography && a.Detail != null)
            {
                if ((a.Detail.Where(reg => reg.Type == EAppointmentDetailType.Image).Where(reg => reg.ValueDetailImage.Type == EImageType.Photo)).Count()<3)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Throws on every blocking condition rather than returning false. The false path is used
        /// only when the final database update reports no change, and even then p is forced to
        /// true. Both branches call grabNotGrabedMessages first, so empty pending details are
        /// dropped and the rest are sent before the close message is added.
        /// </summary>
        internal async Task<Boolean> finalize(DTOAppointment a, DTOAppointmentDetailCloseAppointment detail = null)
        {
            Boolean p = false;
            try
            {
                if (!String.IsNullOrWhiteSpace(a.UIDProvider))
                {
                    // A PGA-WebCol completion is refused unless the provider is either a
                    // collaborators group or has PGA-WebCol enabled. This check runs before
                    // anything is grabbed or saved.
                    if (detail != null && detail.CompletionType == ECompletionType.FinalizeInPGAWebCol)
                    {
                        using (DataBase db = this.createDataBaseConnection(false))
                        {
                            Providers ph = new Providers(db);
                            var prov = await ph.getByUID(a.UIDProvider);
                            if (!prov.IsGroupCollaborators && !prov.isEnabledPGAWebCol)
                            {
                                throw new Exception("To finalize the workorder in PGA-WebCol the provider must have the service enabled");
                            }
                        }
                    }
                    if (await grabNotGrabedMessages(a))
                    {
                        // The photograph rule is checked only after pending messages have been
                        // grabbed, because grabNotGrabedMessages can remove details from a.Detail
                        // and change the photo count.
                        if (!await verifyIfMustSendingPhotographiesToFinalize(a))
                        {
                            throw new Exception("To finalize the workorder need sending almots 3 photographies");
                        }
                        // With no close detail from the caller, a default one is built with
                        // distance 0, empty observations and WrongMeasuredDistance false.
                        if (detail == null)
                        {
                            detail = new DTOAppointmentDetailCloseAppointment()
                            {
                                DistanceOfTheDomicileOfTheInsured = 0,
                                ObservationsByInsured = "",
                                WrongMeasuredDistance = false
                            };
                        }
                        // The close message is saved only locally, as an outgoing Outbox detail,
                        // and its failure aborts finalization.
                        if (!await grabMessage(a, new DTOAppointmentDetail()
                        {
                            Type = EAppointmentDetailType.CloseAppointment,
                            DeliveryStatus = EDeliveryStatus.Outbox,
                            Direction = EAppointmentDetailDirection.Out,
                            ObjectValue = detail
                        }, EGrabType.JustSave))
                        {
                            throw new Exception("it has not been posible change state of this workorder");
                        }
                    }
                    else
                    {
                        throw new Exception("Ha ocurrido un error durante la subida de la firma");
                    }
                }
                else
                {
                    // Without a provider, a failed grab of pending messages or of the close
                    // message does not stop the process. LocalStatus is set to Finished in this
                    // branch in any case.
                    if (await grabNotGrabedMessages(a))
                    {
                        if (detail == null)
                        {
                            detail = new DTOAppointmentDetailCloseAppointment()
                            {
                                DistanceOfTheDomicileOfTheInsured = 0,
                                ObservationsByInsured = "",
                                WrongMeasuredDistance = false
                            };
                        }
                        await grabMessage(a, new DTOAppointmentDetail()
                        {
                            Type = EAppointmentDetailType.CloseAppointment,
                            DeliveryStatus = EDeliveryStatus.Outbox,
                            Direction = EAppointmentDetailDirection.Out,
                            ObjectValue = detail
                        }, EGrabType.JustSave);
                    }
                    // Only appointments without a provider get LocalStatus set here. Provider
                    // appointments are written back with whatever status they already have.
                    a.LocalStatus = EAppointmentState.Finished;
                }
                using (DataBase db = createDataBaseConnection(true))
                {
                    p = await db.Statement.updateAsync(a, true);
                    db.acceptTransaction();
                }
                // A false result from updateAsync is treated as the appointment already having
                // been finished. It is logged at EQD level and the method still reports success.
                if (!p)
                {
                    p = true;
                    await Log.WriteAsync(ETypeLog.EQD, GetType().Name, "The appointment with IdRemote = " + a.IDRemote + "already met LocalStatus = " + EAppointmentState.Finished, true);
                }
                // The counter of finished appointments is incremented on every path that reaches
                // this point, including the already-finished case above.
                using (Options options = new Options())
                {
                    options.LastAccountAppointmentsFinished = options.LastAccountAppointmentsFinished + 1;
                }
                return p;
            }
            catch(Exception e)
            {
                await Log.WriteAsync(ETypeLog.ERROR, GetType().Name, "The following error has occurred in the function Appointments.finalize: " + e.Message, true);
                throw;
            }
        }
        /// <summary>
        /// Returns five lists indexed by kind: 0 photos, 1 sketches, 2 scales, 3 work done, 4
        /// signatures. Any Image detail whose ObjectValue is not a DTOAppointmentDetailImage makes
        /// the cast throw, and the exception is logged and rethrown.
        /// </summary>
        internal async Task<List<DTOAppointmentDetail>[]> getSummary(IDTOAppointment a)
        {
            try
            {
                List<DTOAppointmentDetail>[] p = new List<DTOAppointmentDetail>[5];
                p[0] = a.Detail.Where(r => r.Type == EAppointmentDetailType.Image).ToList();
                // Signatures and sketches are taken from p[0] while it still holds every image.
                // p[0] is narrowed to photos only after that, so moving that line earlier would
                // leave slots 1 and 4 empty.
                p[4] = p[0].Where(r => ((DTOAppointmentDetailImage)r.ObjectValue).Type == EImageType.Sign).ToList();
                p[1] = p[0].Where(r => ((DTOAppointmentDetailImage)r.ObjectValue).Type == EImageType.Sketch).ToList();
                p[0] = p[0].Where(r => ((DTOAppointmentDetailImage)r.ObjectValue).Type == EImageType.Photo).ToList();
                p[2] = a.Detail.Where(r => r.Type == EAppointmentDetailType.Scales).ToList();
                p[3] = a.Detail.Where(r => r.Type == EAppointmentDetailType.WorkDone).ToList();
                return p;
            }
            catch (Exception e)
            {
                await Log.WriteAsync(ETypeLog.ERROR, GetType().Name, "The following error has occurred in the function Appointments.getSummary: " + e.Message, true);
                throw;
            }
            
        }
        /// <summary>
        /// Loads every stored detail whose appointment reference equals a.ID and returns them in
        /// ascending TemporaryMark order. This is the same order that
        /// CompleteMessagesFromAppointment applies.
        /// </summary>
        internal async Task<List<DTOAppointmentDetail>> GetAllMessagesFromAppointment(DTOAppointmentBase a)
        {
            try
            {
                using (DataBase db = this.createDataBaseConnection(true))
                {
                    var messages = await db.Statement.selectAsync<DTOAppointmentDetail>(new StatementOptions()
                    {
                        Filters = new List<Filter>()
                        {
                            new Filter()
                            {
                                Name = "DTOAppointmentDetailRefAppointment",
                                ObjectValue = a.ID
                            }
                        }
                    });
                    // Sorting happens in memory after the query, so the order does not depend on
                    // the order of rows returned by the database.
                    return messages.OrderBy(reg => reg.TemporaryMark).ToList();
                }
            }
            catch (Exception e)
            {
                await Log.WriteAsync(ETypeLog.ERROR, GetType().Name, "The following error has occurred in the function Appointments.getSummary: " + e.Message, true);
                throw;
            }

        }
        #endregion
        #region Optional
        /// <summary>
        /// Complete messages data
        /// </summary>
        /// <param name="l">Appointments to complete</param>
        private async Task CompleteMessagesFromAppointment(List<DTOAppointment> l)
        {
            // Uses one IN query over all appointment IDs instead of one query per appointment,
            // then splits the rows in memory.
            List<DTOAppointmentDetail> messages = null;
            List<int> list = new List<int>();
            // Create list of identifiers
            foreach (var r in l)
            {
                list.Add(r.ID);
            }
            // Get messages
            try
            {
                using (DataBase db = createDataBaseConnection(true))
                {
                    messages= await db.Statement.selectAsync<DTOAppointmentDetail>(new StatementOptions()
                    {
                        Filters = new List<Filter>()
                        {
                            new Filter()
                            {
                                Name = "DTOAppointmentDetailRefAppointment",
                                ObjectValue = list,
                                Type=EFilterType.IN
                            }
                        }
                    });
                }
                // A null result leaves every appointment's Detail as it was. An empty result
                // instead sets each Detail to an empty list in the loop below.
                if (messages == null) return;
            }
            catch (Exception e)
            {
                await Log.WriteAsync(ETypeLog.ERROR, GetType().Name, "The following error has occurred in the function Appointments.CompleteMessagesFromAppointment: " + e.Message, true);
                throw;
            }
            // Add messages
            foreach (var r in l)
            {
                // Each appointment receives only the messages whose RefAppointment matches its ID,
                // ordered by TemporaryMark. Any existing Detail list is replaced, not merged.
                r.Detail = messages.Where(reg => reg.RefAppointment == r.ID).OrderBy(reg=>reg.TemporaryMark).ToList();
            }
            return;
        }
        /// <summary>
        /// Complete thirds data
        /// </summary>
        /// <param name="l">Appointments to complete</param>
        private async Task CompleteThirdsFromAppointment(List<DTOAppointment> l)
        {
            // Same batching as the messages loader, but the rows are DTOResponseThird filtered on
            // their appointment reference, with no ordering applied.
            List<DTOResponseThird> thirds = null;
            List<int> list = new List<int>();
            // Create list of identifiers
            foreach (var r in l)
            {
                list.Add(r.ID);
            }
            // Get thirds
            try
            {
                using (DataBase db = createDataBaseConnection(true))
                {
                    thirds = await db.Statement.selectAsync<DTOResponseThird>(new StatementOptions()
                    {
                        Filters = new List<Filter>()
                        {
                            new Filter()
                            {
                                Name = "DTOResponseThirdRefAppointment",
                                ObjectValue = list,
                                Type=EFilterType.IN
                            }
                        }
                    });
                }
                // A null result leaves Thirds untouched on every appointment.
                if (thirds == null) return;
            }
            catch (Exception e)
            {
                await Log.WriteAsync(ETypeLog.ERROR, GetType().Name, "The following error has occurred in the function Appointments.CompleteThirdsFromAppointment: " + e.Message, true);
                throw;
            }
            // Add thirds
            foreach (var r in l)
            {
                // Each appointment's Thirds list is replaced by the matching rows, which gives an
                // empty list when none match.
                r.Thirds = thirds.Where(reg=>reg.RefAppointment == r.ID).ToList();
            }
            return;
        }
        /// <summary>
        /// Complete phones data
        /// </summary>
        /// <param name="l">Appointments to complete</param>
        private async Task CompletePhonesFromAppointment(List<DTOAppointment> l)
        {
            // Same batching again, for phone rows keyed by their appointment reference.
            List<DTOPhone> phones = null;
            List<int> list = new List<int>();
            // Create list of identifiers
            foreach (var r in l)
            {
                list.Add(r.ID);
            }
            // Get phones
            try
            {
                using (DataBase db = createDataBaseConnection(true))
                {
                    phones = await db.Statement.selectAsync<DTOPhone>(new StatementOptions()
                    {
                        Filters = new List<Filter>()
                        {
                            new Filter()
                            {
                                Name = "DTOPhoneRefAppointment",
                                ObjectValue = list,
                                Type=EFilterType.IN
                            }
                        }
                    });
                }
                // A null result leaves Phones untouched on every appointment.
                if (phones == null) return;
            }
            catch (Exception e)
            {
                await Log.WriteAsync(ETypeLog.ERROR, GetType().Name, "The following error has occurred in the function Appointments.CompleteThirdsFromAppointment: " + e.Message, true);
                throw;
            }
            // Add phones
            foreach (var r in l)
            {
                // Each appointment's Phones list is replaced by the rows whose RefAppointment
                // equals its ID, kept in the order the query returned them.
                r.Phones = phones.Where(reg => reg.RefAppointment == r.ID).ToList();
            }
            return;
        }
        /// <summary>
        /// Queries the documents resource through the client stored on d, requesting only the id
        /// and base64 fields, with an equality filter on d.ID and a page of up to 25 rows starting
        /// at 1.
        /// </summary>
        public async Task<DTODocument> getDocumentFromRemote(DTODocument d)
        {
            WebServiceWebAPI ws = d.WS;
            var response = await ws.getQuery<DTODocument>(new DTOQuery()
            {
                Limit = 25,
                Start = 1,
                Reduce = false,
                Query = "documents",
                Fields = new string[] { "id", "base64" },
                Filters = new DTOQueryFilter[] { new DTOQueryFilter<int>()
                                                {
                                                    Filter="id",
                                                    Type="equal",
                                                    Value=d.ID
                                                } }
            });
            // Only the first returned document is used. The caller's WS is copied onto it so later
            // remote calls made with the returned object still have a client. An empty result
            // throws with the requested ID in the message.
            if (response.response.Documents.Count > 0)
            {
                response.response.Documents[0].WS = d.WS;
                return response.response.Documents[0];
            }
            else
            {
                throw new Exception("Document with ID " + d.ID.ToString() + " not exists");
            }
        }
        #endregion
    }
}
