/*
 * Status codes: -1 for error, 0 for messages, and 10–13 for the document kinds listed after them.
 */
namespace es.talsaro.pgamobile.v2.core.dto
{
    internal enum EPGAStatusType
    {
        EError = -1,
        EMensajes = 0,
        EParteTrabajo = 10,
        EPartePresupuesto = 11,
        EParteAlbaran = 12,
        EParteFactura = 13
    }
}
