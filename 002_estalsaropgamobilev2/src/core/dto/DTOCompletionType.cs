/*
 * Maps each way of closing an appointment to its Spanish label. Unlike most sibling tables these
 * types are public, and ToString returns Text, so an entry converted to a string displays the
 * label.
 */
namespace es.talsaro.pgamobile.v2.core.dto
{
    public class DTOCompletionType
    {
        public string Text { get; set; }
        public ECompletionType Type { get; set; }

        public override string ToString()
        {
            return Text;
        }
    }

    public static class CompletionTypes
    {
        /// <summary>
        /// Five entries in a fixed order, with normal completion first.
        /// </summary>
        public static DTOCompletionType[] List { get; } = new DTOCompletionType[]
        {
            new DTOCompletionType { Text = "Finalización normal", Type = ECompletionType.Normal},
            new DTOCompletionType { Text = "Cierre con nueva cita", Type = ECompletionType.WithNewAppointment},
            new DTOCompletionType { Text = "Cierre con nueva cita sin empleado asignado", Type = ECompletionType.WithNewAppointmentWithoutEmploy},
            new DTOCompletionType { Text = "Finalizar en la aplicación PGA-WebCol", Type = ECompletionType.FinalizeInPGAWebCol},
            new DTOCompletionType { Text = "Rechazado", Type = ECompletionType.Rejected},
        };
    }
}
