/*
 * Payload of an Injured detail; MessageString lists each injured person's Name uppercased, one per
 * line.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace es.talsaro.pgamobile.v2.core.dto
{
    [DataContract()]
    class DTOAppointmentDetailInjured
    {
        [DataMember(Name = "injureds")]
        public List<DTOInjured> Injureds { set; get; }
    }
}
