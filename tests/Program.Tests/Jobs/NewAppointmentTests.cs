using Xunit;

namespace Program.Tests.Droid
{
    public class NewAppointmentTests
    {
        [Fact]
        public void A_new_local_work_order_is_checked_saved_and_listed_on_the_dashboard()
        {
            string screen = Phone.Run(Phone.NewStorage(), Phone.Register("nueva@example.com") + "answer De acuerdo\nanswer Recuerdamelo en 7 dias\nanswer Aceptar\n"
                + "tap tiNewAppointment\ntap tiAddNewAppointment\nanswer Aceptar\npick pkProvince Madrid\npick pGuild Pintura\ntap tiAddNewAppointment\nanswer Aceptar\n"
                + "type eNameSurnames Rosa Gil\ntype ePhone 600-11\ntype eAddress Calle Atocha 30\ntype ePoblation Madrid\ntype eDescription Pintar salon\n"
                + "pick dpDate 2036-12-14\npick tpTime 11:00\ntap tiAddNewAppointment\nanswer Aceptar\ntype ePhone 600123123\ntap tiAddNewAppointment\n"
                + "tap Sin citar\nscreen\n");
            Assert.Contains("Debe seleccionar una provincia", screen);
            Assert.Contains("Debe rellenar los campos obligatorios (*)", screen);
            Assert.Contains("No ha introducido un número de teléfono válido", screen);
            Assert.Contains("row 1: Calle Atocha 30, -, Madrid, Madrid | Fecha: 14/12/2036 (Sin citar)", screen);
        }
    }
}
