/*
 * Engine-specific hooks: opening a connection from a connection string, adding a typed named
 * parameter to a list, and a bool check on an ExecutionData.
 */
using System.Collections.Generic;
using System.Data.Common;

namespace es.talsaro.utils.dataaccess
{
    public interface IDBConnector
    {
        DbConnection getConnection(string connectionString);

        void addParameter(List<DbParameter> parameters, string name, ParamType type, object value);

        bool handledException(ExecutionData data);
    }
}
