/*
 * Reads a reduced view of appointments rows, adding the local status and the from date-time,
 * stored as ticks, to the base appointment fields.
 */
using System;
using es.talsaro.utils.dataaccess;

namespace es.talsaro.pgamobile.v2.core.dto
{

    [DBTable(Name = "appointments")]
    internal class DTOPendingDownload: DTOAppointmentBase
    {

        #region Propierties

        /// <summary>
        /// The enum is stored as an int and defaults to 0.
        /// </summary>
        [DBField(FieldName = "status", DefaultValue = 0, Type = ParamType.Int)]
        public EAppointmentState LocalStatus { get; set; }

        [DBField(FieldName = "from_datetime", Type = ParamType.BigInt, DefaultValue = 0)]
        public Int64 FromDateTimeTicks { get; set; }

        #endregion

    }

}
