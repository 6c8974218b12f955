/*
 * Direction of an appointment detail entry, either inbound or outbound, with In at zero.
 */
namespace es.talsaro.pgamobile.v2.core.dto
{
    public enum EAppointmentDetailDirection
    {
        In,
        Out
    }
}
