/*
 * Grab modes: only save, or save and try sending in background or foreground.
 */
namespace es.talsaro.pgamobile.v2.core.dto
{
    internal enum EGrabType
    {
        JustSave,
        SaveAndTrySendInBackground,
        SaveAndTrySendInForeground
    }
}
