using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace es.talsaro.utils.dataaccess
{
    /// <summary>
    /// Statements over the classes mapped with DBTable/DBField, run on the owning DBLogic's
    /// connection. Where fragments are raw SQL over column names ("" or null for none, a leading
    /// AND is dropped); orders are raw ORDER BY bodies; limitTo/limitLength are offset/count, 0
    /// meaning no limit. The Async methods run synchronously and return completed tasks, so
    /// callers that block on them cannot deadlock.
    /// </summary>
    public class SQLStatement
    {
        private readonly DBLogic _logic;
        private readonly object _lock = new object();
        private DbTransaction _transaction;
        private object _owner;

        internal SQLStatement(DBLogic logic)
        {
            _logic = logic;
        }

        public DBMSType Type => _logic.Type;

        /// <summary>
        /// Row id given by the last insert.
        /// </summary>
        public int lastID { get; private set; }

        #region Transactions
        /// <summary>
        /// Starts a transaction owned by the token; false (and nothing done) for a null token or
        /// while another transaction is open.
        /// </summary>
        public bool beginTransaction(object owner)
        {
            lock (_lock)
            {
                if (owner == null || _transaction != null) return false;
                _transaction = _logic.Connection.BeginTransaction();
                _owner = owner;
                return true;
            }
        }

        public bool acceptTransaction(object owner)
        {
            return endTransaction(owner, true);
        }

        public bool refuseTransaction(object owner)
        {
            return endTransaction(owner, false);
        }

        private bool endTransaction(object owner, bool commit)
        {
            lock (_lock)
            {
                if (owner == null || _transaction == null || !ReferenceEquals(owner, _owner)) return false;
                try
                {
                    if (commit) _transaction.Commit(); else _transaction.Rollback();
                }
                finally
                {
                    _transaction.Dispose();
                    _transaction = null;
                    _owner = null;
                }
                return true;
            }
        }

        internal void rollbackPending()
        {
            lock (_lock)
            {
                if (_transaction != null) endTransaction(_owner, false);
            }
        }
        #endregion

        #region Schema
        /// <summary>
        /// Creates the table with its keys, defaults and NOT NULL columns, adds the columns an older
        /// table lacks and creates the indexes (named table_index).
        /// </summary>
        public bool createUpdateTable<T>()
        {
            var m = TableMap.get(typeof(T));
            var defs = m.Columns.Select(c => columnDef(c, c == m.AutoIncrement, false)).ToList();
            if (m.Keys.Count > 0 && (m.AutoIncrement == null || m.Keys.Count > 1))
                defs.Add("PRIMARY KEY (" + names(m.Keys) + ")");
            if (m.AutoIncrement != null && m.Keys.Count > 1)
                defs[m.Columns.IndexOf(m.AutoIncrement)] = columnDef(m.AutoIncrement, false, false);
            nonQuery("CREATE TABLE IF NOT EXISTS " + q(m.Table) + " (" + string.Join(", ", defs) + ")", null);
            var existing = execute("PRAGMA table_info(" + q(m.Table) + ")", null, cmd => readAll(cmd, r => r.GetString(1)));
            foreach (var c in m.Columns.Where(c => !existing.Contains(c.Name, StringComparer.OrdinalIgnoreCase)))
                nonQuery("ALTER TABLE " + q(m.Table) + " ADD COLUMN " + columnDef(c, false, true), null);
            foreach (var i in m.Indexes)
                nonQuery("CREATE INDEX IF NOT EXISTS " + q(m.Table + "_" + i.Key) + " ON " + q(m.Table) + " (" + names(i.Value) + ")", null);
            return true;
        }

        public Task<bool> createUpdateTableAsync<T>()
        {
            return run(() => createUpdateTable<T>());
        }

        public Task emptyTableAsync<T>()
        {
            return run(() => nonQuery("DELETE FROM " + q(TableMap.get(typeof(T)).Table), null));
        }

        private static string columnDef(DBColumn c, bool autoincrement, bool added)
        {
            var f = c.DBFieldAttributes;
            string def = q(c.Name) + " " + sqlType(f.Type);
            if (autoincrement)
                return def + " PRIMARY KEY AUTOINCREMENT";
            // SQLite adds a NOT NULL column to an existing table only when it has a default.
            if (!f.AllowNull && !(added && f.DefaultValue == null))
                def += " NOT NULL";
            if (f.DefaultValue != null)
                def += " DEFAULT " + literal(TableMap.toDB(f.DefaultValue));
            return def;
        }

        private static string sqlType(ParamType t)
        {
            switch (t)
            {
                case ParamType.String: return "TEXT";
                case ParamType.Decimal: return "REAL";
                case ParamType.ByteArray: return "BLOB";
                default: return "INTEGER";
            }
        }

        private static string literal(object v)
        {
            if (v is string s) return "'" + s.Replace("'", "''") + "'";
            return Convert.ToString(v, CultureInfo.InvariantCulture);
        }
        #endregion

        #region Rows by object
        /// <summary>
        /// Inserts the row, replacing a stored row with the same key; the autoincrement column is
        /// left to the database and its new value written back to obj.
        /// </summary>
        public bool insert<T>(T obj)
        {
            return insertRow(TableMap.get(typeof(T)), obj);
        }

        public Task<bool> insertAsync<T>(T obj)
        {
            return run(() => insert(obj));
        }

        /// <summary>
        /// Writes every non-key column of the class to the row with obj's key.
        /// </summary>
        public bool update<T>(T objSource, bool throwchanges = false)
        {
            return updateRow(TableMap.get(typeof(T)), objSource, false) > 0;
        }

        public Task<bool> updateAsync<T>(T objSource, bool throwchanges = false)
        {
            return run(() => update(objSource, throwchanges));
        }

        public bool delete<T>(T obj)
        {
            var m = TableMap.get(typeof(T));
            var ps = keyParams(m, m.Keys.Select(k => TableMap.columnValue(k, obj)));
            return nonQuery("DELETE FROM " + q(m.Table) + " WHERE " + keyWhere(m), ps) > 0;
        }

        public Task<bool> deleteAsync<T>(T obj)
        {
            return run(() => delete(obj));
        }

        /// <summary>
        /// Replaces obj's mapped values with the stored row that has its key; false when there is none.
        /// </summary>
        public Task<bool> loadAsync<T>(T obj)
        {
            return run(() =>
            {
                var m = TableMap.get(typeof(T));
                var ps = keyParams(m, m.Keys.Select(k => TableMap.columnValue(k, obj)));
                return execute(selectSQL(m, " WHERE " + keyWhere(m), "", 0, 1), ps, cmd =>
                {
                    using (var r = cmd.ExecuteReader())
                    {
                        if (!r.Read()) return false;
                        fill(m, r, obj);
                        return true;
                    }
                });
            });
        }
        #endregion

        #region Rows by predicate
        public Task<int> deleteAsync<T>(string fwhere, List<StatementParameter> fparams)
        {
            return run(() => nonQuery("DELETE FROM " + q(TableMap.get(typeof(T)).Table) + where(fwhere), fparams));
        }

        public Task<int> deleteAsync<T>(StatementOptions options)
        {
            return run(() =>
            {
                var m = TableMap.get(typeof(T));
                var ps = new List<StatementParameter>();
                return nonQuery("DELETE FROM " + q(m.Table) + where(m, options, ps), ps);
            });
        }

        public Task<List<T>> selectAsync<T>(string fwhere = "", string forder = "", List<StatementParameter> parameters = null, int limitTo = 0, int limitLength = 0) where T : new()
        {
            return run(() => select<T>(where(fwhere), forder, parameters, limitTo, limitLength));
        }

        public Task<List<T>> selectAsync<T>(StatementOptions options) where T : new()
        {
            return run(() =>
            {
                var ps = new List<StatementParameter>();
                return select<T>(where(TableMap.get(typeof(T)), options, ps), options.OrderBy, ps, options.LimitTo, options.LimitLength);
            });
        }

        /// <summary>
        /// The first row, or null when nothing matches.
        /// </summary>
        public T selectFirstIfExists<T>(string fwhere, string forder) where T : class, new()
        {
            return select<T>(where(fwhere), forder, null, 0, 1).FirstOrDefault();
        }

        public Task<T> selectFirstIfExistsAsync<T>(string fwhere = "", string forder = "", List<StatementParameter> parameters = null) where T : class, new()
        {
            return run(() => select<T>(where(fwhere), forder, parameters, 0, 1).FirstOrDefault());
        }

        public Task<T> selectFirstIfExistsAsync<T>(StatementOptions options) where T : class, new()
        {
            return run(() =>
            {
                var ps = new List<StatementParameter>();
                return select<T>(where(TableMap.get(typeof(T)), options, ps), options.OrderBy, ps, options.LimitTo, 1).FirstOrDefault();
            });
        }

        /// <summary>
        /// The autoincrement key (or first key) of the first match, Int32.MinValue when none.
        /// </summary>
        public Task<int> getIDAsync<T>(string fwhere, List<StatementParameter> parameters)
        {
            return run(() =>
            {
                var m = TableMap.get(typeof(T));
                var id = m.AutoIncrement ?? m.Keys.First();
                var v = execute("SELECT " + q(id.Name) + " FROM " + q(m.Table) + where(fwhere) + " LIMIT 1", parameters, cmd => cmd.ExecuteScalar());
                return v == null || v is DBNull ? Int32.MinValue : Convert.ToInt32(v, CultureInfo.InvariantCulture);
            });
        }

        private List<T> select<T>(string sqlwhere, string forder, List<StatementParameter> parameters, int offset, int count) where T : new()
        {
            var m = TableMap.get(typeof(T));
            return execute(selectSQL(m, sqlwhere, forder, offset, count), parameters, cmd => readAll(cmd, r =>
            {
                var o = new T();
                fill(m, r, o);
                return o;
            }));
        }

        private static string selectSQL(TableMap m, string sqlwhere, string forder, int offset, int count)
        {
            string sql = "SELECT " + names(m.Columns) + " FROM " + q(m.Table) + sqlwhere;
            if (!string.IsNullOrWhiteSpace(forder)) sql += " ORDER BY " + forder;
            if (count > 0 || offset > 0) sql += " LIMIT " + (count > 0 ? count : -1) + " OFFSET " + offset;
            return sql;
        }

        private static void fill(TableMap m, DbDataReader r, object o)
        {
            for (int i = 0; i < m.Columns.Count; i++)
                if (m.Columns[i].CanSet)
                    m.Columns[i].SetterCustom(o, TableMap.fromDB(r.GetValue(i), m.Columns[i]));
        }
        #endregion

        #region Synchronization
        /// <summary>
        /// Makes the stored rows in the scope of the items (the rows whose foreign-key column, named
        /// by the DBForeignKey tablename, holds a value found in the items) match the items: rows
        /// with an item's key are updated, except their non-synchronizable columns; the other items
        /// are inserted; with throwchanges, stored rows in scope missing from the items are deleted.
        /// Runs in its own transaction when none is open.
        /// </summary>
        public Task synchronizeListAsync<T>(string tablename, List<T> items, bool throwchanges = false, DataReport report = null)
        {
            return run(() => synchronize(tablename, items, throwchanges, report));
        }

        public Task synchronizeListAsync<T>(SynchronizeListOptions<T> options)
        {
            return run(() => synchronize(options.ForeignKey, options.List, options.DeleteIfNotExists, null));
        }

        private bool synchronize<T>(string foreignkey, List<T> items, bool delete, DataReport report)
        {
            var m = TableMap.get(typeof(T));
            if (!m.ForeignKeys.TryGetValue(foreignkey, out var fk))
                throw new ArgumentException(typeof(T).Name + " has no foreign key " + foreignkey);
            if (items == null || items.Count == 0)
                return true;
            object token = new object();
            bool own = beginTransaction(token);
            try
            {
                var scope = items.Select(i => TableMap.columnValue(fk, i)).Distinct().Select((v, i) => new StatementParameter("@__s" + i, fk.DBFieldAttributes.Type, v)).ToList();
                var stored = execute("SELECT " + names(m.Keys) + " FROM " + q(m.Table) + " WHERE " + q(fk.Name) + " IN (" + string.Join(",", scope.Select(p => p.Nombre)) + ")", scope,
                    cmd => readAll(cmd, r => Enumerable.Range(0, m.Keys.Count).Select(i => r.GetValue(i)).ToArray()));
                var keys = new HashSet<string>(stored.Select(s => TableMap.keyText(s)));
                var seen = new HashSet<string>();
                foreach (var item in items)
                {
                    string key = TableMap.keyText(m.Keys.Select(k => TableMap.columnValue(k, item)));
                    seen.Add(key);
                    bool exists = keys.Contains(key);
                    if (exists) updateRow(m, item, true); else insertRow(m, item);
                    if (item is ISynchronizableRow row) row.UpdateState = exists ? "updated" : "inserted";
                    report?.increment();
                }
                if (delete)
                    foreach (var s in stored.Where(s => !seen.Contains(TableMap.keyText(s))))
                        nonQuery("DELETE FROM " + q(m.Table) + " WHERE " + keyWhere(m), keyParams(m, s));
                if (own) acceptTransaction(token);
                return true;
            }
            catch
            {
                if (own) refuseTransaction(token);
                throw;
            }
        }
        #endregion

        #region Helpers
        private bool insertRow(TableMap m, object obj)
        {
            var cols = m.Columns.Where(c => c != m.AutoIncrement).ToList();
            var ps = cols.Select((c, i) => new StatementParameter("@p" + i, c.DBFieldAttributes.Type, TableMap.columnValue(c, obj))).ToList();
            string sql = "INSERT OR REPLACE INTO " + q(m.Table) + (cols.Count == 0 ? " DEFAULT VALUES" : " (" + names(cols) + ") VALUES (" + string.Join(", ", ps.Select(p => p.Nombre)) + ")");
            long id = 0;
            int n = execute(sql, ps, cmd =>
            {
                int a = cmd.ExecuteNonQuery();
                cmd.Parameters.Clear();
                cmd.CommandText = "SELECT last_insert_rowid()";
                id = Convert.ToInt64(cmd.ExecuteScalar(), CultureInfo.InvariantCulture);
                return a;
            });
            lastID = (int)id;
            if (m.AutoIncrement != null && m.AutoIncrement.CanSet)
                m.AutoIncrement.SetterCustom(obj, TableMap.fromDB(id, m.AutoIncrement));
            return n > 0;
        }

        private int updateRow(TableMap m, object obj, bool synchronizable)
        {
            if (m.Keys.Count == 0)
                throw new InvalidOperationException(m.Table + " has no primary key");
            var cols = m.Columns.Where(c => !c.DBFieldAttributes.IsPrimaryKey && (!synchronizable || c.DBFieldAttributes.IsSyncrhonizable)).ToList();
            if (cols.Count == 0)
                return 0;
            var ps = keyParams(m, m.Keys.Select(k => TableMap.columnValue(k, obj)));
            ps.AddRange(cols.Select((c, i) => new StatementParameter("@p" + i, c.DBFieldAttributes.Type, TableMap.columnValue(c, obj))));
            string sets = string.Join(", ", cols.Select((c, i) => q(c.Name) + " = @p" + i));
            return nonQuery("UPDATE " + q(m.Table) + " SET " + sets + " WHERE " + keyWhere(m), ps);
        }

        private static string keyWhere(TableMap m)
        {
            return string.Join(" AND ", m.Keys.Select((k, i) => q(k.Name) + " = @k" + i));
        }

        private static List<StatementParameter> keyParams(TableMap m, IEnumerable<object> values)
        {
            return values.Select((v, i) => new StatementParameter("@k" + i, m.Keys[i].DBFieldAttributes.Type, v)).ToList();
        }

        private static string where(string fwhere)
        {
            if (string.IsNullOrWhiteSpace(fwhere)) return "";
            fwhere = fwhere.Trim();
            if (fwhere.StartsWith("AND ", StringComparison.OrdinalIgnoreCase)) fwhere = fwhere.Substring(4);
            return " WHERE " + fwhere;
        }

        /// <summary>
        /// WHERE clause of StatementOptions: its SQL and every filter, AND-ed; fills ps with the
        /// options' parameters and the filters' values.
        /// </summary>
        private static string where(TableMap m, StatementOptions o, List<StatementParameter> ps)
        {
            var parts = new List<string>();
            string sql = where(o.SQL);
            if (sql != "") parts.Add("(" + sql.Substring(7) + ")");
            if (o.Parameters != null) ps.AddRange(o.Parameters);
            int n = 0;
            foreach (var f in o.Filters ?? new List<Filter>())
            {
                if (!m.Filters.TryGetValue(f.Name ?? "", out var c))
                    throw new ArgumentException(m.Table + " has no filter " + f.Name);
                var type = c.DBFieldAttributes.Type;
                List<string> pnames = new List<string>();
                if ((f.Type == EFilterType.In || f.Type == EFilterType.Between) && f.ObjectValue is IEnumerable list && !(f.ObjectValue is string))
                    foreach (var v in list) pnames.Add(param(ps, type, v, ref n));
                else
                    pnames.Add(param(ps, type, f.ObjectValue, ref n));
                string col = q(c.Name);
                switch (f.Type)
                {
                    case EFilterType.In: parts.Add(pnames.Count == 0 ? "0 = 1" : col + " IN (" + string.Join(", ", pnames) + ")"); break;
                    case EFilterType.Between: parts.Add(col + " BETWEEN " + pnames[0] + " AND " + pnames[pnames.Count - 1]); break;
                    case EFilterType.Like: parts.Add(col + " LIKE " + pnames[0]); break;
                    case EFilterType.NotEqual: parts.Add(col + " <> " + pnames[0]); break;
                    case EFilterType.Less: parts.Add(col + " < " + pnames[0]); break;
                    case EFilterType.LessOrEqual: parts.Add(col + " <= " + pnames[0]); break;
                    case EFilterType.Greater: parts.Add(col + " > " + pnames[0]); break;
                    case EFilterType.GreaterOrEqual: parts.Add(col + " >= " + pnames[0]); break;
                    default: parts.Add(f.ObjectValue == null ? col + " IS NULL" : col + " = " + pnames[0]); break;
                }
            }
            return parts.Count == 0 ? "" : " WHERE " + string.Join(" AND ", parts);
        }

        private static string param(List<StatementParameter> ps, ParamType type, object value, ref int n)
        {
            var p = new StatementParameter("@__f" + n++, type, TableMap.toDB(value));
            ps.Add(p);
            return p.Nombre;
        }

        private static string q(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        private static string names(IEnumerable<DBColumn> cols)
        {
            return string.Join(", ", cols.Select(c => q(c.Name)));
        }

        private static List<R> readAll<R>(DbCommand cmd, Func<DbDataReader, R> row)
        {
            var list = new List<R>();
            using (var r = cmd.ExecuteReader())
                while (r.Read())
                    list.Add(row(r));
            return list;
        }

        private int nonQuery(string sql, List<StatementParameter> parameters)
        {
            return execute(sql, parameters, cmd => cmd.ExecuteNonQuery());
        }

        /// <summary>
        /// Runs one command on the connection, inside the open transaction if any. A failure goes
        /// to the connector, which may handle it (the command is tried again) or not (it is thrown).
        /// </summary>
        private R execute<R>(string sql, List<StatementParameter> parameters, Func<DbCommand, R> action)
        {
            for (int attempt = 1; ; attempt++)
            {
                lock (_lock)
                {
                    try
                    {
                        using (var cmd = _logic.Connection.CreateCommand())
                        {
                            cmd.CommandText = sql;
                            cmd.Transaction = _transaction;
                            if (parameters != null)
                            {
                                var list = new List<DbParameter>();
                                foreach (var p in parameters)
                                    _logic.Connector.addParameter(list, p.Nombre, p.Tipo, TableMap.toDB(p.Valor));
                                cmd.Parameters.AddRange(list.ToArray());
                            }
                            return action(cmd);
                        }
                    }
                    catch (Exception e)
                    {
                        if (attempt >= 3 || !_logic.Connector.handledException(new ExecutionData { SQL = sql, Parameters = parameters, Exception = e, Attempt = attempt }))
                            throw;
                    }
                }
            }
        }

        private static Task<R> run<R>(Func<R> f)
        {
            try
            {
                return Task.FromResult(f());
            }
            catch (Exception e)
            {
                return Task.FromException<R>(e);
            }
        }
        #endregion
    }
}
