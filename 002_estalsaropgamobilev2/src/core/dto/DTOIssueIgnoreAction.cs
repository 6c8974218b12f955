namespace es.talsaro.pgamobile.v2.core.dto
{
    /// <summary>
    /// Dto para rechazar un parte.
    /// </summary>
    public class DTOIssueIgnoreAction
    {
        /// <summary>
        /// Hidden from callers, who only read the message and set Response.
        /// </summary>
        internal DTOIssue Issue { get; set; }
        /// <summary>
        /// Mensaje que se pasará al usuario pidiéndole confirmación.
        /// </summary>
        public string MessageToRequest { get; internal set; }
        /// <summary>
        /// Respuesta del usuario
        /// </summary>
        public bool Response { get; set; }
    }
}
