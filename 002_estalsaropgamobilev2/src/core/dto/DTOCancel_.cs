namespace es.talsaro.pgamobile.v2.core.dto
{
    /// <summary>
    /// Cancelar longrunningtask
    /// </summary>
    public class DTOCancel_
    {
        /// <summary>
        /// Cancelar la tarea
        /// </summary>
        public bool CancelOperation { get; set; }
        /// <summary>
        /// Internal, so only this library passes data through it.
        /// </summary>
        internal object Parameter { get; set; }
        /// <summary>
        /// Se concluyo la tarea
        /// </summary>
        public bool Finished { get; set; }
    }
}
