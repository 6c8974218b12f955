/*
 * Record row tying an entity id and an owning subject id to a unique UID from the UID counter.
 */
using es.talsaro.utils.dataaccess;
using System;

namespace es.talsaro.utils.auth.rbac
{
    [DBTable(Name = "records")]
    class Record
    {
        [DBField(FieldName = "ref_entity", Type = ParamType.Int32)]
        public int RefEntity { get; set; }
        [DBField(FieldName = "ref_subject", Type = ParamType.Int32)]
        public int RefSubject { get; set; } 
        [DBField(FieldName = "uid", Type = ParamType.Int64)]
        public long UID { get; set; }
    }
}
