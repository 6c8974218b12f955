using System.Runtime.Serialization;

namespace es.talsaro.pgamobile.v2.core.dto
{
    /// <summary>
    /// Clase que representa un PRovider con su registro de envío al servidor.
    /// Para que envía al soporte ( que es quien lo recoge )
    /// </summary>
    [DataContract]
    public class DTOProviderSentReport
    {
        #region Properties

        /// <summary>
        /// Identificador del provider ( id remoto )
        /// </summary>
        [DataMember(Name = "uid")]
        public string UIDProvider { get; set; }

        /// <summary>
        /// Número de mensajes enviados sin error
        /// </summary>
        [DataMember(Name = "sent")]
        public int MessagesSent { get; set; }

        /// <summary>
        /// Número de mensajes enviados con error
        /// </summary>
        [DataMember(Name = "we")]
        public int WithError { get; set; }

        /// <summary>
        /// Último error
        /// </summary>
        [DataMember(Name = "le")]
        public string LastError { get; set; }
        #endregion
    }
}
