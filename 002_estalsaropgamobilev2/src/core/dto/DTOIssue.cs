/*
 * Maps an issue recorded for an appointment in the issues table. The setters are internal, so code
 * outside this assembly can read the fields but not set them.
 */
using System;
using es.talsaro.utils.dataaccess;

namespace es.talsaro.pgamobile.v2.core.dto
{
    [DBTable(Name = "issues")]
    /// <summary>
    /// DTO para registrar un problema o incidencia
    /// </summary>
    public class DTOIssue
    {
        /// <summary>
        /// Primary key that is auto-incremented.
        /// </summary>
        [DBField(FieldName = "id", IsAutoincrement = true, IsPrimaryKey = true, Type = ParamType.Int)]
        public int ID { get; internal set; }

        [DBField(FieldName = "ref_appointment", Type = ParamType.Int)]
        public int RefAppointment { get; internal set; }

        /// <summary>
        /// The enum is stored as an integer column.
        /// </summary>
        [DBField(FieldName = "type", Type = ParamType.Int)]
        public EIssueType Type { get; internal set; }

        [DBField(FieldName = "description", Type = ParamType.Varchar)]
        public string Description { get; internal set; }
    }
}
