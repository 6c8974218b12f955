/*
 * Places where a node's data is sent. Without is 0, the next seven follow from 1 to 7, and
 * EmploySign and Email are set to 9 and 10, leaving 8 unused.
 */
namespace es.talsaro.utils.app.resolutiontree
{
    public enum EDestinationType
    {
        Without = 0,    // Sin destino especial
        ResolutionText,
        PropertyType,
        ResolutionType,
        PhotoList,
        DrawList,
        BeginTime,
        EndTime,
        EmploySign = 9,
        Email = 10,
    }
}
