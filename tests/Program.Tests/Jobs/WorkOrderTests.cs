using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using es.talsaro.utils.crypt;
using SkiaSharp;
using Xunit;

namespace Program.Tests.Droid
{
    /// <summary>Working a work order: open it, messages, check-in, photos and sketches.</summary>
    public class WorkOrderTests
    {
        const string Sent = "\uf560", Pending = "\uf00c";

        /// <summary>After registering: the full sync the app asks for, then the good-practice prompt put off.</summary>
        static string Start(string email) => Phone.Register(email) + "answer De acuerdo\nwait 3\nanswer Recuerdamelo en 7 dias\nanswer Aceptar\n";

        /// <summary>The messages the provider's Web API keeps for a work order, read as the user with a fresh token.</summary>
        static JsonArray Messages(string email, string provider, int workOrder)
        {
            using (var http = new HttpClient())
            {
                Func<string, JsonNode> post = body => JsonNode.Parse(http.PostAsync(Phone.Url + "/webapi/" + provider, new StringContent(body)).Result.Content.ReadAsStringAsync().Result);
                string token = (string)post("{\"action\":\"getToken\",\"parameters\":{\"user\":\"" + email + "\",\"password\":\"" + MD5Utils.getHash("Secreto1$") + "\"}}")["token"];
                return (JsonArray)post("{\"action\":\"getmessages\",\"token\":\"" + token + "\",\"parameters\":{\"idappointment\":" + workOrder + "}}")["response"];
            }
        }

        static string Text(JsonNode m) => (int)m["encode_type"] == 1 ? Encoding.UTF8.GetString(Convert.FromBase64String((string)m["value"])) : (string)m["value"];

        static string Jpeg(string dir, int width, int height)
        {
            string file = Path.Combine(dir, width + "x" + height + ".jpg");
            using (var bitmap = new SKBitmap(width, height))
            {
                bitmap.Erase(SKColors.SteelBlue);
                File.WriteAllBytes(file, bitmap.Encode(SKEncodedImageFormat.Jpeg, 80).ToArray());
            }
            return file;
        }

        [Fact]
        public void Opening_a_work_order_shows_its_header_reminder_injured_downloaded_photo_info_and_claim_photos_and_a_local_one_can_be_deleted()
        {
            string screen = Phone.Run(Phone.NewStorage(), Start("wo-open@example.com") +
                "tap Sin citar\ntap Calle Del Prado 5, 2ºB\nanswer Si\nwait 3\nscreen\nrow lvMessagesAppointment 3\ntap up\ntap tiPhone\nanswer 600000002\ntap tiShare\nback\n" +
                "tap tiDataInsured\nwait 2\nscreen\ntap Image\ntap up\ntap up\ntap up\n" +
                "tap tiNewAppointment\ntype eNameSurnames Pedro Gil\ntype ePhone 600999888\ntype eAddress Calle Mayor 3\npick pkProvince Madrid\ntype ePoblation Madrid\n" +
                "pick pGuild Fontaneria\ntype eDescription Grifo que gotea\ntap tiAddNewAppointment\ntap Sin citar\ntap Calle Mayor 3\ntap tiDelete\nanswer Si\nscreen\n");
            Assert.Contains("Nº Siniestro: SIN-7002", screen);
            Assert.Contains("Recordatorio: Este es un parte URGENTE", screen);
            Assert.Contains("Perjudicado: Vecino del 3ºB", screen);
            Assert.Contains("-- PageImage: oficina_900.jpg", screen);
            Assert.Contains("hand-off dial: 600000002", screen);
            Assert.Matches("subject: Calle Del Prado 5, 2ºB, 28014, Madrid, Madrid \\(.*\\) files: 1", screen);
            Assert.Contains("row 8: Urgente / Si", screen);
            Assert.Contains("Button btWeather:  12º", screen);
            Assert.Contains("Fotografías y dibujos del siniestro", screen);
            Assert.Contains("-- PagePreviewImageAppointmentManager: Foto del siniestro", screen);
            Assert.Contains("dialog Alert: Mensaje de confirmación - ¿Está seguro que desea eliminar este parte?", screen);
            Assert.DoesNotContain("Calle Mayor 3", screen.Substring(screen.LastIndexOf("> screen")));
        }

