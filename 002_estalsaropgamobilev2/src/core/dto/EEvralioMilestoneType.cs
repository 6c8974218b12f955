/*
 * Milestone kinds with explicit, non-contiguous codes; StartOfRepair is 0, so a default value
 * means StartOfRepair.
 */
namespace es.talsaro.pgamobile.v2.core.dto
{
    public enum EEvralioMilestoneType
    {
        EndOfWorkorder = 1,
        StartOfRepair = 0,
        FirstContact = 4,
        ContactAttempt = 6,
        Postponement = 8,
        UnsuccessfulContact = 9
    }
}
