/*
 * Maps a push delivery result: a 64-bit temporary mark paired with a boolean outcome, read from
 * temporary_mark and result.
 */
using System.Runtime.Serialization;

namespace es.talsaro.pgamobile.v2.core.dto
{
    [DataContract]
    public class DTOPushDeliveryStatus
    {
        [DataMember(Name = "temporary_mark")]
        public long TemporaryMark
        {
            get;
            set;
        }

        [DataMember(Name = "result")]
        public bool Result
        {
            get;
            set;
        }
    }
}
