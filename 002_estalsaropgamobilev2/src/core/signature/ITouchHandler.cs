/*
 * Touch event delegate plus the phases a touch action reports: entering, pressing, moving,
 * releasing, exiting or cancellation.
 */
namespace es.talsaro.pgamobile.v2.core.signature
{
    public delegate void TouchActionEventHandler(object sender, TouchActionEventArgs args);

    public enum TouchActionType
    {
        Entered,
        Pressed,
        Moved,
        Released,
        Exited,
        Cancelled
    }
}
