/*
 * Stores broadcast messages in the local database, one insert per call.
 */
using System;
using System.Threading.Tasks;
using es.talsaro.pgamobile.v2.core.dto;
using es.talsaro.pgamobile.v2.dataaccess;

namespace es.talsaro.pgamobile.v2.core
{
    public class BroadcastMessages:Base
    {
        public BroadcastMessages():base(null) { }

        internal BroadcastMessages(DataBase database) : base(database) { }

        public async Task<bool> add(DTOBroadcastMessage msg)
        {
            // Opens the connection with begin_transaction false, unlike the helpers that pass
            // true.
            using (var db = createDataBaseConnection(false))
            {

                return await db.Statement.insertAsync(msg);
            }
        }
    }
}
