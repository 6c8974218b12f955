using System.Collections.Generic;
using System.Runtime.Serialization;

namespace es.talsaro.pgamobile.v2.core.dto
{
    [DataContract]
    /// <summary>
    /// Dto interno usado para una linea de vehículo
    /// </summary>
    internal class DTOAppointmentDetailVehicle
    {
        /// <summary>
        /// When the "vehicles" key is missing, the list stays null rather than empty.
        /// </summary>
        [DataMember(Name = "vehicles")]
        public List<DTOVehicle> Vehicles { get; set; }
    }
}
