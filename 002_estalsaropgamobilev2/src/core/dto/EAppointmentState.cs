/*
 * Appointment states with explicit codes 0–3; a default value reads as InProgress.
 */
namespace es.talsaro.pgamobile.v2.core.dto
{
    public enum EAppointmentState
    {
        InProgress = 0,
        Finished = 1,
        Unassigned = 2,
        PendingCompletion = 3
    }
}
