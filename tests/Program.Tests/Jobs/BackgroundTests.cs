using System.IO;
using System.Linq;
using Xunit;

namespace Program.Tests.Droid
{
    public class BackgroundTests
    {
        const string Dashboard = "answer No, la realizaré la próxima vez\nanswer Recuerdamelo en 7 dias\nanswer Aceptar\n";

        [Fact]
        public void Leaving_syncs_returning_sends_the_location_and_the_scheduled_token_send_and_debug_logs_reach_the_servers()
        {
            string user = "background13@example.com";
            string screen = Phone.Run(Phone.NewStorage(), Phone.Register(user) + Dashboard +
                "tap tiSettings\ntoggle lvSettings 9\nback\nsleep\nwait 2\nresume\nwait 50", ("DEVICE_FIREBASE_TOKEN", "token-bg13"));
            Assert.Contains("Estado: La última sincronización automática fue a las", screen);
            string log = Phone.ManagerLog(user);
            Assert.Contains("\"action\":\"sendlocation\"", log);
            Assert.Contains("Process finish: SendFCMToken", log);
            Assert.Contains("fcmtoken=token-bg13", log);
        }

        [Fact]
        public void A_message_stored_without_coverage_is_taken_by_the_pending_send_worker()
        {
            string storage = Phone.NewStorage();
            Phone.Run(storage, Phone.Register("pending13@example.com") + "answer No, la realizaré la próxima vez");
            string screen = Phone.Run(storage, "push type=1 id_remote=5001 uid_provider=prov-norte message=Hola\ntap #1000\nanswer No\n" +
                "type eData Hola sin cobertura\ntap btSendText\nsleep\nwait 3", ("DEVICE_OFFLINE", "1"));
            Assert.Contains("Hola sin cobertura", screen);
            Assert.Contains("Estado: El último envio automático fue a las", screen);
        }

        [Fact]
        public void Boot_prepares_the_app_and_schedules_sending()
        {
            string storage = Phone.NewStorage();
            string screen = Phone.Run(storage, "boot\nwait 2");
            Assert.Contains("1 receiver(s) got BOOT_COMPLETED", screen);
            string steps = File.ReadAllText(Directory.GetFiles(storage, "debugBootCompleted.txt", SearchOption.AllDirectories).Single());
            Assert.Contains("Create requeriments,Schedule Send Pending Jobs", steps);
        }

        [Fact]
        public void Push_messages_reach_their_result_and_notification_and_a_tap_opens_the_work_order()
        {
            string screen = Phone.Run(Phone.NewStorage(), Phone.Register("push13@example.com") + Dashboard +
                "push type=0 id_remote=5003 uid_provider=prov-norte message=Cita\nwait 3\n" +
                "push type=14 id_remote=0 uid_provider=prov-norte message=\"Aviso general\"\n" +
                "push type=1 id_remote=5001 uid_provider=prov-norte message=\"Nuevo mensaje\"\ntap #1000\n" +
                "push type=11 id_remote=0 uid_provider=prov-norte message=\"Sesion cerrada\"");
            Assert.Contains("Notificación de PGAMobile: Aviso general", screen);
            int sync = screen.IndexOf("> push type=0"), broadcast = screen.IndexOf("> push type=14");
            Assert.Contains("Estado: La última sincronización automática", screen.Substring(sync, broadcast - sync));
            Assert.Contains("Notificación de PGAMobile: Nuevo mensaje", screen);
            Assert.Contains("-- PageAppointment: Calle De Alcalá 12", screen);
            Assert.Contains("-- PageInit", screen.Substring(screen.IndexOf("Notificación de PGAMobile: Sesion cerrada")));
        }
    }
}
