/*
 * Holds the location fields address_complete, city, country, address and cp alongside a weather
 * description, an integer Image and current, minimum and maximum temperatures as doubles.
 */
namespace es.talsaro.pgamobile.v2.core.dto
{
    public class DTOWeather
    {
        public string address_complete { get; set; }
        public string city { get; set; }
        public string country { get; set; }
        public string address { get; set; }
        public string cp { get; set; }

        public string description { get; set; }
        public int Image { get; set; }
        public double Temperature { get; set; }
        public double MinTemperature { get; set; }
        public double MaxTemperature { get; set; }
    }
}
