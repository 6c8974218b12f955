using System;

namespace es.talsaro.pgamobile.v2.core.dto
{
    /// <summary>
    /// DTO para pasar un mensaje a la clase que implemente es.talsaro.pgamobile.v2.core.IDisplayMessage
    /// </summary>
    public class DTODisplayMessage
    {
        /// <summary>
        /// Mostrar el mensaje de la excepción
        /// </summary>
        public Exception Exception { get; set; }
        /// <summary>
        /// Mensaje a mostrar
        /// </summary>
        public string Message { get; set; }
        /// <summary>
        /// Titulo a mostrar del mensaje
        /// </summary>
        public string Tittle { get; set; }
    }
}
