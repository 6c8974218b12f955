/*
 * Entity type names in the entities table, giving each name an id that records refer to.
 */
using es.talsaro.utils.dataaccess;
using System;

namespace es.talsaro.utils.auth.rbac
{
    [DBTable(Name = "entities")]
    class Entity
    {
        [DBField(FieldName = "id", Type = ParamType.Int32, IsPrimaryKey = true, IsAutoincrement = true)]
        public int ID { get; set; }
        [DBField(FieldName = "name", Type = ParamType.String, AllowNull = false)]
        public string Name { get; set; }
    }
}
