using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace es.talsaro.utils.dataaccess
{
    /// <summary>
    /// One mapped column: its property and the DBField attribute.
    /// </summary>
    internal class DBColumn : DBRegistryLinkData
    {
        public string Name;
        public PropertyInfo Property;
        public bool CanSet;
    }

    /// <summary>
    /// Mapping of a class built once from its attributes: table, columns (public and internal
    /// properties, base class first, in declaration order), keys, indexes, filter and foreign-key
    /// names.
    /// </summary>
    internal class TableMap
    {
        private static readonly ConcurrentDictionary<Type, TableMap> _maps = new ConcurrentDictionary<Type, TableMap>();

        public string Table;
        public List<DBColumn> Columns = new List<DBColumn>();
        public List<DBColumn> Keys;
        public DBColumn AutoIncrement;
        public Dictionary<string, List<DBColumn>> Indexes = new Dictionary<string, List<DBColumn>>();
        public Dictionary<string, DBColumn> Filters = new Dictionary<string, DBColumn>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, DBColumn> ForeignKeys = new Dictionary<string, DBColumn>(StringComparer.OrdinalIgnoreCase);

        public static TableMap get(Type t)
        {
            return _maps.GetOrAdd(t, build);
        }

        private static TableMap build(Type t)
        {
            var m = new TableMap { Table = t.GetCustomAttribute<DBTableAttribute>(true)?.Name };
            if (string.IsNullOrEmpty(m.Table))
                throw new InvalidOperationException(t.Name + " has no DBTable name");
            var chain = new List<Type>();
            for (var c = t; c != null && c != typeof(object); c = c.BaseType)
                chain.Insert(0, c);
            var filters = new List<KeyValuePair<string, DBColumn>>();
            foreach (var type in chain)
            {
                var props = type.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                foreach (var p in props.OrderBy(p => p.MetadataToken))
                {
                    var f = p.GetCustomAttribute<DBFieldAttribute>(true);
                    if (f == null || p.GetMethod == null)
                        continue;
                    var set = p.SetMethod;
                    var col = new DBColumn
                    {
                        Name = f.FieldName,
                        Property = p,
                        CanSet = set != null,
                        DBFieldAttributes = f,
                        GetterCustom = (o) => p.GetValue(o),
                        SetterCustom = (o, v) => set.Invoke(o, new[] { v })
                    };
                    // A redeclared property or column replaces the base one in its place.
                    int i = m.Columns.FindIndex(c => c.Property.Name == p.Name || c.Name.Equals(f.FieldName, StringComparison.OrdinalIgnoreCase));
                    if (i >= 0) m.Columns[i] = col; else m.Columns.Add(col);
                    foreach (var a in p.GetCustomAttributes<DBIndexAttribute>(true))
                    {
                        if (!m.Indexes.ContainsKey(a.Name)) m.Indexes[a.Name] = new List<DBColumn>();
                        m.Indexes[a.Name].RemoveAll(c => c.Name == col.Name);
                        m.Indexes[a.Name].Add(col);
                    }
                    foreach (var a in p.GetCustomAttributes<DBFilterAttribute>(true))
                        m.Filters[a.Name] = col;
                    foreach (var a in p.GetCustomAttributes<DBForeignKeyAttribute>(true))
                        m.ForeignKeys[a.Name] = col;
                }
            }
            foreach (var c in m.Columns)
            {
                m.Filters.TryAdd(c.Property.Name, c);
                m.Filters.TryAdd(c.Name, c);
            }
            m.Keys = m.Columns.Where(c => c.DBFieldAttributes.IsPrimaryKey).ToList();
            m.AutoIncrement = m.Columns.FirstOrDefault(c => c.DBFieldAttributes.IsAutoincrement && c.DBFieldAttributes.IsPrimaryKey);
            return m;
        }

        /// <summary>
        /// The value to store for a column of obj: the NullValueForInt sentinel becomes NULL, a null
        /// value becomes the DefaultValue.
        /// </summary>
        public static object columnValue(DBColumn c, object obj)
        {
            var f = c.DBFieldAttributes;
            object v = c.GetterCustom(obj);
            if (f.HasNullValueForInt && v != null && (v is int || v is Enum) && Convert.ToInt64(v) == f.NullValueForInt)
                return DBNull.Value;
            if (v == null)
                v = f.DefaultValue;
            return toDB(v);
        }

        /// <summary>
        /// Stored form of a value: enums as integers, booleans as 0/1, dates as ticks, decimals as
        /// REAL.
        /// </summary>
        public static object toDB(object v)
        {
            if (v == null) return DBNull.Value;
            if (v is Enum) return Convert.ToInt64(v, CultureInfo.InvariantCulture);
            if (v is bool b) return b ? 1 : 0;
            if (v is DateTime d) return d.Ticks;
            if (v is decimal m) return (double)m;
            return v;
        }

        public static object fromDB(object v, DBColumn c)
        {
            var f = c.DBFieldAttributes;
            var t = c.Property.PropertyType;
            var u = Nullable.GetUnderlyingType(t) ?? t;
            if (v == null || v is DBNull)
            {
                if (!f.HasNullValueForInt || !(u == typeof(int) || u.IsEnum))
                    return t.IsValueType && u == t ? Activator.CreateInstance(t) : null;
                v = f.NullValueForInt;
            }
            if (u.IsEnum) return Enum.ToObject(u, Convert.ToInt64(v, CultureInfo.InvariantCulture));
            if (u == typeof(bool)) return v is string s ? (s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase)) : Convert.ToInt64(v, CultureInfo.InvariantCulture) != 0;
            if (u == typeof(DateTime)) return v is string s2 ? DateTime.Parse(s2, CultureInfo.InvariantCulture) : new DateTime(Convert.ToInt64(v, CultureInfo.InvariantCulture));
            if (u.IsInstanceOfType(v)) return v;
            return Convert.ChangeType(v, u, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Text identity of a row's key values, comparable between objects and stored rows.
        /// </summary>
        public static string keyText(IEnumerable values)
        {
            var parts = new List<string>();
            foreach (var v in values)
                parts.Add(v is DBNull ? "\u0000" : Convert.ToString(v, CultureInfo.InvariantCulture));
            return string.Join("\u0001", parts);
        }
    }
}
