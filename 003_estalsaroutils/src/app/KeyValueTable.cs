/*
 * Stores key/value records of type T in a database table through an SQLStatement, finding rows by
 * key or by ID and inserting or updating them. The table name comes from the DBTable attribute on
 * T. The constructors run initialize, which can create or update the schema once per closed
 * generic type and seed a "first load" flag row. modify and modifyAsync first read the stored row,
 * then insert when none is found, or copy its ID onto the argument and update. getOrCreate is
 * built on get and modify, and FirstLoad reads and writes the flag row through the same pair.
 */
using es.talsaro.utils.bases;
using es.talsaro.utils.dataaccess;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;

namespace es.talsaro.utils.app
{
    public enum EKeyValueTableMode
    {
        ByKey,
        ByID,
        CheckTableExist
    }

    public class KeyValueTable<T>
        where T : KeyValue, new()
    {
        private static readonly string PARAM_FIRST_LOAD = "first load";
        /// <summary>
        /// Static, and in a generic class a static field is shared by every instance of the same
        /// closed KeyValueTable&lt;T&gt;; once it is set, later constructions skip schema creation.
        /// </summary>
        private static bool _schema_created = false;
        private SQLStatement _statement = null;

        public T FirstLoad
        {
            get
            {
                T ret = get(PARAM_FIRST_LOAD);
                // When no flag row exists, a new unsaved record with ValueBool false is returned;
                // it is written only if the setter is called.
                if (ret == null) ret = new T() { Key = PARAM_FIRST_LOAD, ValueBool = false };
                return ret;
            }
            set
            {
                modify(value);
            }
        }

        protected SQLStatement Statement => _statement;

        public string Table { get; private set; } = "";

        /// <summary>
        /// Not set anywhere in this class, so it stays at its default ByKey unless a subclass
        /// changes it; it picks how modify finds the stored row.
        /// </summary>
        protected EKeyValueTableMode Mode { get; set; }

        public KeyValueTable(SQLStatement statement)
        {
            initialize(statement, true, false);
        }

        public KeyValueTable(SQLStatement statement, bool createdbschema, bool createfirstloadparameter)
        {
            initialize(statement, createdbschema, createfirstloadparameter);
        }

        public KeyValueTable()
        {
            // With no statement, initialize skips schema creation; a subclass has to supply one
            // through setStatement before any query runs.
            initialize(null, true, false);
        }

        public KeyValueTable(bool createdbschema)
        {
            initialize(null, createdbschema, false);
        }

        private void initialize(SQLStatement statement, bool createdbschema, bool createfirstloadparameter)
        {
            _statement = statement;
            // GetCustomAttribute yields null when T has no DBTable attribute, so reading Name then
            // throws.
            DBTableAttribute attr = new T().GetType().GetTypeInfo().GetCustomAttribute<DBTableAttribute>();
            Table = attr.Name;
            if (createdbschema == true && _schema_created == false
                && statement != null)
            {
                _statement.createUpdateTable<T>();
                _schema_created = true;
                // The flag row is seeded with true only on the construction that creates the
                // schema, and only when no such row exists yet.
                if (createfirstloadparameter == true && get(PARAM_FIRST_LOAD) == null)
                {
                    _statement.insert(new T() { Key = PARAM_FIRST_LOAD, ValueBool = true });
                }
            }
        }

        protected async Task createDBSchema()
        {
            // Unlike initialize, this does not set the shared schema flag.
            await _statement.createUpdateTableAsync<T>();
        }

        protected void setStatement(SQLStatement statement)
        {
            _statement = statement;
        }

        public bool modify(T registry)
        {
            bool ret;
            T registryStored;
            // In ByKey mode the row is matched by registry.Key; in ByID and CheckTableExist modes
            // it is matched by registry.ID.
            if (Mode == EKeyValueTableMode.ByKey)
                registryStored = get(registry.Key);
            else
                registryStored = getByID(registry.ID);
            if (registryStored == null)
                ret = _statement.insert(registry);
            else
            {
                // Copying the stored ID makes the update hit the existing row even when the match
                // was by key and the argument carried another ID; the caller's object is changed
                // as a result.
                registry.ID = registryStored.ID;
                ret = _statement.update(registry, true);
            }
            return ret;
        }

        public async Task<bool> modifyAsync(T registry)
        {
            bool ret;
            T registryStored;
            if (Mode == EKeyValueTableMode.ByKey)
                registryStored = await getAsync(registry.Key);
            else
                registryStored = await getByIDAsync(registry.ID);
            if (registryStored == null)
                ret = await _statement.insertAsync(registry);
            else
            {
                registry.ID = registryStored.ID;
                ret = await _statement.updateAsync(registry, true);
            }
            return ret;
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a quoted SQL literal, so O'Neil
        /// becomes O''Neil. For MySQL, backslashes are doubled first. Null passes through
        /// unchanged.
        /// </summary>
        private string escapeValue(string value)
        {
            if (value == null) return null;
            if (_statement.Type == DBMSType.MySQL) value = value.Replace("\\", "\\\\");
            return value.Replace("'", "''");
        }

        protected T get(string name)
        {
            string field = $"key";
            // For MySQL the column is qualified with the table name, so a table named prefs gives
            // prefs.key; other engines use the bare key column.
            if (_statement.Type == DBMSType.MySQL)
            {
                field = $"{Table}.{field}";
            }
            // modify, getOrCreate and FirstLoad treat a null result as "no row with this key".
            return _statement.selectFirstIfExists<T>(field + $" = '{escapeValue(name)}'", "");
        }

        protected async Task<T> getAsync(string name)
        {
            string field = $"key";
            if (_statement.Type == DBMSType.MySQL)
            {
                field = $"{Table}.{field}";
            }
            return await _statement.selectFirstIfExistsAsync<T>(field + $" = '{escapeValue(name)}'", "");
        }

        protected T getByID(int id)
        {
            return _statement.selectFirstIfExists<T>($"id = {id}", "");
        }

        protected async Task<T> getByIDAsync(int id)
        {
            return await _statement.selectFirstIfExistsAsync<T>($"id = {id}", "");
        }


        /// <summary>
        /// Inserts a row with an empty Value when the key is absent, then reads again so the
        /// returned object carries the stored ID.
        /// </summary>
        public T getOrCreate(string name)
        {
            if (get(name) == null)
            {
                modify(new T() { Key = name, Value = "" });
            }
            return get(name);
        }

        public async Task<T> getOrCreateAsync(string name)
        {
            if ((await getAsync(name)) == null)
            {
                await modifyAsync(new T() { Key = name, Value = "" });
            }
            return await getAsync(name);
        }

        protected bool delete(T registry)
        {
            return _statement.delete(registry);
        }

        protected async Task<bool> deleteAsync(T registry)
        {
            return await _statement.deleteAsync(registry);
        }

        /// <summary>
        /// Returns every row of the table.
        /// </summary>
        public async Task<List<T>> getTableAsync()
        {
            return await Statement.selectAsync<T>();
        }
    }
}
