/*
 * Signal strength from 0 (none or unknown) to 4 (great), ordered so higher means stronger.
 */
namespace es.talsaro.pgamobile.v2.core.dto
{
    public enum ESignalStrength
    {
        NoneOrUnknown = 0,
        Poor = 1,
        Moderate = 2,
        Good = 3,
        Great = 4
    }
}
