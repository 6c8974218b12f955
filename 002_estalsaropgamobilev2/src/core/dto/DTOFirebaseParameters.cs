namespace es.talsaro.pgamobile.v2.core.dto
{
    /// <summary>
    /// Parametros Firebase
    /// </summary>
    public class DTOFirebaseParameters
    {   
        /// <summary>
        /// Token recibido de Firebase para token de notificaciones push
        /// </summary>
        public string Token { get; set; }
    }
    
}
