/*
 * Maps one row of broadcast_messages, made of the message text, a read flag and a date; none of
 * the three columns accepts null.
 */
using es.talsaro.utils.dataaccess;
using System;

namespace es.talsaro.pgamobile.v2.core.dto
{
    [DBTable(Name = "broadcast_messages")]
    public class DTOBroadcastMessage
    {
        /// <summary>
        /// Primary key that is auto-incremented, so the database assigns it.
        /// </summary>
        [DBField(FieldName = "id", IsPrimaryKey = true, IsAutoincrement = true, Type = ParamType.Int)]
        public int ID { get; set; }

        [DBField(FieldName = "message", AllowNull = false, Type = ParamType.Varchar)]
        public string Message { get; set; }

        [DBField(FieldName = "read", AllowNull = false, Type = ParamType.Boolean)]
        public bool Read { get; set; }

        [DBField(FieldName = "date", AllowNull = false, Type = ParamType.DateTime)]
        public DateTime Date { get; set; }
    }
}
