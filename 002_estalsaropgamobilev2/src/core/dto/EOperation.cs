namespace es.talsaro.pgamobile.v2.core.dto
{
    internal enum EOperation
    {
        Add = 0
    }
}
