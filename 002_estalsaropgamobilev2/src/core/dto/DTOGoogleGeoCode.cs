using System;
using System.Runtime.Serialization;

namespace es.talsaro.pgamobile.v2.core.dto
{
    [DataContract]
    /// <summary>
    /// Dto que solo se usa en es.talsaro.pgamobile.v2.core.PGAUtils.getDistanceFromGoogleMaps
    /// y sirve para deserializar la respuesta de google distancematrix.
    /// Se excluyen en la serialización puesto que ellos en si mismo no se guardarán
    /// en la base de datos local del terminal.
    /// </summary>
    public class DTOGoogleField
    {
        /// <summary>
        /// long_name is required; short_name and types are optional.
        /// </summary>
        [DataMember(Name = "long_name", IsRequired = true)]
        public string LongName { get; set; }
        [DataMember]
        public string short_name { get; set; }
        [DataMember]
        public string[] types { get; set; }
    }

    [DataContract]
    public class DTOGoogleAddressComponents
    {
        [DataMember]
        public DTOGoogleField[] address_components { get; set; }
        [DataMember]
        public string formatted_address { get; set; }

        /// <summary>
        /// Returns the long name of the first component whose first type equals the argument, or
        /// null when nothing matches or the components are absent. Only types[0] is compared, so a
        /// component that lists the wanted type second is not found. For example, get("locality")
        /// returns the locality name.
        /// </summary>
        public string get(string component)
        {
            string result = null;
            if (this.address_components != null)
            {
                foreach (var f in this.address_components)
                {
                    if (f.types[0].Equals(component))
                    {
                        result = f.LongName;
                        break;
                    }
                }
            }
            return result;
        }
    }

    [DataContract]
    /// <summary>
    /// DTO Google Geo Code
    /// </summary>
    public class DTOGoogleGeoCode
    {
        [DataMember]
        public DTOGoogleAddressComponents[] results { get; set; }
        [DataMember(Name = "status", IsRequired = true)]
        public string HttpStatus { get; set; }
        [DataMember(Name = "error_message", IsRequired = false)]
        public string HttpsStatusError { get; set; }
    }

}
