using Xunit;

namespace Program.Tests.Droid
{
    public class SettingsTests
    {
        /// <summary>Closes the dashboard's first prompts: full sync, good-practice guide and its notice.</summary>
        const string Dashboard = "answer No, la realizaré la próxima vez\nanswer Recuerdamelo en 7 dias\nanswer Aceptar\n";

        [Fact]
        public void Switches_are_saved_and_read_back_sync_in_background_reaches_the_server_and_refresh_shows_its_notice()
        {
            string user = "settings13@example.com";
            string screen = Phone.Run(Phone.NewStorage(), Phone.Register(user) + Dashboard +
                "tap tiSettings\ntoggle lvSettings 9\ntoggle lvSettings 5\nback\nanswer No, la realizaré la próxima vez\ntap tiSettings\nscreen\ntap tiDownloadDataProvider");
            Assert.Contains("row 5: on | Activar sincronización en segundo plano", screen);
            Assert.Contains("row 9: on | Enviar logs de depuración", screen);
            Assert.Contains("la app se conectara a los proveedores vinculados", screen);
            Assert.Contains("/syncinbackground", Phone.ManagerLog(user));
        }

        [Fact]
        public void About_lists_the_device_offers_the_update_sends_the_database_and_offers_the_beta()
        {
            string screen = Phone.Run(Phone.NewStorage(), Phone.Register("about13@example.com") + Dashboard +
                "tap tiAbout\nanswer No\nrow lvVersions 7\nanswer Si\nrow lvVersions 9\ntap tiUpdateApp\nscreen", ("DEVICE_STORE_VERSION", "3.0"), ("DEVICE_MODEL", "Modelo13"));
            Assert.Contains("Modelo / Modelo13", screen);
            Assert.Contains("Nueva versión disponible / 3.0", screen);
            Assert.Contains("hand-off email: Base de datos de PGA Mobile 2", screen);
            Assert.Contains("hand-off browser: http://127.0.0.1:5080/beta/app-beta.apk", screen);
            Assert.Contains("hand-off browser: https://play.google.com/store/apps/details?id=es.talsaro.pgamobile.x2.Android", screen);
        }

        [Fact]
        public void Good_practices_show_the_guide_in_the_web_view()
        {
            string screen = Phone.Run(Phone.NewStorage(), Phone.Register("guide13@example.com") + Dashboard + "tap tiGoodPractice\nscreen");
            Assert.Contains("CustomWebView webviewandroid: https://drive.google.com/viewerng/viewer?embedded=true&url=https%3A%2F%2Ffiles.example%2Fpgamobileguia.pdf", screen);
        }
    }
}
