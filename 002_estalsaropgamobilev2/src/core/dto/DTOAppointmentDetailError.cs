/*
 * Payload of an Error detail; its Text is the message shown, and Type holds an
 * EAppointmentDetailType value.
 */
using System;
using System.Runtime.Serialization;

namespace es.talsaro.pgamobile.v2.core.dto
{
    [DataContract()]
    class DTOAppointmentDetailError
    {
        [DataMember(Name = "type")]
        public EAppointmentDetailType Type { set; get; }

        [DataMember(Name = "text")]
        public String Text { set; get; }
    }
}
