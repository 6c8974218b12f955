using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace es.talsaro.pgamobile.v2.core.dto
{
    /// <summary>
    /// Clase utilizada para el envío de datos al servidor ( datos de comunicaciones enviadas )
    /// </summary>
    [DataContract]
    public class DTOSentReport
    {
        #region Properties
        /// <summary>
        /// User has no DataMember attribute, so it is never sent in the JSON.
        /// </summary>
        public string User { get; set; }

        /// <summary>
        /// Identificador de la petición totalmente único y generado por el servidor o la App
        /// </summary>
        [DataMember(Name = "requestId")]
        public string RequestID { get; set; }

        /// <summary>
        /// Indicaría envío al finalizar la asistencia o timer
        /// </summary>
        [DataMember(Name = "type")]
        public string Type { get; set; }

        /// <summary>
        /// Identificador de la session en caso de ser enviado
        /// </summary>
        [DataMember(Name = "sessionId")]
        public string SessionID { get; set; }

        /// <summary>
        /// Marca temporal del envío
        /// </summary>
        [DataMember(Name = "temporaryMark")]
        public DateTime TemporaryMark { get; set; }

        /// <summary>
        /// Lista de Reports
        /// </summary>
        [DataMember(Name = "reports")]
        public List<DTOProviderSentReport> Reports { get; set; }
        #endregion
    }
}
