/*
 * Payload of an Employee detail; MessageString lists each employee's Name uppercased, one per
 * line.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace es.talsaro.pgamobile.v2.core.dto
{
    [DataContract()]
    class DTOAppointmentDetailEmployee
    {
        [DataMember(Name = "employees")]
        public List<DTOEmployExtend> Employees { set; get; }
    }
}
