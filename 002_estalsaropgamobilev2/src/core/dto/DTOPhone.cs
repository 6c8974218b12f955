/*
 * Maps the phone numbers stored in the phones table, each keyed by its appointment plus a line
 * number. RefAppointment is indexed, filterable and tied to appointments by foreign key, so phones
 * can be fetched per appointment.
 */
using System;
using es.talsaro.utils.dataaccess;

namespace es.talsaro.pgamobile.v2.core.dto
{

    [DBTable(Name = "phones")]
    public class DTOPhone: ISynchronizableRow
    {

        #region Constants

        public const string TAG = "DTOPhone";

        public const string FilterRefAppointment = "DTOPhoneRefAppointment";

        #endregion

        #region Register propierties

        [DBIndex(Name = "phones_ref_appointment")]
        [DBFilter(Name = FilterRefAppointment)]
        [DBForeignKey(Name = "phones_ref_appointment_to_appoinments")]
        [DBField(FieldName = "ref_appointment", IsPrimaryKey = true, Type = ParamType.Int)]
        internal int RefAppointment { get; set; }

        [DBField(FieldName = "number", Type = ParamType.Text, DefaultValue = "")]
        public string Number { get; set; }

        /// <summary>
        /// Forms the primary key together with RefAppointment, so each phone of one appointment
        /// needs a distinct line number; new instances start at -1.
        /// </summary>
        [DBField(FieldName = "line_number", IsPrimaryKey  = true, Type = ParamType.Int)]
        public int LineNumber { get; set; } = -1;

        /// <summary>
        /// Register status (Normal,Pending to update...)
        /// </summary>
        public string UpdateState { get; set; }

        #endregion

    }

}
