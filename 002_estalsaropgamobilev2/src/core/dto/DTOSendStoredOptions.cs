using es.talsaro.pgamobile.v2.interfaces;

namespace es.talsaro.pgamobile.v2.core.dto
{
    /// <summary>
    /// Opciones para el almacenaje de un appointment
    /// </summary>
    public class DTOSendStoredOptions 
    {
        #region Properties 
        /// <summary>
        /// Appointment a enviar
        /// </summary>
        public IDTOAppointment AppointmentToSend { get; set; }
        #endregion
    }
}
