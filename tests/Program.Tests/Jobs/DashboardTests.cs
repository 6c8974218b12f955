using System;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;
using Xunit;

namespace Program.Tests.Droid
{
    public class DashboardTests
    {
        [Fact]
        public void Dashboards_count_filter_search_and_open_work_orders_and_the_classic_one_maps_them()
        {
            string storage = Phone.NewStorage();
            int lapsed = new[] { new DateTime(2036, 12, 15), new DateTime(2036, 12, 17), new DateTime(2036, 12, 15) }.Count(d => d < DateTime.Today);
            string screen = Phone.Run(storage, Phone.Register("dash@example.com") + "answer De acuerdo\nanswer Recuerdamelo en 7 dias\nanswer Aceptar\nscreen\n"
                + "pick pkSeePartBySelecction Partes caducados\nscreen\npick pkSeePartBySelecction 0\ntype sbSearchAppointment sierpes\nscreen\ntap Sin citar\nrow lvAppointmentsNoDate 0\n");
            Assert.Contains("¿Desea leer la guia de buenas practicas con la aplicación?", screen);
            Assert.Contains("Label: Novedades", screen);
            Assert.Contains("tab: Citados (3) (selected)\ntab: Sin citar (1)", screen);
            Assert.Contains("tab: Citados (" + lapsed + ") (selected)", screen);
            Assert.Contains("tab: Citados (1) (selected)", screen);
            Assert.Contains("-- PageAppointment: Calle Del Prado 5, 2ºB, 28014", screen);

            string db = Directory.GetFiles(storage, "es.talsaro.pgamobile.x2.db", SearchOption.AllDirectories).Single();
            using (var c = new SqliteConnection("Data Source=" + db + ";Pooling=False"))
            {
                c.Open();
                var cmd = c.CreateCommand();
                cmd.CommandText = "UPDATE options SET value = 'true' WHERE key = 'OLD_PAGE_DASHBOARD'";
                cmd.ExecuteNonQuery();
            }
            screen = Phone.Run(storage, "pick pkSeePartBySelecction Mostrar todos los partes\nscreen\ntap Ubicación\nscreen\ntap En curso\n"
                + "type sbSearchAppointment alcal\nscreen\ntap btGoAppointmentsFinish\npick pkSeePartByDate Mostrar todos los partes\nscreen\n");
            Assert.Contains("ListView lstAppointments 4 rows", screen);
            Assert.Contains("ListView lstAppointments 1 rows\n    row 0: Calle De Alcalá 12", screen);
            Assert.Contains("Map mapLocations: 4 pins | Calle De Alcalá 12, 2ºA, 28014, Madrid, Madrid |", screen);
            Assert.Contains("-- PageFinishedAppointment: Partes terminados", screen);
        }
    }
}
