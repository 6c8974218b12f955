/*
 * Generic data-contract envelopes for a request and its response. The request carries debug,
 * token, action, provider and typed parameters. The response carries debug, token and provider,
 * plus a DTOError and a typed response. No DataMember here sets Name, so the members serialize
 * under their property names as written.
 */
using System.Runtime.Serialization;

namespace es.talsaro.utils.bases.DTO
{
    [DataContract]
    public class DTORequest<T>
    {
        [DataMember]
        public bool debug { get; set; }
        [DataMember]
        public string token { get; set; }
        [DataMember]
        public string action { get; set; }
        [DataMember]
        public string provider { get; set; }
        [DataMember]
        public T parameters { get; set; }
        /// <summary>
        /// Set to "request" by the initializer whenever an instance is constructed with new.
        /// </summary>
        [DataMember]
        public string aktype { get; set; } = "request";

    }


    [DataContract]
    public class DTOResponse<T>
    {
        [DataMember]
        public string type { get; set; }
        [DataMember]
        public bool debug { get; set; }
        [DataMember]
        public string token { get; set; }
        [DataMember]
        public string provider { get; set; }
        [DataMember]
        public DTOError error { get; set; }
        [DataMember]
        public T response { get; set; }
    }
}
