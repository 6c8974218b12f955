/*
 * Permission row linking a role to a resource by id. The Role and Resource objects are not stored;
 * AccessController fills them from the ids after loading.
 */
using es.talsaro.utils.dataaccess;
using System;

namespace es.talsaro.utils.auth.rbac
{
    [DBTable(Name = "permissions")]
    public class Permision
    {
        [DBField(FieldName = "id", Type = ParamType.Int32, IsPrimaryKey = true, IsAutoincrement = true)]
        public int ID { get; set; }

        public Role Role { get; internal set; }
        public Resource Resource { get; internal set; }

        [DBField(FieldName = "ref_role", Type = ParamType.Int32)]
        internal int RefRole { get; set; }
        [DBField(FieldName = "ref_resource", Type = ParamType.Int32)]
        internal int RefResource { get; set; }
    }
}
