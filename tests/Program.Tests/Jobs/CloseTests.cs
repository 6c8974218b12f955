using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using SkiaSharp;
using Xunit;

namespace Program.Tests.Droid
{
    /// <summary>Budgets, closing, rejecting and issues on synced work orders.</summary>
    public class CloseTests
    {
        const string Synced = "answer De acuerdo\nanswer Recuerdamelo en 7 dias\nanswer Aceptar\n";

        // Only cierre@example.com sees "Reformas Este", whose work orders close with three photos at least.
        static readonly Lazy<(string Screen, string Storage)> close = new Lazy<(string, string)>(() =>
        {
            string storage = Phone.NewStorage(), shot = Path.Combine(storage, "shot.jpg");
            using (var picture = new SKBitmap(64, 48)) File.WriteAllBytes(shot, picture.Encode(SKEncodedImageFormat.Jpeg, 80).ToArray());
            return (Phone.Run(storage, Phone.Register("cierre@example.com") + Synced +
                "tap tiSettings\ntoggle lvSettings 1\ntoggle lvSettings 4\nback\nrow lvAppointments 0\nanswer No\n" +
                "tap tiListBudgets\ntap tiCreatePdf\npick pIVA 1\ntype eCode L1\ntype eDescription Grifo monomando\ntype eAmount 40,50\ntype eUnity 2\ntap btInsertLine\n" +
                "type eDescription Mano de obra\ntype eAmount 30\ntype eUnity 1\ntap btInsertLine\nscreen\ndraw signatureSample 10,10 50,60 90,20\ntap tiShowPdf\n" +
                "row lvBudget 0\nanswer Compartir presupuesto\ntap up\n" +
                "tap btattached\ntap btCloseAppointment\nanswer Aceptar\ntap btPhoto\nanswer Realizar varias fotos\nanswer Intervención\n" +
                "tap btattached\ntap btCloseAppointment\npick pkCompletionType 1\nscreen\npick pkCompletionType 0\ntap tiAccept\ntype eDocumentIdentity 00000001R\n" +
                "draw skcvSignClient 10,10 50,60 90,20\ndraw spvSignEmploy 10,10 50,60 90,20\ntap tiAccept\nanswer Enviarlos\nwait 5\ntap Finalizados\nscreen\n",
                ("DEVICE_CAMERA_PICTURE", shot + ";" + shot + ";" + shot)), storage);
        });

        // Two phones of incidencia@example.com: the second rejects the work order, then the first one's message is refused for good.
        // No settings row turns on the classic dashboard (the one that lists issues): the first phone keeps it from an earlier version.
        static readonly Lazy<(string Other, string First)> issues = new Lazy<(string, string)>(() =>
        {
            string first = Phone.NewStorage();
            Phone.Run(first, Phone.Register("incidencia@example.com") + Synced);
            using (var db = new SqliteConnection("Data Source=" + Directory.GetFiles(first, "es.talsaro.pgamobile.x2.db", SearchOption.AllDirectories).Single() + ";Pooling=False"))
            {
                db.Open();
                var update = db.CreateCommand();
                update.CommandText = "UPDATE options SET value = 'true' WHERE key = 'OLD_PAGE_DASHBOARD'";
                update.ExecuteNonQuery();
            }
            string other = Phone.Run(Phone.NewStorage(), "toggle cbRead\ntap btNext\ntap btPageLogin\ntype eEmail incidencia@example.com\ntype ePassword Secreto1$\ntap btLogin\n" +
                "answer No, crear una nueva\n" + Synced + "row lvAppointments 0\nanswer No\ntap tiReject\nscreen\ntap tiAccept\nanswer Enviarlos\nwait 3\n");
            return (other, Phone.Run(first, "pick pkSeePartBySelecction 3\nrow lstAppointments 0\nanswer No\ntype eData Hola\ntap btSendText\nwait 3\ntap up\n" +
                "tap tiIssues\nscreen\nrow lvIssues 0\nanswer Resolver\nanswer Aceptar\n" +
                "row lstAppointments 0\ntype eData Hola otra vez\ntap btSendText\nwait 3\ntap up\ntap tiIssues\nrow lvIssues 0\nanswer Ignorar\n"));
        });

        [Fact]
        public void Budget_with_lines_vat_and_signature_is_written_as_pdf_listed_and_shared()
        {
            Assert.Contains("lbValueSubtotal: 111.00 €", close.Value.Screen);
            Assert.Contains("lbValueIVA: 7.77 €", close.Value.Screen);
            Assert.Contains("lbValueTotal: 118.77 €", close.Value.Screen);
            string pdf = Directory.GetFiles(close.Value.Storage, "Presupuesto_CI-7004_*.pdf", SearchOption.AllDirectories).Single();
            Assert.StartsWith("%PDF", File.ReadAllText(pdf));
            Assert.Contains("hand-off open: " + pdf, close.Value.Screen);
            Assert.Contains("hand-off share: Listado de Presupuestos | " + pdf, close.Value.Screen);
        }

        [Fact]
        public async Task Close_asks_three_photos_then_summary_and_signatures_finish_the_work_order()
        {
            Assert.Contains("El proveedor de servicios requiere el envio de al menos 3 fotografias", close.Value.Screen);
            Assert.Contains("FlowListView flvImages 3 rows", close.Value.Screen);
            Assert.Contains("DatePicker dpNewAppointment", close.Value.Screen);
            Assert.DoesNotContain("PGA-WebCol", close.Value.Screen);
            Assert.Contains("Calle De Alcalá 40, 1ºB, 28014, Madrid, Madrid / Aviso: CI-7004   Estado: Finalizado", close.Value.Screen);
            Assert.True(Regex.Matches(Phone.ServerConsole, "prov-este adddocument -> 200").Count >= 5);
            using (var http = new HttpClient())
                Assert.Contains("Se ha finalizado el parte de la empresa: Seguros Ejemplo S.A., en la dirección: Calle De Alcalá 40",
                    await http.GetStringAsync(Phone.Url + "/webmanager/manager_webapi.php"));
        }

        [Fact]
        public void Reject_sends_the_request_and_the_work_order_leaves_the_employee()
        {
            Assert.Contains("Picker pkCompletionType: Rechazado  [Rechazado]", issues.Value.Other);
            Assert.Contains("El parte de la dirección: Calle de Alcalá 50 y número de aviso: CI-7006 está pendiente de ser enviado", issues.Value.First);
        }

        [Fact]
        public void Issue_of_a_refused_send_is_resolved_and_is_not_ignored_without_a_stuck_close()
        {
            Assert.Contains("se intentará resolver de manera automática en los próximos minutos.", issues.Value.First);
            Assert.Contains("No ha sido posible ignorar la incidencia en la cita indicada.", issues.Value.First);
        }
    }
}
