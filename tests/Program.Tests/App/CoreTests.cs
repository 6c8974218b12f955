using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using es.talsaro.pgamobile.v2.core;
using es.talsaro.pgamobile.v2.core.dto;
using es.talsaro.pgamobile.v2.dataaccess;
using Microsoft.Data.Sqlite;
using Xunit;

namespace Program.Tests.App
{
    [Collection("App")]
    public class CoreTests
    {
        static async Task Provider(string uid, int api, bool webcol = false)
        {
            using (var db = new DataBase(true))
                await db.Statement.insertAsync(new DTOProvider { Uid = uid, Name = uid, Endpoint = "http://127.0.0.1:9/", IdProvider = uid, APIVersion = api, Enabled = true, isEnabledPGAWebCol = webcol });
        }

        static async Task<DTOAppointment> Appointment(string uid = "", int idremote = 0, params DTOAppointmentDetail[] detail)
        {
            var a = new DTOAppointment { UIDProvider = uid, IDRemote = idremote, Address = "Calle 1",
                Phones = new List<DTOPhone> { new DTOPhone { Number = "600" } }, Detail = detail.ToList() };
            Assert.True(await new Appointments().insertLocalAsync(a));
            return a;
        }

        static DTOAppointmentDetail Text(string s) => new DTOAppointmentDetail { Type = EAppointmentDetailType.Text, ObjectValue = s };

        [Fact]
        public void GenerateStructure_CreatesAllTables()
        {
            var tables = new List<string>();
            using (var c = new SqliteConnection("Data Source=" + new Path().DataBasePath))
            {
                c.Open();
                using (var r = new SqliteCommand("SELECT name FROM sqlite_master WHERE type = 'table'", c).ExecuteReader())
                    while (r.Read()) tables.Add(r.GetString(0));
            }
            foreach (var t in new[] { "users", "options", "providers", "appointments", "appointments_detail", "phones", "guilds", "scales", "vehicles", "employees", "materials_v2",
                "update_status", "injureds", "notifications", "issues", "broadcast_messages", "thirds", "resolutions_catalog", "resolution_nodes", "selective_node_catalog",
                "selective_nodes", "last_update_appointment", "special_resolution" })
                Assert.Contains(t, tables);
        }

        [Fact]
        public void Options_ReadDefaultsOnFirstRead()
        {
            using (var o = new Options())
            {
                Assert.True(o.CheckAppointmentChangesInRemote);
                Assert.True(o.NotPerformAutomaticSync);
                Assert.True(o.EnableSignatureClient);
                Assert.False(o.SyncInBackground);
                Assert.Equal("true", o.getOption("CHECK_APPOINTMENTS_CHANGE_IN_REMOTE").Value);
            }
        }

        [Fact]
        public async Task Options_ProviderParametersAreKeptPerProvider()
        {
            using (var o = new Options())
            {
                await o.SetDeleteClosedAppointments("OPA", true);
                await o.SetIDRemoteGuilds("OPA", new List<int> { 3, 4 });
                Assert.True(await o.GetDeleteClosedAppointments("OPA"));
                Assert.False(await o.GetDeleteClosedAppointments("OPB"));
                Assert.Equal(new List<int> { 3, 4 }, await o.GetIdRemoteGuilds("OPA"));
                Assert.True((await o.getOptionAsync("DRANONIXDELETE_CLOSED_APPOINTMENTS_OPA")).ValueBool);
            }
        }

        [Fact]
        public async Task InsertLocal_StoresLocalAppointmentWithPhonesAndDetail()
        {
            var a = await Appointment("", 0, Text("primero"));
            var b = await new Appointments().getLocalAsync(a.ID);
            Assert.Equal(a.ID, b.IDRemote);
            Assert.Equal("600", b.Phones.Single().Number);
            Assert.Equal("primero", b.Detail.Single().ObjectValue);
            Assert.Null((await new Appointments().getLocalAsync(a.ID, true)).Detail);
        }

        [Fact]
        public async Task GrabMessage_JustSaveStoresOutboxWithoutSending()
        {
            await Provider("GJS", 200);
            var a = await Appointment("GJS", 501);
            Assert.True(await new Appointments().grabMessage(a, Text("hola"), EGrabType.JustSave));
            var d = (await new Appointments().getLocalAsync(a.ID)).Detail.Single();
            Assert.Equal(EDeliveryStatus.Outbox, d.DeliveryStatus);
            Assert.Equal(0, d.AttemptToSend);
            Assert.Equal(EEncodeType.Base64string64, d.EncodeType);
            Assert.Equal("hola", d.ObjectValue);
        }

