/*
 * Tracks DTOIssue records for appointments. findIssues scans detail rows left at delivery status 1
 * for more than five minutes and opens an UploadWithErrors issue for each appointment found; open
 * keeps at most one issue per appointment and type. resolve requeues the failing details and
 * resends them, while checkIfCanBeIgnored and ignoreIssue let the user drop an issue, optionally
 * marking the appointment Finished. Only UploadWithErrors is handled; any other type throws.
 */
using System;
using System.Collections.Generic;
using es.talsaro.pgamobile.v2.core.dto;
using System.Threading.Tasks;
using es.talsaro.pgamobile.v2.dataaccess;
using System.Linq;

namespace es.talsaro.pgamobile.v2.core
{
    public class Issues : Base
    {
        /// <summary>
        /// findIssues passes its own open DataBase so that work shares that connection.
        /// </summary>
        internal Issues(DataBase database = null) : base(database)
        {
        }

        public async Task<bool> open(DTOIssue issue)
        {
            DTOIssue issue0 = null;
            using (DataBase db = createDataBaseConnection(true))
            {
                // Upsert keyed by appointment and type: an existing issue only gets the new
                // Description, otherwise the issue is inserted.
                issue0 = await db.Statement.selectFirstIfExistsAsync<DTOIssue>("ref_appointment = " + issue.RefAppointment.ToString() + " AND type = " + ((int)issue.Type).ToString());
                if (issue0 == null)
                {
                    return await db.Statement.insertAsync(issue);
                }
                issue0.Description = issue.Description;
                return await db.Statement.updateAsync(issue0, true);
            }
        }

        public async Task<bool> resolve(DTOIssue issue)
        {
            if (issue.Type == EIssueType.UploadWithErrors)
            {
                return await resolveUploadWithErrors(issue);
            }
            throw new System.Exception("Unkonwn type of issue to resolve");
        }

        public async Task<DTOIssueIgnoreAction> checkIfCanBeIgnored(DTOIssue issue)
        {
            if (issue.Type == EIssueType.UploadWithErrors)
            {
                return await checkIfCanBeIgnoredUploadWithErrors(issue);
            }
            throw new System.Exception("Unkonwn type of issue to resolve");
        }

        /// <summary>
        /// Counts CloseAppointment details in Error or Outbox status whose AttemptToSend has
        /// reached Parameters.MAX_ATTEMPT_TO_SEND_MESSAGE. With any such detail it returns an
        /// action asking for confirmation; otherwise it returns null, meaning no question is
        /// needed.
        /// </summary>
        private async Task<DTOIssueIgnoreAction> checkIfCanBeIgnoredUploadWithErrors(DTOIssue issue)
        {
            using (DataBase db = createDataBaseConnection(true))
            {
                var a = new Appointments(db);
                DTOAppointment ap = await a.getLocalAsync(issue.RefAppointment, false);
                IEnumerable<DTOAppointmentDetail> detail_w_error = ap.Detail.Where(reg => (reg.DeliveryStatus == EDeliveryStatus.Error || reg.DeliveryStatus == EDeliveryStatus.Outbox) && reg.Type == EAppointmentDetailType.CloseAppointment);
                int count = detail_w_error.Where(reg => reg.AttemptToSend >= Parameters.MAX_ATTEMPT_TO_SEND_MESSAGE).Count();
                if (count > 0) {
                  DTOIssueIgnoreAction a0 = new DTOIssueIgnoreAction()
                  {
                    Issue = issue,
                    MessageToRequest = "Si ignora esta advertencia el parte siempre aparecerá pendiente de envio, ¿desea marcarlo como finalizado?"
                  };
                    return a0;
                }
                return null;
            }            
        }
        public async Task<bool> ignoreIssue(DTOIssue issue, DTOIssueIgnoreAction action = null)
        {
            bool result = true;
            using (DataBase db = createDataBaseConnection(true))
            {
                if (action != null)
                {
                    // The action must be the one built for this issue; a mismatch throws before
                    // anything changes.
                    if (action.Issue != issue)
                    {
                        throw new System.Exception("This issue not correspond with action");
                    }
                    // A positive Response marks the appointment Finished. A negative one, or no
                    // action at all, only deletes the issue.
                    if (action.Response)
                    {
                        if (action.Issue.Type == EIssueType.UploadWithErrors)
                        {
                            var a = new Appointments(db);
                            DTOAppointment ap = await a.getLocalAsync(issue.RefAppointment, false);
                            ap.LocalStatus = EAppointmentState.Finished;
                            result = await a.modifyLocalAsync(ap);
                        }
                        else
                        {
                            throw new System.Exception("Unkonwn type of issue to resolve with ignore action");
                        }
                    }                    
                }
                // The issue is deleted only when the appointment update succeeded, or when none
                // was needed.
                if (result) {
                    await db.Statement.deleteAsync(issue);
                }                
            }
            return result;
        }

