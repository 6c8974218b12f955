/*
 * Database engines; SQLITE is an alias with the same value as SQLite.
 */
namespace es.talsaro.utils.dataaccess
{
    public enum DBMSType
    {
        None,
        MySQL,
        SQLite,
        SQLITE = SQLite
    }
}
