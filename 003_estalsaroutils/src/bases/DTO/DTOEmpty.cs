/*
 * A class with no members or state.
 */
namespace es.talsaro.utils.bases.DTO
{
    public class DTOEmpty
    {
    }
}
