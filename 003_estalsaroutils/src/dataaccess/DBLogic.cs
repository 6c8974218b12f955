using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace es.talsaro.utils.dataaccess
{
    /// <summary>
    /// One database connection, opened on first use, and its SQLStatement. A null connector means
    /// the built-in SQLite connector. Many instances may open one file at once: a statement that
    /// finds the file locked by another connection waits for it (up to the command timeout, 30 s).
    /// </summary>
    public class DBLogic : IDisposable
    {
        private readonly string _connection_string;
        private readonly object _open_lock = new object();
        private DbConnection _connection;
        private bool _begin_transaction;

        internal DBMSType Type { get; }
        internal IDBConnector Connector { get; }
        public SQLStatement Statement { get; }

        public DBLogic(ConnectionParameters cp) : this(cp.Type, createStringConnection(cp.Type, cp.File, "", "", "", 0), null, false)
        {
        }

        /// <summary>
        /// With begin_transaction the connection works inside one transaction that Dispose commits.
        /// </summary>
        public DBLogic(DBMSType type, string connectionstring, IDBConnector connector, bool begin_transaction)
        {
            if (connector == null && type != DBMSType.SQLite)
                throw new NotSupportedException("No built-in connector for " + type);
            Type = type;
            Connector = connector ?? new SQLiteConnector();
            _connection_string = connectionstring;
            Statement = new SQLStatement(this);
            _begin_transaction = begin_transaction;
            if (begin_transaction)
                Statement.beginTransaction(this);
        }

        internal DbConnection Connection
        {
            get
            {
                lock (_open_lock)
                {
                    if (_connection == null)
                    {
                        var c = Connector.getConnection(_connection_string);
                        c.Open();
                        _connection = c;
                    }
                    return _connection;
                }
            }
        }

        /// <summary>
        /// SQLite needs only host, the file path.
        /// </summary>
        public static string createStringConnection(DBMSType type, string host, string name, string password, string user, int port)
        {
            if (type == DBMSType.SQLite)
                return new SqliteConnectionStringBuilder { DataSource = host }.ToString();
            return "Server=" + host + ";Port=" + port + ";Database=" + name + ";Uid=" + user + ";Pwd=" + password + ";";
        }

        /// <summary>
        /// Commits the transaction begun by the constructor, rolls back any other pending one and
        /// closes the connection.
        /// </summary>
        public void Dispose()
        {
            if (_begin_transaction)
                Statement.acceptTransaction(this);
            _begin_transaction = false;
            Statement.rollbackPending();
            lock (_open_lock)
            {
                if (_connection != null)
                {
                    _connection.Dispose();
                    _connection = null;
                }
            }
        }
    }

    /// <summary>
    /// Only SQLite is handled by the built-in connector: File is the database file.
    /// </summary>
    public class ConnectionParameters
    {
        public string File { get; set; }
        public DBMSType Type { get; set; }
    }

    /// <summary>
    /// A failed execution, handed to IDBConnector.handledException; when the connector handles it,
    /// the statement is tried again (up to three attempts in all).
    /// </summary>
    public class ExecutionData
    {
        public string SQL { get; set; }
        public List<StatementParameter> Parameters { get; set; }
        public Exception Exception { get; set; }
        public int Attempt { get; set; }
    }

    /// <summary>
    /// The built-in connector over Microsoft.Data.Sqlite.
    /// </summary>
    internal class SQLiteConnector : IDBConnector
    {
        public DbConnection getConnection(string connectionString)
        {
            return new SqliteConnection(connectionString);
        }

        /// <summary>
        /// Values arrive already in their stored form (numbers, text, blobs), so each binds as what
        /// it is and SQLite's column affinity does the rest.
        /// </summary>
        public void addParameter(List<DbParameter> parameters, string name, ParamType type, object value)
        {
            parameters.Add(new SqliteParameter(name, value ?? DBNull.Value));
        }

        public bool handledException(ExecutionData data)
        {
            return false;
        }
    }
}
