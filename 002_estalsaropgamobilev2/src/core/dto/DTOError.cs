using System.Runtime.Serialization;

namespace es.talsaro.pgamobile.v2.core.dto
{
    [DataContract]
    /// <summary>
    /// Dto que la clase PGAMobileAPI utiliza para deserializar los mensajes de error de la API
    /// </summary>
    public class DTOError
    {
        /// <summary>
        /// Maps the error body keys "ecode" and "emsg".
        /// </summary>
        [DataMember(Name = "ecode")]
        public int Code { get; set; }
        [DataMember(Name = "emsg")]
        public string Message { get; set; }
    }
}
