/*
 * Scale action kinds with explicit codes; Null is -1, and 0, 3 and 4 have no member, so
 * default(ETypeActionScale) is not a named value.
 */
namespace es.talsaro.pgamobile.v2.core.dto
{
    public enum ETypeActionScale
    {
        Null = -1,
        Material = 2,
        LabourtCost = 1,
        Waste = 5
    }
}
