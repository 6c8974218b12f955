namespace es.talsaro.pgamobile.v2.core.dto
{
    /// <summary>
    /// Values of DTOAppointmentDetail.EncodeType, which is stored as an int.
    /// </summary>
    internal static class EEncodeType
    {
        internal const int Normal = 0;
        internal const int Base64string64 = 1;
    }
}
