/*
 * Delivery states for outgoing items: negative values cover unknown, error and pending-to-grab
 * states, zero is Stored, and positive values cover Outbox, Sent and Processing.
 */
using es.talsaro.utils;

namespace es.talsaro.pgamobile.v2.core.dto
{
    public enum EDeliveryStatus
    {
        Unknown = -4,
        LockedByError = -3,
        Error = -2,
        PendingToGrab = -1,
        Stored = 0,
        Outbox = 1,
        Sent = 2,
        Processing = 3
    }
}
