using es.talsaro.utils.dataaccess;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace es.talsaro.utils.debug
{
    /// <summary>
    /// Application log. A write whose level is in LogLevel (null = every level) goes to the debug
    /// output and, when its level is also in LogLevelToStore ({ALL} = every level, null = none) and
    /// DBHost names the log database, to the logs_daily table. OnWriteCompleted then receives the
    /// entry on a worker thread. Nothing here throws.
    /// </summary>
    public static class Log
    {
        private static readonly object _lock = new object();
        private static DBMSType _type = DBMSType.SQLite;

        public static IDBConnector DBConnector { get; set; }
        public static string DBHost { get; set; }
        public static string DBName { get; set; } = "";
        public static string DBPassword { get; set; } = "";
        public static string DBUser { get; set; } = "";
        public static int DBPort { get; set; }
        public static ETypeLog[] LogLevel { get; set; }
        public static ETypeLog[] LogLevelToStore { get; set; } = new ETypeLog[] { ETypeLog.ALL };
        public static Func<DTOLog, Task> OnWriteCompleted { get; set; }

        private static DBLogic open()
        {
            return new DBLogic(_type, DBLogic.createStringConnection(_type, DBHost, DBName, DBPassword, DBUser, DBPort), DBConnector, false);
        }

        private static bool contains(ETypeLog[] levels, ETypeLog type)
        {
            return levels.Contains(ETypeLog.ALL) || levels.Contains(type);
        }

        /// <summary>
        /// Creates the four log tables in the log database.
        /// </summary>
        public static Task createTables(DBMSType type)
        {
            return Task.Run(() => store(() =>
            {
                _type = type;
                using (var db = open())
                {
                    db.Statement.createUpdateTable<DTOLogDaily>();
                    db.Statement.createUpdateTable<DTOLogMonthly>();
                    db.Statement.createUpdateTable<DTOLogYearly>();
                    db.Statement.createUpdateTable<DTOLogStored>();
                }
            }));
        }

        public static Task emptyLogs()
        {
            return deleteLogs("");
        }

        /// <summary>
        /// Keeps only the error entries.
        /// </summary>
        public static Task emptyNotErrorLogs()
        {
            return deleteLogs("log_type <> " + (int)ETypeLog.Error);
        }

        private static Task deleteLogs(string where)
        {
            return Task.Run(() => store(() =>
            {
                using (var db = open())
                {
                    db.Statement.deleteAsync<DTOLogDaily>(where, null).Wait();
                    db.Statement.deleteAsync<DTOLogMonthly>(where, null).Wait();
                    db.Statement.deleteAsync<DTOLogYearly>(where, null).Wait();
                    db.Statement.deleteAsync<DTOLogStored>(where, null).Wait();
                }
            }));
        }

        public static Task WriteAsync(ETypeLog type, string tag, string description, bool notify = true, Exception ex = null)
        {
            if (ex != null)
                description += Environment.NewLine + ex;
            return Task.Run(() => Write(type, tag, description, notify));
        }

        /// <summary>
        /// notify: hand the entry to OnWriteCompleted.
        /// </summary>
        public static void Write(ETypeLog type, string tag, string description, bool notify = true)
        {
            try
            {
                var log = new DTOLogDaily { Time = DateTime.Now, Type = type, Tag = tag ?? "", Description = description ?? "" };
                if (LogLevel == null || contains(LogLevel, type))
                {
                    System.Diagnostics.Debug.WriteLine(log.Time.ToString("yyyy-MM-dd HH:mm:ss") + " [" + type + "] " + log.Tag + ": " + log.Description);
                    var levels = LogLevelToStore;
                    if (levels != null && contains(levels, type) && !string.IsNullOrEmpty(DBHost))
                        store(() =>
                        {
                            using (var db = open())
                                db.Statement.insert(log);
                        });
                }
                var handler = OnWriteCompleted;
                if (notify && handler != null)
                    Task.Run(async () =>
                    {
                        try { await handler(log).ConfigureAwait(false); } catch { }
                    });
            }
            catch
            {
            }
        }

        public static void ConsoleWrite(string tag, string message)
        {
            System.Diagnostics.Debug.WriteLine(tag + ": " + message);
        }

        private static void store(Action action)
        {
            try
            {
                lock (_lock)
                    action();
            }
            catch
            {
            }
        }
    }
}
