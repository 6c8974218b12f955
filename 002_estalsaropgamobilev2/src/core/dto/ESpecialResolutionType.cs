namespace es.talsaro.pgamobile.v2.core.dto
{
    internal enum ESpecialResolutionType
    {
        /// <summary>
        /// Only member, at zero, so a default value means EvralioMilestone.
        /// </summary>
        EvralioMilestone = 0
    }
}
