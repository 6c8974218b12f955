/*
 * Left or right side, with Left as the default zero value.
 */
namespace es.talsaro.pgamobile.v2.core.dto
{
    internal enum ESide
    {
        Left,
        Right 
    }
}
