/*
 * Payload of an AppointmentChange detail. Its message text shows NewAppointment and, when it is
 * not blank, Observations.
 */
using System;
using System.Runtime.Serialization;

namespace es.talsaro.pgamobile.v2.core.dto
{
    [DataContract()]
    class DTOAppointmentDetailAppointmentChange
    {
        [DataMember(Name = "new_appointment")]
        public DateTime NewAppointment { set; get; }


        [DataMember(Name = "new_end_appointment")]
        public DateTime NewEndAppointment { set; get; }

        [DataMember(Name = "observations")]
        public String Observations { set; get; }
    }
}
