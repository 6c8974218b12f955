using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Program.Tests.Droid
{
    /// <summary>Start, first-run settings, register, log in, new password, profile and log out, as a new user goes through them.</summary>
    public class AccessTests
    {
        const string Access = "toggle cbRead\ntap btNext\n";

        static string Login(string email, string password = "Secreto1$") =>
            Access + "tap btPageLogin\ntype eEmail " + email + "\ntype ePassword " + password + "\ntap btLogin\n";

        static string Md5(string text) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();

        /// <summary>A GET to the sign-in server with the account's credentials, as the app sends them.</summary>
        static string Get(string path, string email, string password)
        {
            using (var http = new HttpClient())
            {
                http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(email + ":" + Md5(password))));
                return http.GetStringAsync(Phone.Url + "/licence/" + path).Result;
            }
        }

        [Fact]
        public void Start_asks_permissions_and_each_later_start_checks_the_session_kept_by_a_restarted_server_or_runs_on_local_data()
        {
            string phone = Phone.NewStorage(), state = Path.Combine(Phone.NewStorage(), "serverstate.json"), url = Phone.StartServer(state: state);
            string first = Phone.RunOn(url, phone, Phone.Register("start@example.com") + "answer De acuerdo\nwait 3\n");
            Assert.Contains("permission prompt: android.permission.CAMERA", first);
            Assert.Contains("-- PageInitAccess", first);
            Phone.StopServer(url);
            url = Phone.StartServer(state: state, port: new Uri(url).Port);
            string again = Phone.RunOn(url, phone, "");
            Assert.DoesNotContain("-- PageInitialSettings", again);
            Assert.DoesNotContain("-- PageInitAccess", again);
            Assert.Contains("[ContentPage] Citados (3)", again);
            Phone.StopServer(url);
            string offline = Phone.Run(phone, "", ("TALSARO_SERVER_URL", "http://127.0.0.1:1/licence/"));
            Assert.Contains("-- ContentPage: Citados", offline);
        }

        [Fact]
        public void First_run_settings_save_both_options()
        {
            string screen = Phone.Run(Phone.NewStorage(), "toggle lvSettings 0\ntoggle lvSettings 1\n" + Phone.Register("settings@example.com") + "answer No, la realizaré\ntap tiSettings\nscreen");
            Assert.Contains("on | Solo descargar el listado de partes", screen);
            Assert.Contains("on | Mostrar partes para hoy por defecto", screen);
        }

        [Fact]
        public void Register_checks_its_fields_shows_the_privacy_page_and_signs_in()
        {
            string screen = Phone.Run(Phone.NewStorage(), Access + "tap btPageRegister\npick pkQuestion 0\ntap tiRegister\nanswer Cerrar\n" +
                "type eName Ana\ntype eSurnames Ruiz\ntype ePhone 600111222\ntype eEmail register@example.com\ntype eQuestion Madrid\ntype ePassword Secreto1$\ntype eRepassword Secreto2$\ntap tiRegister\nanswer Cerrar\n" +
                "type eRepassword Secreto1$\ntap btTextLOPD\nback\ntoggle sCheckLOPD\ntap tiRegister\nanswer Aceptar");
            Assert.Contains("Todos los campos son obligatorios", screen);
            Assert.Contains("Las contraseñas tienen que coincidir", screen);
            Assert.Contains("-- PageDataPrivacy: Acuerdo de LOPD", screen);
            Assert.Contains("-- ContentPage: Citados", screen);
        }

        [Fact]
        public void Login_refuses_a_wrong_password_and_a_reused_session_is_bound_to_this_device()
        {
            Phone.Run(Phone.NewStorage(), Phone.Register("login@example.com"), ("DEVICE_MODEL", "Phone A"));
            string screen = Phone.Run(Phone.NewStorage(), Login("login@example.com", "Malo1234$") + "answer Cerrar\ntype ePassword Secreto1$\ntap btLogin\nanswer Phone A", ("DEVICE_ID", "phone-b"));
            Assert.Contains("El usuario o la contraseña son incorrectos.", screen);
            Assert.Contains("¿Desea reutilizar alguna sesión?", screen);
            Assert.Contains("-- ContentPage: Citados", screen);
            string sessions = Get("sessions", "login@example.com", "Secreto1$");
            Assert.Single(Regex.Matches(sessions, "\"identifier\""));
            Assert.Contains("\"IdDevice\":\"" + Md5("phone-b") + "\"", sessions);
        }

        [Fact]
        public void New_password_by_security_question_and_mailed_token_signs_in_and_the_old_phone_must_load_its_profile_again()
        {
            string old = Phone.NewStorage(), other = Phone.NewStorage();
            Phone.Run(old, Phone.Register("reset@example.com"));
            string ask = Phone.Run(other, Access + "tap btPageLogin\ntap btPasswordRecovery\ntype eEMail reset@example.com\npick pkQuestion 0\ntype eAnswer Madrid\ntap btSend\nscreen");
            Assert.Contains("Entry eToken", ask);
            string token = Regex.Matches(Phone.ServerConsole, "password change token for reset@example.com: (\\S+)").Last().Groups[1].Value;
            string reset = Phone.Run(other, "tap btPageLogin\ntap btPasswordRecovery\npick pSelectOption 1\ntype eEMail reset@example.com\ntype eToken " + token +
                "\ntype eNewPassword Nueva123$\ntype eNewPassword2 Nueva123$\ntap btSend\nanswer No, crear una nueva");
            Assert.Contains("-- ContentPage: Citados", reset);
            Assert.Contains("reset@example.com", Get("users/reset@example.com", "reset@example.com", "Nueva123$"));
            string restart = Phone.Run(old, "tap btRestart");
            Assert.Contains("Ha ocurrido un error al cargar su perfil", restart);
            Assert.Contains("-- PageInitAccess", restart);
        }

        [Fact]
        public void Profile_edit_photo_and_password_delete_another_phones_session_and_log_out()
        {
            string first = Phone.NewStorage();
            Phone.Run(first, Phone.Register("profile@example.com"), ("DEVICE_MODEL", "Phone A"));
            string screen = Phone.Run(Phone.NewStorage(), Login("profile@example.com") + "answer No, crear una nueva\nanswer No, la realizaré\ntap tiUser\n" +
                "tap btProfileData\nanswer Modificar datos del perfil\ntype eName Anabel\ntype ePassword Otra1234$\ntype eRepassword Otra1234$\ntap btModifyProfile\n" +
                "tap btProfileData\nanswer Cambiar foto desde la cámara\nrow lstSessions 0\nanswer Si\ntap iProfilePhoto\nanswer Cerrar sesión\nanswer Continuar", ("DEVICE_MODEL", "Phone B"));
            Assert.Contains("-- PageUsers: Perfil de usuario", screen);
            Assert.Equal("-- PageInitAccess", screen.Split('\n').Last(l => l.StartsWith("-- ")).TrimEnd());
            string user = Get("users/profile@example.com", "profile@example.com", "Otra1234$");
            Assert.Contains("\"name\":\"Anabel\"", user);
            Assert.Matches("\"imageprofile\":\"[^\"]+\"", user);
            Assert.DoesNotContain("Phone A", Get("sessions", "profile@example.com", "Otra1234$"));
            Assert.Contains("-- PageInitAccess", Phone.Run(first, ""));
        }
    }
}
