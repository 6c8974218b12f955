using System;
using Xunit;

namespace Program.Tests.Droid
{
    /// <summary>Date change, injured, vehicle, work done and scale lines on one synced work order, in one phone run.</summary>
    public class AppointmentEditTests
    {
        static readonly Lazy<string> run = new Lazy<string>(() => Phone.Run(Phone.NewStorage(), Phone.Register("edits@example.com") +
            "answer De acuerdo\nanswer Recuerdamelo en 7 dias\nanswer Aceptar\nrow lvAppointments 0\nanswer No\n" +
            "tap btattached\ntap btAppointmentChange\npick dpDate 2037-01-20\npick tpTime 10:00\npick tpTimeFinish 09:00\nanswer Aceptar\ntap tiAccept\nanswer Aceptar\nscreen\npick tpTimeFinish 12:00\ntype eObservations Otro día\ntap tiAccept\n" +
            "tap btattached\ntap btInjure\ntap btAddInjured\nanswer Cerrar\ntype eInjuredName Luis Gómez\ntype eInjuredIdentityCard 12345678Z\ntype eInjuredMobile 699000111\ntap btAddInjured\nscreen\nback\n" +
            "tap tiVehicle\ntap btVehicle\nanswer Cerrar\npick pkVehicles 0\ntap btVehicle\nback\n" +
            "tap btattached\ntap btScale\nanswer Descripción trabajo realizado\ntap tiAccept\nanswer Aceptar\ntype eText Cambiado el latiguillo\ntap tiAccept\n" +
            "tap btattached\ntap btScale\nanswer Insertar baremos (mano de obra)\nscreen\npick pkScales 0\ntap btAddScaleProvider\nanswer Aceptar\n" +
            "type eUnityScaleProvider 2\ntap btAddScaleProvider\ntap tiUploadCloud\nanswer Aceptar\nrow lstTypeScales 0\nanswer Cerrar\nback\nscreen\n", ("TZ", "Europe/Madrid")));

        [Fact]
        public void Date_change_is_sent_and_moves_the_work_order()
        {
            Assert.Contains("Cambio de cita solicitado para la siguiente fecha y hora: 01/20/2037 10:00.", run.Value);
            Assert.Contains("Fecha: 20/01/2037, 10:00", run.Value);
        }

        [Fact]
        public void An_end_time_corrected_on_accept_is_an_hour_after_the_start_and_the_page_stays_open_to_send_it()
        {
            string corrected = run.Value.Substring(run.Value.IndexOf("Se cambiará la hora fin"));
            Assert.StartsWith("[PageAppointmentChange] Cambio de cita", corrected.Substring(corrected.IndexOf("> screen") + 9));
            Assert.Contains("TimePicker tpTimeFinish: 11:00", corrected);
        }

        [Fact]
        public void Injured_needs_a_name_and_joins_the_work_order()
        {
            Assert.Contains("El campo nombre del perjudicado es obligatorio.", run.Value);
            Assert.Contains("row 0: Luis Gómez / 12345678Z -  -  - 699000111", run.Value);
            Assert.Contains("| LUIS GÓMEZ", run.Value);
        }

        [Fact]
        public void Vehicle_is_picked_from_the_downloaded_list()
        {
            Assert.Contains("Debe seleccionar un vehículo.", run.Value);
            Assert.Contains("| FURGONETA (0000AAA)", run.Value);
        }

        [Fact]
        public void Work_done_needs_text_and_is_sent()
        {
            Assert.Contains("Debe introducir el trabajo realizado para poder continuar", run.Value);
            Assert.Contains("| Cambiado el latiguillo\n(", run.Value.Replace("\r", ""));
        }

        [Fact]
        public void Scale_lines_come_from_the_filtered_scales_and_lock_once_uploaded()
        {
            Assert.Contains("[FON01 - Localizar y reparar fuga | INT01 - Hora de oficial (tarifa interna)]", run.Value);
            Assert.Contains("El campo cantidad debe tener un valor y ser superior a 0", run.Value);
            Assert.Contains("dialog Alert: Mano de obra - 2 x FON01 - Localizar y reparar fuga [Cerrar]", run.Value);
            Assert.Contains("· 2 X FON01 - LOCALIZAR Y REPARAR FUGA", run.Value);
        }
    }
}
