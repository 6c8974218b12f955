namespace es.talsaro.pgamobile.v2.core.dto
{
    /// <summary>
    /// Dto interno contiene la informacion básica a enviar para crear un parte.
    /// </summary>
    internal class DTOAppointmentDetailPackageToSend
    {
        /// <summary>
        /// Groups the detail to create with the provider identifiers, endpoint and remote id it is
        /// sent with; Detail is a field, the rest are properties.
        /// </summary>
        public DTOAppointmentDetail Detail;
        public string UIDProvider { get; set; }
        public string IDProvider { get; set; }
        public string EndPoint { get; set; }
        public int IDRemote { get; set; }
    }
}
