/*
 * Resource row naming an object that an operation applies to. Setting Operation also copies its id
 * into RefOperation, so the stored reference follows the object.
 */
using es.talsaro.utils.dataaccess;
using System;

namespace es.talsaro.utils.auth.rbac
{
    [DBTable(Name = "resource")]
    public class Resource
    {
        [DBField(FieldName = "id", Type = ParamType.Int32, IsPrimaryKey = true, IsAutoincrement = true)]
        internal int ID { get; set; }
        [DBField(FieldName = "ref_operation", Type = ParamType.Int32)]
        internal int RefOperation { get; set; }
        private Operation _operation;
        public Operation Operation
        {
            get => _operation; set
            {
                // The value must not be null, since its ID is read before the field is set.
                RefOperation = value.ID;
                _operation = value;
            }
        }
        [DBField(FieldName = "object", Type = ParamType.String)]
        public String Object { get; set; }
    }
}
