using System;
using System.Runtime.Serialization;

namespace es.talsaro.pgamobile.v2.core.dto
{
    [DataContract]
    internal class DTOAppointmentDetailEvralioMilestone
    {

        /// <summary>
        /// Read and written under the key "type" as an EEvralioMilestoneType value.
        /// </summary>
        [DataMember(Name = "type")]
        public EEvralioMilestoneType Type { get; set; }
    }
}