        [Fact]
        public void Texts_location_and_attention_are_sent_and_a_text_written_off_line_waits_and_goes_later()
        {
            const string email = "wo-messages@example.com";
            string storage = Phone.NewStorage(), open = "tap Calle Del Prado 5, 28014\nanswer No\nwait 1\n";
            string online = Phone.Run(storage, Start(email) + open + "type eData Llego en diez minutos\ntap btSendText\ntap btattached\ntap btLocation\n" +
                "type eData Falta material urgente\nlongpress btSendText\nwait 2\nscreen\n", ("DEVICE_GPS", "40.4146,-3.6982"));
            string offline = Phone.Run(storage, "wait 1\nanswer Cerrar\n" + open + "type eData Sin cobertura en el sotano\ntap btSendText\nscreen\n", ("DEVICE_OFFLINE", "1"));
            Phone.Run(storage, "wait 1\nanswer Enviarlos\nwait 6\n");
            Assert.Matches("Llego en diez minutos \\| Hoy, [0-9:]+ " + Sent, online);
            Assert.Matches("Calle del Prado 5, 28014 Madrid, Madrid, España \\| Hoy, [0-9:]+ " + Sent, online);
            Assert.Matches("Sin cobertura en el sotano \\| Hoy, [0-9:]+ " + Pending, offline);
            var messages = Messages(email, "prov-norte", 5003);
            Assert.Contains(messages, m => Text(m) == "Falta material urgente" && (bool)m["requiresAttention"]);
            Assert.Contains(messages, m => Text(m) == "Llego en diez minutos" && !(bool)m["requiresAttention"]);
            Assert.Contains(messages, m => Text(m) == "Sin cobertura en el sotano");
        }

        [Fact]
        public void A_gallery_pick_of_two_photos_sends_both_with_popups_over_the_work_order_that_still_takes_a_push()
        {
            const string email = "wo-popups@example.com";
            string pictures = Phone.NewStorage(), gallery = Jpeg(pictures, 1200, 900) + Path.PathSeparator + Jpeg(pictures, 800, 600);
            string screen = Phone.Run(Phone.NewStorage(), Start(email) + "tap Calle Del Prado 5, 28014\nanswer No\nwait 1\ntap btattached\ntap btPhoto\n" +
                "answer Seleccionar varias desde la galería\nanswer Fin\nwait 1\nscreen\nwait 8\npush type=1 id_remote=5003 uid_provider=prov-norte message=Hola\n", ("DEVICE_GALLERY", gallery));
            Assert.Contains("[PopupAnimationPage]", screen);
            Assert.Contains("Existe información nueva relativa a este parte", screen.Substring(screen.LastIndexOf("> push")));
            Assert.Equal(2, Messages(email, "prov-norte", 5003).Count(m => (int)m["type"] == 2));
        }

        [Fact]
        public void A_text_a_server_error_refuses_is_sent_by_a_later_send_once_the_server_accepts_it()
        {
            string storage = Phone.NewStorage(), state = Path.Combine(Phone.NewStorage(), "serverstate.json"), open = "tap Calle Del Prado 5, 28014\nanswer No\nwait 1\n";
            string url = Phone.StartServer(state: state);
            int port = new Uri(url).Port;
            Phone.RunOn(url, storage, Start("wo-refused@example.com"));
            Phone.RunOn(url, storage, "wait 1\nanswer Cerrar\n" + open + "type eData Presupuesto aceptado\ntap btSendText\n", ("DEVICE_OFFLINE", "1"));
            Phone.StopServer(url);
            url = Phone.StartServer(port: port);
            string refused = Phone.RunOn(url, storage, "wait 5\n");
            Phone.StopServer(url);
            url = Phone.StartServer(state: state, port: port);
            string screen = Phone.RunOn(url, storage, "wait 1\nanswer Enviarlos\nwait 6\n" + open + "screen\n");
            Phone.StopServer(url);
            Assert.Contains("-- PageInitAccess", refused);
            Assert.Matches("Presupuesto aceptado \\| Hoy, [0-9:]+ " + Sent, screen);
        }

