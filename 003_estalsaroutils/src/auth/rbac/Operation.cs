/*
 * Operation row with an auto-incremented id and a description that AccessController keeps unique.
 */
using es.talsaro.utils.dataaccess;
using System;

namespace es.talsaro.utils.auth.rbac
{
    [DBTable(Name = "operations")]
    public class Operation
    {
        [DBField(FieldName = "id", Type = ParamType.Int32, IsPrimaryKey = true, IsAutoincrement = true)]
        public int ID { get; set; }

        [DBField(FieldName = "description", Type = ParamType.String)]
        public string Description { get; set; }
    }
}