        [Fact]
        public async Task GrabMessage_CheckInNeedsTheProviderVersionAndTravelsAsBeginPhoto()
        {
            await Provider("CKO", Parameters.MINOR_API_VERSION_FOR_SEND_CHECKIN - 1);
            await Provider("CKN", Parameters.MINOR_API_VERSION_FOR_SEND_CHECKIN);
            DTOAppointmentDetail CheckIn() => new DTOAppointmentDetail { Type = EAppointmentDetailType.CheckIn, ObjectValue = new DTOAppointmentDetailCheckin {
                Location = new DTOAppointmentDetailLocation { CompleteAddress = "Calle 1" }, Image = new DTOAppointmentDetailImage { Name = "c.jpg" } } };
            var old = await Appointment("CKO", 601);
            await Assert.ThrowsAnyAsync<Exception>(() => new Appointments().grabMessage(old, CheckIn(), EGrabType.JustSave));
            var a = await Appointment("CKN", 602);
            Assert.True(await new Appointments().grabMessage(a, CheckIn(), EGrabType.JustSave));
            var image = (await new Appointments().getLocalAsync(a.ID)).Detail.Single().ValueDetailAppointmentCheckin.Image;
            Assert.Equal(ECategoryImageType.Begin, image.Category);
            Assert.Equal(ESignType.Operator, image.SignType);
            Assert.Equal(EImageType.Photo, image.Type);
        }

        [Fact]
        public async Task Finalize_ForcedCheckInMustBeSentAndDeliveredBeforeTheClose()
        {
            await Provider("FCK", Parameters.MINOR_API_VERSION_FOR_SEND_CHECKIN);
            using (var o = new Options())
            {
                var force = await o.getOptionAsync(Options.FORCE_CHECKIN + "_FCK");
                force.ValueBool = true;
                await o.modifyAsync(force);
            }
            var a = await Appointment("FCK", 801);
            Assert.True(await new Appointments().grabMessage(a, Text("antes"), EGrabType.JustSave));
            await Assert.ThrowsAnyAsync<Exception>(() => new Appointments().finalize(a, new DTOAppointmentDetailCloseAppointment { CompletionType = ECompletionType.Normal }));
            Assert.True(await new Appointments().grabMessage(a, new DTOAppointmentDetail { Type = EAppointmentDetailType.CheckIn, ObjectValue = new DTOAppointmentDetailCheckin {
                Location = new DTOAppointmentDetailLocation { CompleteAddress = "Calle 1" }, Image = new DTOAppointmentDetailImage { Name = "c.jpg" } } }, EGrabType.JustSave));
            // the check-in still waits in the outbox; a rejection needs none
            await Assert.ThrowsAnyAsync<Exception>(() => new Appointments().finalize(a, new DTOAppointmentDetailCloseAppointment { CompletionType = ECompletionType.Normal }));
            Assert.True(await new Appointments().finalize(a, new DTOAppointmentDetailCloseAppointment { CompletionType = ECompletionType.Rejected }));
        }

        [Fact]
        public async Task GrabMessage_RefusedAfterLocalFinalize()
        {
            var a = await Appointment();
            Assert.True(await new Appointments().finalize(a));
            Assert.False(await new Appointments().grabMessage(a, Text("tarde"), EGrabType.JustSave));
            var b = await new Appointments().getLocalAsync(a.ID);
            Assert.Equal(EAppointmentState.Finished, b.LocalStatus);
            Assert.Equal(EAppointmentDetailType.CloseAppointment, b.Detail.Single().Type);
        }

        [Fact]
        public async Task Finalize_InPGAWebColRefusedWithoutTheLicence()
        {
            await Provider("WCN", 200, webcol: false);
            var a = await Appointment("WCN", 701);
            await Assert.ThrowsAnyAsync<Exception>(() => new Appointments().finalize(a, new DTOAppointmentDetailCloseAppointment { CompletionType = ECompletionType.FinalizeInPGAWebCol }));
            var b = await new Appointments().getLocalAsync(a.ID);
            Assert.Equal(EAppointmentState.InProgress, b.LocalStatus);
            Assert.Empty(b.Detail);
        }

