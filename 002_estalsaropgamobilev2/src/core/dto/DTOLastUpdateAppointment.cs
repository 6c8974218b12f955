/*
 * Stores, for each appointment reference, the date that appointment was last updated in
 * last_update_appointment. ref_appointment is the primary key, so each appointment has at most one
 * row.
 */
using es.talsaro.utils.dataaccess;
using System;
using es.talsaro.utils;

namespace es.talsaro.pgamobile.v2.core.dto
{
    [DBTable(Name = "last_update_appointment")]
    /// <summary>
    /// DTO para guardar la última fecha en qu un parte fue actualizado.
    /// </summary>
    internal class DTOLastUpdateAppointment
    {
        private const string TAG = "DTOLastUpdateAppointment";

        /// <summary>
        /// This is the filter name that the DBFilter on RefAppointment refers to.
        /// </summary>
        public const string FilterRefAppointment = "DTOLastUpdateAppointmentRefAppointment";

        [DBField(FieldName ="ref_appointment", IsPrimaryKey = true, Type = ParamType.Int)]
        [DBFilter(Name = FilterRefAppointment)]
        public int RefAppointment { get; set; }

        [DBField(FieldName = "last_date", Type = ParamType.DateTime)]
        public DateTime Date { get; set; }
    }
}
