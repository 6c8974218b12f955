/*
 * Image categories; Other is implicitly 0, explicit values 2–5 are listed out of numeric order,
 * and 1 is unused.
 */
namespace es.talsaro.pgamobile.v2.core.dto
{
    public enum ECategoryImageType
    {
        Other,
        Begin = 3,
        Intervention = 2,
        End = 4,
        Exit = 5
    }
}
