/*
 * Fetches current conditions from OpenWeather for a postal code, or with no code when it is null,
 * and maps them to a DTOWeather with temperature, description and a numeric image code. Any
 * missing response or exception gives null.
 */
using System;
using System.Threading.Tasks;
using es.talsaro.pgamobile.v2.core.dto;
using es.talsaro.pgamobile.v2.dataaccess;

namespace es.talsaro.pgamobile.v2.core
{
    public  class Weather
    {
        public async Task<core.dto.DTOWeather> GetGeoLocationAsync(String code_postal)
        {

            try
            {


                

                WebServiceOpenWeather wso_w = new WebServiceOpenWeather();
                dto.DTOOpenWeatherCode dt = null;

                if (code_postal != null)
                {
                    dt = await wso_w.GetDataOpenWeather(code_postal);
                }
                else
                {
                    dt = await wso_w.GetDataOpenWeather();
                }

                if (dt != null)
                {
                    // Only the first entry of the Weather array is read.
                    core.dto.DTOWeather weather = new core.dto.DTOWeather()
                    {
                        Temperature = dt.Main.CurrentTemp,

                        // He podido comprobar que no en todas las respuestas viene el icono, sin embargo la descripcion sí
                        description = dt.Weather[0].WeatherStateDetail,
                    };
                    // Maps the main state to an image number: Clear 1, Clouds 2, Rain 3,
                    // Thunderstorm 4, Snow 5. Any other state, such as "Mist", gives -1.
                    switch (dt.Weather[0].WeatherState)
                    {
                        case "Clear":
                            weather.Image = 1;
                            break;
                        case "Clouds":
                            weather.Image = 2;
                            break;
                        case "Rain":
                            weather.Image = 3;
                            break;
                        case "Thunderstorm":
                            weather.Image = 4;
                            break; 
                        case "Snow":
                            weather.Image = 5;
                            break;
                        default:
                            weather.Image = (-1);
                            break;


                    }
                    return weather;
                }
                return null;
            }
            catch
            {
                // This also covers responses whose Weather array is empty, since indexing [0]
                // throws.
                return null;
            }


        }
    }

}
