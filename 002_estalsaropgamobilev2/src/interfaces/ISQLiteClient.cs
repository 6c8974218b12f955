namespace es.talsaro.pgamobile.v2.interfaces
{
    /// <summary>
    /// Platform SQLite client.
    /// </summary>
    public interface ISQLiteClient
    {
    }
}
