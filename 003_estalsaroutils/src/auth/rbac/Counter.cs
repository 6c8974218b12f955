/*
 * Named counter row in the counters table; AccessController keeps its "UID" sequence here.
 */
using es.talsaro.utils.dataaccess;
using System;

namespace es.talsaro.utils.auth.rbac
{
    [DBTable(Name = "counters")]
    class Counter
    {
        [DBField(FieldName = "name", Type = ParamType.String, IsPrimaryKey = true)]
        public string Name { get; set; }
        [DBField(FieldName = "value", Type = ParamType.Int64)]
        public int Value { get; set; }
    }
}
