/*
 * Queries current weather for a Spanish postal code and returns it as a DTOOpenWeatherCode. It
 * throws WSException when the HTTP status is not OK or when the deserialized body reports a status
 * other than 200.
 */
using es.talsaro.pgamobile.v2.core.dto;
using System;
using es.talsaro.pgamobile.v2.core.exceptions;
using es.talsaro.utils.serialize;

namespace es.talsaro.pgamobile.v2.dataaccess
{
    public class WebServiceOpenWeather : WebService
    {
        public WebServiceOpenWeather() : base()
        {
        }

        public async System.Threading.Tasks.Task<DTOOpenWeatherCode> GetDataOpenWeather(string zipCode = null)
        {
            try
            {
                string postString = "YOUR_OPENWEATHER_APP_ID";
                // The OPENWEATHER_URL environment variable can override the base URL. Zip "28001"
                // yields "?zip=28001,es&appid=...&units=metric", while a null zipCode concatenates
                // as empty, giving "zip=,es".
                string url = (Environment.GetEnvironmentVariable("OPENWEATHER_URL") ?? "http://api.openweathermap.org/data/2.5/weather") + "?" + "zip=" + zipCode + ",es&appid=" + postString + "&units=metric";
                var responseMessage = await getResponseExtend(url, WebService.METHOD_GET, "", "application/json", null, 1);
                if (responseMessage.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    throw new WSException(new DTOError { Code = (int)responseMessage.StatusCode, Message = responseMessage.StatusCode.ToString() });
                }
                DTOOpenWeatherCode ret = JSon.deserializeJSON<DTOOpenWeatherCode>(responseMessage.Content.ReadAsStringAsync().Result);
                // The body carries its own status, checked separately from the HTTP one.
                if (ret.StatusHTTP != 200)
                {
                    throw new WSException(new DTOError { Code = ret.StatusHTTP, Message = ret.MessageHTTP });
                }
                return ret;

            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
