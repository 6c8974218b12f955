using es.talsaro.pgamobile.v2.core;
using es.talsaro.pgamobile.v2.core.dto;
using es.talsaro.pgamobile.v2.interfaces;
using es.talsaro.utils.dataaccess;
using es.talsaro.utils.debug;
using dranonix;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace es.talsaro.pgamobile.v2.dataaccess
{
    /// <summary>
    /// Actual class to manage the interation with db
    /// </summary>
    internal class DataBase : IDisposable
    {
        /// <summary>
        /// True only when this instance created its own DBLogic, so Dispose never closes a
        /// connection that the caller passed in.
        /// </summary>
        private bool _dispose_db = false;

        /// <summary>
        /// Stored only for a connection this class opens itself. It is never read here, and no
        /// transaction is started in this file.
        /// </summary>
        private bool _begin_transaction = false;
        /// <summary>
        /// Connection with db and with functions
        /// </summary>
        private DBLogic _db = null;

        /// <summary>
        /// Connection with db and with functions
        /// </summary>
        internal DBLogic Logic
        {
            get
            {
                return _db;
            }
        }

        /// <summary>
        /// Additional class to handle specifics functions between producto and db
        /// </summary>
        public SQLStatement Statement
        {
            get
            {
                return _db.Statement;
            }
        }

        /// <summary>
        /// Constructor. Connect to db
        /// </summary>
        /// <param name="begin_transaction">Indicates if needs to initialize transaction</param>
        public DataBase(bool begin_transaction = true)
        {
            initializate(begin_transaction, null);
        }

        /// <summary>
        /// Constructor. Use logic layer received
        /// </summary>
        /// <param name="db">DBLogic layer to use to retrieve information of db</param>
        internal DataBase(bool begin_transaction, DBLogic db) 
        {
            initializate(begin_transaction, db);
        }

        /// <summary>
        /// Constructor. Initializate if needed transaction and connection with dbms
        /// </summary>
        /// <param name="begin_transaction">Indicate if needed begin a transaction.</param>
        /// <param name="db">DBLogic layer to use to retrieve information of db</param>
        private void initializate(bool begin_transaction, DBLogic db)
        {
            Path path = new Path();
            _db = db;
            // A null DBLogic means this instance opens and owns a new SQLite connection to the
            // local database file.
            if (_db == null)
            {
                string host = path.DataBasePath;
                string name = "";
                string pass = "";
                string user = "";
                int port = 0;
                // SQLite uses only the file path, so the name, password, user and port stay empty
                // or zero.
                string database_string = DBLogic.createStringConnection(DBMSType.SQLITE, host, name, pass, user, port);


                _db = new DBLogic(DBMSType.SQLITE, database_string, App.DBConnector, false);
                _begin_transaction = begin_transaction;
                _dispose_db = true;

                // While this stays null, acceptTransaction and refuseTransaction do nothing.
                transaction_identifier = null;
            }
            else
            {
                // A borrowed DBLogic stays open after Dispose because its owner still uses it.
                _dispose_db = false;
            }
        }
        /// <summary>
        /// Generate the structure of db
        /// </summary>
        internal async Task generateStructure()
        {
            // Each call creates or updates one table. Options reads its values through this
            // connection, so the options table must exist before the log setup below.
            await Statement.createUpdateTableAsync<DTOUserRegistration>();
            await Statement.createUpdateTableAsync<DTOOption>();
            await Statement.createUpdateTableAsync<DTOProvider>();
            await Statement.createUpdateTableAsync<DTOAppointment>();
            await Statement.createUpdateTableAsync<DTOAppointmentDetail>();
            await Statement.createUpdateTableAsync<DTOPhone>();
            await Statement.createUpdateTableAsync<DTOGuild>();
            await Statement.createUpdateTableAsync<DTOScale>();
            await Statement.createUpdateTableAsync<DTOVehicle>();
            await Statement.createUpdateTableAsync<DTOEmploy>();
            await Statement.createUpdateTableAsync<DTOMaterial>();
            await Statement.createUpdateTableAsync<DTOStatus>();
            await Statement.createUpdateTableAsync<DTOInjured>();
            await Statement.createUpdateTableAsync<DTONotification>();
            await Statement.createUpdateTableAsync<DTOIssue>();
            await Statement.createUpdateTableAsync<DTOBroadcastMessage>();
            await Statement.createUpdateTableAsync<DTOResponseThird>();
            await Statement.createUpdateTableAsync<DTOResolutionCatalog>();
            await Statement.createUpdateTableAsync<DTOResolutionNode>();
            await Statement.createUpdateTableAsync<DTOSelectiveNodeCatalog>();
            await Statement.createUpdateTableAsync<DTOSelectiveNode>();
            await Statement.createUpdateTableAsync<DTOLastUpdateAppointment>();
            await Statement.createUpdateTableAsync<DTOSpecialResolution>();

            //Create the table logs

            List<ETypeLog> levels = new List<ETypeLog>(); // Log
            levels.Add(ETypeLog.VERBOSE);
            levels.Add(ETypeLog.INFORMATION);
            levels.Add(ETypeLog.ERROR);
            levels.Add(ETypeLog.SERVER_ERROR);

            // The NotStoreLogs option is read here. It is applied only after Log.createTables, so
            // the log tables are still created when storing is turned off.
            bool not_store_logs = false;
            using (Options options = new Options(this))
            {
                if (options.SendDebugLogs) //Debug Verbose
                {
                    levels.Add(ETypeLog.DEBUG_VERBOSE);
                }

                not_store_logs = options.NotStoreLogs;
            }

            Path path = new Path();


            // Log gets its own SQLite file, separate from the main database, and uses empty
            // credentials and port 0 just as the main connection does.
            Log.DBConnector = null;
            Log.DBHost = path.DataBaseLogsPath;
            Log.DBName = "";
            Log.DBPassword = "";
            Log.DBUser = "";
            Log.DBPort = 0;
            Log.LogLevel = levels.ToArray();

            await Log.createTables(DBMSType.SQLITE);

            if (not_store_logs)
            {
                // This clears the levels to store. Log.LogLevel above still holds the levels that
                // are reported.
                Log.LogLevelToStore = null;
            }
        }

        /// <summary>
        /// Accept transaction if there was one begin
        /// </summary>
        internal void acceptTransaction()
        {
            // With no transaction identifier, the call is a no-op and does not throw.
            if (transaction_identifier != null)
            {
                _db.Statement.acceptTransaction(this.transaction_identifier);
            }
        }

        /// <summary>
        /// Refuse transaction
        /// </summary>
        internal void refuseTransaction()
        {
            if (transaction_identifier != null)
            {
                _db.Statement.refuseTransaction(this.transaction_identifier);
            }
        }

        #region "Generated Code"
        // Para detectar llamadas redundantes
        private bool disposedValue = false;

        // Code adicionado para implementar correctamente el patrón descartable.
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Only a connection owned by this instance is closed. Setting it to null makes
                    // later uses of Logic or Statement fail fast.
                    if (_dispose_db && _db != null)
                    {
                        _db.Dispose();
                        _db = null;
                    }
                }

                disposedValue = true;
            }
        }

        // Este código se agrega para implementar correctamente el patrón descartable.
        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
        //Variable de transaccion que siempre debe de ser null
        #region "Transaccion"
        /// <summary>
        /// Id transaccion
        /// </summary>
        private object transaction_identifier;
        #endregion

    }
}
