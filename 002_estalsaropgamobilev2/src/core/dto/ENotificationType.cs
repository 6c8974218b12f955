/*
 * Notification kinds numbered 0–18 in declaration order, with None at -1.
 */
namespace es.talsaro.pgamobile.v2.core.dto
{
    public enum ENotificationType
    {
        /// <summary>
        /// A default(ENotificationType) is NewAppointment, not None, since 0 belongs to
        /// NewAppointment; assign None explicitly to mean no notification.
        /// </summary>
        None = -1,
        NewAppointment = 0,
        NewMessage = 1,
        NewProvider = 2,
        NewScale = 3,
        NewEmploy = 4,
        DesignatedAppointment = 5,
        AppointmentModified = 6,
        InformationRequest = 7,
        AppointmentAlarm = 8,
        SendLocation = 9,
        ProcessMessage = 10,
        ClosedSession = 11,
        ForceSync = 12,
        NewVersion = 13,
        BroadcastMessage = 14,
        NewNotification = 15,
        NOTIFICATION_DELETE_APPOINTMENT = 16,
        Pending = 17,
        Cancel = 18,
    }
}
