/*
 * Data contract for an error, serialized with the member names ecode for Code and emsg for
 * Message.
 */
using System.Runtime.Serialization;

namespace es.talsaro.utils.bases.DTO
{
    [DataContract]
    public class DTOError
    {
        [DataMember(Name = "ecode")]
        public int Code { get; set; }
        [DataMember(Name = "emsg")]
        public string Message { get; set; }

    }
}
