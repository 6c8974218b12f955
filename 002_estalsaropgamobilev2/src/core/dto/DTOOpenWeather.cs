/*
 * Defines the DataContract types used to deserialize a weather JSON response. DTOOpenWeatherCode
 * is the root and holds an array of weather descriptions, a temperature block, a wind block, a
 * status code and a message. Only cod is marked required, so a response without it fails
 * deserialization, while any other missing member stays at its default (null or 0).
 */
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace es.talsaro.pgamobile.v2.core.dto
{
    [DataContract]
    public class DTOWeatherDates
    {
        /// <summary>
        /// Read from each element of the weather array; this main key is a string and is unrelated
        /// to the root object's main block.
        /// </summary>
        [DataMember(Name = "main", IsRequired = false)]
        public string WeatherState
        {
            get;
            set;
        }
        [DataMember(Name = "description", IsRequired = false)]
        public string WeatherStateDetail
        {
            get;
            set;
        }
    }

    [DataContract]
    public class DTOWeatherTemps
    {
        /// <summary>
        /// Temperatures are kept as received; no unit conversion happens here.
        /// </summary>
        [DataMember(Name = "temp", IsRequired = false)]
        public double CurrentTemp
        {
            get;
            set;
        }
        [DataMember(Name = "temp_min", IsRequired = false)]
        public double MinTemp
        {
            get;
            set;
        }
        [DataMember(Name = "temp_max", IsRequired = false)]
        public double MaxTemp
        {
            get;
            set;
        }
        /// <summary>
        /// Despite its name, this holds the humidity value and is read as an integer.
        /// </summary>
        [DataMember(Name = "humidity", IsRequired = false)]
        public int HumidityTemp
        {
            get;
            set;
        }
    }

    [DataContract]
    public class DTOWeatherWinds
    {
        [DataMember(Name = "speed", IsRequired = false)]
        public double WindSpeed
        {
            get;
            set;
        }
    }

    [DataContract]
    public class DTOOpenWeatherCode
    {
        /// <summary>
        /// An array because the service can list several conditions; it is null when the key is
        /// absent.
        /// </summary>
        [DataMember(Name = "weather", IsRequired = false)]
        public DTOWeatherDates[] Weather
        {
            get;
            set;
        }

        [DataMember(Name = "main", IsRequired = false)]
        public DTOWeatherTemps Main
        {
            get;
            set;
        }

        [DataMember(Name = "wind", IsRequired = false)]
        public DTOWeatherWinds Wind
        {
            get;
            set;
        }

        /// <summary>
        /// Required, so deserialization throws if cod is missing; the value comes from the response
        /// body, not from the transport.
        /// </summary>
        [DataMember(Name = "cod", IsRequired = true)]
        public int StatusHTTP
        {
            get;
            set;
        }

        [DataMember(Name = "message", IsRequired = false)]
        public string MessageHTTP
        {
            get;
            set;
        }
    }
}
