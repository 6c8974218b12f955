/*
 * Ways an appointment can be completed, with explicit codes 0–4 and Normal as default.
 */
namespace es.talsaro.pgamobile.v2.core.dto
{
    public enum ECompletionType
    {
        Normal = 0, WithNewAppointment = 1, WithNewAppointmentWithoutEmploy = 2, FinalizeInPGAWebCol = 3, Rejected = 4
    }
}
