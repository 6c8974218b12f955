/*
 * Whether a download is not needed, required or optional, with No as zero.
 */
namespace es.talsaro.pgamobile.v2.core.dto
{
    public enum EDownloadOption
    {
        No = 0,
        Required,
        Optional
    }
}
