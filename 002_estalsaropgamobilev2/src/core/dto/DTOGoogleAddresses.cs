using System.Runtime.Serialization;

namespace es.talsaro.pgamobile.v2.core.dto
{
    /// <summary>
    /// Mirrors the nesting of the route response: routes contain legs, legs contain steps, and each
    /// step has a start and an end location.
    /// </summary>
    [DataContract]
    /// <summary>
    /// Dto que solo se usa en es.talsaro.pgamobile.v2.core.PGAUtils.getDistanceFromGoogleMaps
    /// y sirve para deserializar la respuesta de google distancematrix.
    /// Se excluyen en la serialización puesto que ellos en si mismo no se guardarán
    /// en la base de datos local del terminal.
    /// </summary>
    public class DTOGoogleDataLocation
    {
        [DataMember(Name = "lat")]
        public double Latitude { get; set; }
        [DataMember(Name = "lng")]
        public double Longitude { get; set; }
    }

    [DataContract]
    public class DTOGoogleFields
    {
        /// <summary>
        /// Both locations are IsRequired, so a step missing either one fails deserialization.
        /// </summary>
        [DataMember(Name = "start_location", IsRequired = true)]
        public DTOGoogleDataLocation StartLocation { get; set; }
        [DataMember(Name = "end_location", IsRequired = true)]
        public DTOGoogleDataLocation EndLocation { get; set; }
    }

    [DataContract]
    public class DTOGoogleLegsComponents
    {
        /// <summary>
        /// The lowercase member names match the JSON keys directly, since no Name is given.
        /// </summary>
        [DataMember]
        public DTOGoogleFields[] steps { get; set; }
    }

    [DataContract]
    public class DTOGoogleRoutesComponents
    {
        [DataMember]
        public DTOGoogleLegsComponents[] legs { get; set; }
    }

    /// <summary>
    /// DTO Google Adresses
    /// </summary>
    [DataContract]
    public class DTOGoogleAddresses
    {
        /// <summary>
        /// A response without "routes" leaves the array null.
        /// </summary>
        [DataMember(Name = "routes")]
        public DTOGoogleRoutesComponents[] Routes { get; set; }
        /// <summary>
        /// The status is required; error_message may be absent, leaving the property null.
        /// </summary>
        [DataMember(Name = "status", IsRequired = true)]
        public string HttpStatus { get; set; }
        [DataMember(Name = "error_message", IsRequired = false)]
        public string HttpsStatusError { get; set; }
    }
}
