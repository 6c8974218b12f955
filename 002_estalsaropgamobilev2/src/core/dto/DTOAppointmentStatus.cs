/*
 * Maps the local status of a row in the appointments table on top of DTOAppointmentBase. The enum
 * is stored as an integer column that defaults to 0.
 */
using System;
using es.talsaro.pgamobile.v2.core;
using es.talsaro.utils.dataaccess;

namespace es.talsaro.pgamobile.v2.core.dto
{
    [DBTable(Name = "appointments")]
    internal class DTOAppointmentStatus : DTOAppointmentBase
    {

        internal const string TAG = "DTOAppointmentStatus";
        /// <summary>
        /// This is the filter name that the DBFilter on LocalStatus refers to.
        /// </summary>
        internal const string FilterStatus = "DTOAppointmentStatusStatus";


        [DBIndex(Name = "uidprovider_status")]
        [DBIndex(Name = "status")]
        [DBField(FieldName = "status", DefaultValue = 0, Type = ParamType.Int)]
        [DBFilter(Name = FilterStatus)]
        public EAppointmentState LocalStatus { get; set; }
    }
}
