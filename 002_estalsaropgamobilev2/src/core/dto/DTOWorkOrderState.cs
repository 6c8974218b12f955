/*
 * Carries a work order state under the serialized names idmasterdetail and pgamobilestatus, both
 * integers.
 */
using System.Runtime.Serialization;

namespace es.talsaro.pgamobile.v2.core.dto
{
    [DataContract]
    public class DTOWorkOrderState
    {
        [DataMember(Name = "idmasterdetail")]
        public int IDMasterDetail { get; set; }

        [DataMember(Name = "pgamobilestatus")]
        public int PGAMobileStatus { get; set; }
    }
}