        [Fact]
        public void A_forced_check_in_unlocks_the_work_and_reaches_the_provider_with_its_photo_address_and_observations()
        {
            const string email = "wo-checkin@example.com";
            string screen = Phone.Run(Phone.NewStorage(), Start(email) + "tap Calle Sierpes 20\nanswer No\nwait 1\ntap btattached\nscreen\ntap btCheckin\nwait 2\n" +
                "tap bAdd\nanswer Realizar una foto\ntype eObservations Fuga junto al contador\nscreen\ntap tiAccept\nwait 3\ntap btattached\nscreen\n", ("DEVICE_GPS", "37.392,-5.9945"));
            string before = screen.Substring(0, screen.IndexOf("-- PageAppointmentCheckIn")), after = screen.Substring(screen.LastIndexOf("> screen"));
            Assert.Contains("Button btPhoto: Fotos (disabled)", before);
            Assert.Contains("Button btCheckin: Inicio\n", before.Replace("\r", ""));
            Assert.Contains("lAddressMap: Calle Sierpes 20, 41001 Sevilla, Sevilla, España", screen);
            Assert.Matches("Se ha iniciado el proceso de reparación en Calle Sierpes 20, 41001 Sevilla, Sevilla, España \\| Hoy, [0-9:]+ " + Sent, after);
            Assert.Contains("Button btCheckin: Inicio (disabled)", after);
            Assert.Contains("Button btPhoto: Fotos\n", after.Replace("\r", ""));
            var checkIn = JsonNode.Parse(Text(Messages(email, "prov-sur", 6001).Last(m => (int)m["type"] == 9)));
            Assert.Equal("Fuga junto al contador", (string)checkIn["comment"]);
            Assert.Equal("Calle Sierpes 20, 41001 Sevilla, Sevilla, España", (string)checkIn["location"]["completeAddress"]);
            Assert.True((int)checkIn["image"]["id"] > 0);
        }

        [Fact]
        public void Photos_from_camera_and_gallery_are_resized_shown_in_the_gallery_and_a_sketch_is_sent_as_a_sketch_image()
        {
            string storage = Phone.NewStorage(), pictures = Phone.NewStorage(), photo = "tap btattached\ntap btPhoto\n";
            string gallery = Jpeg(pictures, 2000, 1500) + Path.PathSeparator + Jpeg(pictures, 1200, 900) + Path.PathSeparator + Jpeg(pictures, 800, 600);
            string screen = Phone.Run(storage, Start("wo-photos@example.com") + "tap Calle Del Prado 5, 28014\nanswer No\nwait 1\n" +
                photo + "answer Realizar una foto\nanswer Inicio\n" + photo + "answer Seleccionar una desde la galería\nanswer Otros\n" +
                photo + "answer Seleccionar varias desde la galería\nanswer Fin\nwait 6\n" + "tap btattached\ntap btDrawing\nanswer Realizar un dibujo\n" +
                "draw skcvSketch 10,10 100,100 200,50\ntap tiAccept\nwait 3\nscreen\n" + photo + "answer Galería de fotos\nwait 1\nscreen\n", ("DEVICE_GALLERY", gallery));
            var sizes = Directory.GetFiles(storage, "photo_g_*", SearchOption.AllDirectories).Select(f => SKBitmap.DecodeBounds(f)).Select(i => i.Width + "x" + i.Height).OrderBy(s => s);
            Assert.Equal(new[] { "1440x1080", "1440x1080", "800x600", "960x720" }, sizes);
            Assert.Single(Directory.GetFiles(storage, "photo_c_*", SearchOption.AllDirectories));
            Assert.Single(Directory.GetFiles(storage, "sketch_*", SearchOption.AllDirectories));
            Assert.Matches("\uF618 \\| Hoy, [0-9:]+ " + Sent, screen);
            Assert.True(int.Parse(Regex.Match(screen, "FlowListView flvImages (\\d+) rows").Groups[1].Value) >= 4);
        }
    }
}