        [Fact]
        public async Task Issues_FindStuckDetailAndResolveResendsIt()
        {
            var stuck = Text("atascado");
            stuck.DeliveryStatus = EDeliveryStatus.Outbox;
            stuck.ScheduledDelivery = DateTime.Now.AddMinutes(-10);
            var a = await Appointment("", 0, stuck);
            await new Issues().findIssues(EIssueType.UploadWithErrors);
            var issue = (await new Issues().getList()).Single(i => i.RefAppointment == a.ID);

            stuck.DeliveryStatus = EDeliveryStatus.Error;
            stuck.AttemptToSend = Parameters.MAX_ATTEMPT_TO_SEND_MESSAGE;
            using (var db = new DataBase(true)) await db.Statement.updateAsync(stuck, true);
            Assert.True(await new Issues().resolve(issue));
            Assert.DoesNotContain(await new Issues().getList(), i => i.RefAppointment == a.ID);
            // attempts went back to 0 and the resend through the send path counted one more
            Assert.True(await AppFixture.Eventually(async () => (await new Appointments().getLocalAsync(a.ID)).Detail.Single().AttemptToSend == 1));
        }

        [Fact]
        public void Appointment_dates_read_with_the_date_before_the_hour()
        {
            var date = es.talsaro.utils.serialize.JSon.deserializeJSON<DTOAppointmentDate>("{\"idclaim\":1,\"idmasterdetail\":1,\"appointmentdate\":\"05/03/2024\",\"hour\":\"09:30\"}");
            Assert.Equal(new DateTime(2024, 3, 5, 9, 30, 0), date.FromDateTime);
            var appointment = new DTOAppointment { FromDateAppointment = "05/03/2024", FromHourAppointment = "09:30" };
            Assert.Equal((new DateTime(2024, 3, 5, 9, 30, 0), new DateTime(2024, 3, 5, 10, 30, 0)), (appointment.FromDateTime, appointment.ToDateTime));
        }

        [Fact]
        public void Weather_reply_keeps_its_fractional_wind_speed()
        {
            var weather = es.talsaro.utils.serialize.JSon.deserializeJSON<DTOOpenWeatherCode>("{\"cod\":200,\"main\":{\"temp\":12.5},\"wind\":{\"speed\":3.6}}");
            Assert.Equal((12.5, 3.6), (weather.Main.CurrentTemp, weather.Wind.WindSpeed));
        }

        [Fact]
        public async Task Scales_FilteredByTypeCompanyGuildAndInternalScale()
        {
            var a = new DTOAppointment { UIDProvider = "SCP", IDRemoteGuild = 3 };
            // the provider ids come from the server and have no public setter
            foreach (var (name, value) in new[] { ("IdCompany", 10), ("IdSubCompany", -1), ("IdRepairer", -1), ("IdAdministrator", -1) })
                typeof(DTOAppointment).GetProperty(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(a, value);
            using (var db = new DataBase(true))
            {
                int n = 0;
                foreach (var (prov, type, guild) in new[] { (10, 1, 3), (10, 2, 3), (20, 1, 3), (10, 1, 4), (99, 1, 3) })
                    await db.Statement.insertAsync(new DTOScale { UIDProvider = "SCP", IDRemote = ++n, IDRemoteProvider = prov, IDType = type, IDRemoteGuild = guild, Code = "C" + n });
            }
            var scales = new Scales();
            var labour = await scales.getFromAppointmentAsync(a, new ScalesType { LabourCost = true });
            Assert.Equal(new[] { "C1", "C4" }, labour.Cast<DTOScale>().Select(s => s.Code).OrderBy(c => c));

            using (var o = new Options())
            {
                await o.SetFilterScaleByGuild("SCP", true);
                var internal_scale = await o.getOptionAsync("INTERNAL_SCALE_SCP");
                internal_scale.ValueInt = 99;
                await o.modifyAsync(internal_scale);
            }
            labour = await scales.getFromAppointmentAsync(a, new ScalesType { LabourCost = true });
            Assert.Equal(new[] { "C1", "C5" }, labour.Cast<DTOScale>().Select(s => s.Code).OrderBy(c => c));
        }
    }
}
