/*
 * Contract for rows that carry a string UpdateState.
 */
namespace es.talsaro.utils.dataaccess
{
    public interface ISynchronizableRow
    {
        string UpdateState { get; set; }
    }
}
