/*
 * Kinds of appointment detail entries. Negative values mark unassign-request, header and error
 * entries, and 996–999 sit apart from the 0–12 content kinds. The value -3 has no member.
 */
namespace es.talsaro.pgamobile.v2.core.dto
{
    public enum EAppointmentDetailType
    {
        RequestToUnassignAppointment = -4,
        Header = -2,
        Error = -1,
        Text = 0,
        Location = 1,
        Image = 2,
        Vehicle = 3,
        Injured = 4,
        Scales = 5,
        Employee = 6,
        WorkDone = 7,
        AppointmentChange = 8,
        CheckIn = 9,
        Budget = 10,
        ResolutionTree = 11,
        EvralioMilestone = 12,
        PackingCloseAppointment = 996,
        SendReceivedStatus = 997,
        OpeningAppointment = 998,
        CloseAppointment = 999
    }
}