        private async Task<bool> resolveUploadWithErrors(DTOIssue issue)
        {
            bool result = true;
            IEnumerable<DTOAppointmentDetail> detail_w_error;
            DTOAppointment ap;
            using (DataBase db = createDataBaseConnection(true))
            {
                var a = new Appointments(db);
                ap = await a.getLocalAsync(issue.RefAppointment, false);
                // Unlike the ignore check, this takes Error and Outbox details of every type. The
                // query is deferred and is enumerated again after the connection closes; the reset
                // rows still match because they now have Outbox status.
                detail_w_error = ap.Detail.Where(
                    reg => (reg.DeliveryStatus == EDeliveryStatus.Error || reg.DeliveryStatus == EDeliveryStatus.Outbox)
                );
                foreach (var detail_error in detail_w_error)
                {
                    // Resets the attempt counter so the send logic treats each detail as new.
                    detail_error.AttemptToSend = 0;
                    detail_error.DeliveryStatus = EDeliveryStatus.Outbox;
                    bool val = await db.Statement.updateAsync(detail_error, true);
                    // One failed update makes result false, so the issue is kept and the
                    // transaction is not accepted.
                    result = val && result;
                }
                if (result)
                {
                    if (await db.Statement.deleteAsync(issue))
                    {
                        db.acceptTransaction();
                    }
                }
                    
            }
            if (result && detail_w_error != null)
            {
                foreach (var det in detail_w_error)
                {
                    // Each detail is resent through a new Appointments instance. Awaiting StartNew
                    // with an async lambda waits only until the send has started, so its outcome
                    // does not affect result.
                    await Task.Factory.StartNew(async (to_send) =>
                    {
                        var d = (DataToSend)to_send;
                        var a = new Appointments();
                        await a.sendMessageFromAppointmentV2(d.detail, d.appointment);
                    }, new DataToSend() { appointment = ap, detail = det});
                }
            }
            return result;
        }

        public async Task<List<DTOIssue>> getList()
        {
            using (DataBase db = createDataBaseConnection(true))
            {
                return await db.Statement.selectAsync<DTOIssue>("");
            }
        }

        public async Task findIssues(EIssueType type)
        {
            if (type == EIssueType.UploadWithErrors)
            {
                // Cutoff is five minutes ago: at 12:00, a detail scheduled at 11:54 is selected
                // and one at 11:56 is not. Ticks are compared because scheduled_delivery is
                // queried as a tick count.
                DateTime max_time = DateTime.Now.AddMinutes(-5);
                List < DTOAppointmentDetail > regs;
                using (DataBase db = createDataBaseConnection(true)) {                    
                    regs = await db.Statement.selectAsync<DTOAppointmentDetail>("delivery_status = 1 AND scheduled_delivery <= " + max_time.Ticks.ToString(), null);
                }

                foreach (var item in regs) {
                    using (DataBase db = createDataBaseConnection(true))
                    {
                        var a0 = new Appointments(db);
                        DTOAppointment ap = await a0.getLocalAsync(item.RefAppointment, false);
                        // Several stuck details of the same appointment call open for the same
                        // appointment and type, so they update one issue instead of adding
                        // duplicates.
                        Issues i = new Issues(db);
                        await i.open(new DTOIssue()
                        {
                            Description = "Se han encontrado mensajes sin enviar en el parte " + ap.Address,
                            RefAppointment = item.RefAppointment,
                            Type = EIssueType.UploadWithErrors
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Carries the appointment and detail into StartNew as its state object.
        /// </summary>
        private class DataToSend
        {
            public DTOAppointment appointment;
            public DTOAppointmentDetail detail;
        }
    }
}
