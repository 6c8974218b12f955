/*
 * Join row linking a role to a subject, keyed on both ids. The fk_role_has_subject name on RefRole
 * is what modifyRoleAsync passes when it synchronizes a role's links.
 */
using es.talsaro.utils.dataaccess;
using System;

namespace es.talsaro.utils.auth.rbac
{
    [DBTable(Name = "role_subject")]
    public class RoleSubject : ISynchronizableRow
    {
        [DBForeignKey(Name = "fk_role_has_subject")]
        [DBField(FieldName = "ref_role", Type = ParamType.Int32, IsAutoincrement = false, IsPrimaryKey = true)]
        public int RefRole { get; set; }
        [DBField(FieldName = "ref_subject", Type = ParamType.Int32, IsAutoincrement = false, IsPrimaryKey = true)]
        public int RefSubject { get; set; }
        [DBField(FieldName = "comment", Type = ParamType.String, DefaultValue = "No comments")]
        public String Comment { get; set; } = "";

        public string UpdateState { get; set; }
    }
}
