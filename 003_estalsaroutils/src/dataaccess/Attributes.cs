using System;

namespace es.talsaro.utils.dataaccess
{
    /// <summary>
    /// Table of a mapped class; the most-derived declaration wins.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
    public class DBTableAttribute : Attribute
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// Column of a mapped property. DefaultValue is the column DEFAULT and is also written for a
    /// null value; a property equal to NullValueForInt is stored as NULL and read back from NULL.
    /// Columns with IsSyncrhonizable false keep their stored value when synchronizeList updates.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public class DBFieldAttribute : Attribute
    {
        private int _null_value_for_int;

        public string FieldName { get; set; }
        public ParamType Type { get; set; }
        public bool IsPrimaryKey { get; set; }
        public bool IsAutoincrement { get; set; }
        public object DefaultValue { get; set; }
        public bool AllowNull { get; set; } = true;
        public bool IsSyncrhonizable { get; set; } = true;
        public int NullValueForInt { get => _null_value_for_int; set { _null_value_for_int = value; HasNullValueForInt = true; } }
        internal bool HasNullValueForInt { get; private set; }
    }

    /// <summary>
    /// Index of the property's column; the same name on several properties makes one composite index.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = true)]
    public class DBIndexAttribute : Attribute
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// Name by which Filter.Name refers to the property's column.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = true)]
    public class DBFilterAttribute : Attribute
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// Name by which synchronizeList finds the column that scopes the rows.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = true)]
    public class DBForeignKeyAttribute : Attribute
    {
        public string Name { get; set; }
    }
}
