using System.Runtime.Serialization;

namespace es.talsaro.pgamobile.v2.core.dto
{
    /// <summary>
    /// Clase que se utilzará para obtener los elementos de la respuesta del token.
    /// </summary>
    [DataContract]
    class DTOResponseToken
    {
        #region Properties

        /// <summary>
        /// TOKENS YA CODIFICADOS
        /// </summary>
        [DataMember(Name = "token")]
        public string Token { get; set; }

        /// <summary>
        /// Time to live del token ( numero de segundos que duraran el token )
        /// </summary>
        [DataMember(Name = "ttl")]
        public int TTL { get; set; }
        #endregion
    }
}
