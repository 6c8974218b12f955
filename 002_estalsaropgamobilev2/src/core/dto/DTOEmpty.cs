namespace es.talsaro.pgamobile.v2.core.dto
{
    /// <summary>
    /// Dto vacio usado para simbolizar el final de una accion.
    /// </summary>
    public class DTOEmpty
    {
    }
}
