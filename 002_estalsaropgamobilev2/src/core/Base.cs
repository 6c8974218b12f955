/*
 * Shared base for data helpers: keeps the Logic of an optional DataBase and uses it to expose
 * Statement and to open new connections.
 */
using es.talsaro.pgamobile.v2.dataaccess;

namespace es.talsaro.pgamobile.v2.core
{
    public abstract class Base
    {
        private utils.dataaccess.DBLogic _db;
        internal Base(DataBase database = null)
        {
            if (database!=null)
            {
                _db = database.Logic;
            }
        }

        /// <summary>
        /// Needs a database passed at construction.
        /// </summary>
        internal utils.dataaccess.SQLStatement Statement => _db.Statement;

        internal DataBase createDataBaseConnection(bool begin_transaction = true)
        {
            return new DataBase(begin_transaction,_db);
        }
    }
}
