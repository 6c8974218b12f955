using System.Runtime.Serialization;

namespace es.talsaro.pgamobile.v2.core.dto
{
    /// <summary>
    /// Dto interno usado para almacenar los datos de localizacion de un parte.
    /// </summary>
    [DataContract]
    internal class DTOAppointmentDetailLocation
    {
        [DataMember(Name = "completeAddress")]
        public string CompleteAddress { get; set; }
        [DataMember(Name = "name")]
        public string Name { get; set; }
        /// <summary>
        /// Latitude and longitude may be missing from the payload, in which case they stay at 0.
        /// </summary>
        [DataMember(Name = "lat", IsRequired = false)]
        public double Latitude { get; set; }
        [DataMember(Name = "lng", IsRequired = false)]
        public double Longitude { get; set; }

        /// <summary>
        /// The display text is the complete address alone; when no address was received this
        /// returns null.
        /// </summary>
        public override string ToString()
        {
            return CompleteAddress;
        }
    }
}
