/*
 * Fetch mode that selects either only new items or all items; OnlyNews is the default.
 */
namespace es.talsaro.pgamobile.v2.core.dto
{
    internal enum EFetchAndFillMode
    {
        OnlyNews,
        All,
    }
}
