/*
 * Pairs each appointment state with its Spanish label and offers StateInfo to fetch a label from a
 * state value; System.Linq is imported for that lookup.
 */
using System.Linq;

namespace es.talsaro.pgamobile.v2.core.dto
{
    internal class DTOStateType
    {
        public string Text { get; set; }
        public EAppointmentState Type { get; set; }

        public override string ToString()
        {
            return Text;
        }
    }

    internal static class StateTypes
    {
        /// <summary>
        /// Filters List with Where, takes the first match and returns its Text, so Finished gives
        /// "Finalizado".
        /// </summary>
        public static string StateInfo(EAppointmentState eas)
        {
            return List.Where(reg => reg.Type == eas).FirstOrDefault().Text;
        }

        public static DTOStateType[] List { get; } = new DTOStateType[]
        {
            new DTOStateType { Text = "En curso", Type = EAppointmentState.InProgress},
            new DTOStateType { Text = "Finalizado", Type = EAppointmentState.Finished},
            new DTOStateType { Text = "Pendiente de envío", Type = EAppointmentState.PendingCompletion},
            new DTOStateType { Text = "Desasignado", Type = EAppointmentState.Unassigned},
        };
    }
}
