/*
 * Builds Google Maps web service URLs for reverse geocoding one point and for directions between
 * two points, sends them as GET requests through the inherited WebService helper, and deserializes
 * the JSON replies. Both methods follow the same path: normalize decimal commas, append the key
 * parameter, reject a non-200 HTTP status, then reject a body whose own status is not "OK". Each
 * of those failures is raised as a WSException. The base URL comes from GOOGLE_MAPS_URL when that
 * variable is set, so its value must end with a slash.
 */
using es.talsaro.pgamobile.v2.core.dto;
using es.talsaro.pgamobile.v2.core.exceptions;
using es.talsaro.utils.serialize;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace es.talsaro.pgamobile.v2.dataaccess
{
    public class WebServiceGoogle : WebService
    {
        /************************* Fields *************************/
        private string URL;
        /// <summary>
        /// Query-string fragment appended last to every request URL; it starts with '&amp;' because
        /// a coordinate parameter always comes before it.
        /// </summary>
        private string apikeygoogle = "&key=YOUR_GOOGLE_API_KEY";

        /************************* Methods ************************/
        public WebServiceGoogle() : base() { }

        public async Task<DTOGoogleGeoCode> MapURL(string latitud, string longitud)
        {
            try
            {
                string url = (Environment.GetEnvironmentVariable("GOOGLE_MAPS_URL") ?? "https://maps.googleapis.com/maps/api/") + "geocode/json?latlng=";
                // A coordinate written as "40,41" becomes "40.41"; without this its comma would be
                // read as the separator between latitude and longitude in the latlng value.
                String latitudReplace = latitud.Replace(',', '.');
                String longitudReplace = longitud.Replace(',', '.');
                string u = url + latitudReplace + "," + longitudReplace + apikeygoogle;
                var response = await base.getResponseExtend(u, METHOD_GET, "", "application/json", null, 1);
                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    throw new WSException(new DTOError() { Message = response.StatusCode.ToString(), Code = (int)response.StatusCode });
                }
                DTOGoogleGeoCode result = JSon.deserializeJSON<DTOGoogleGeoCode>(response.Content.ReadAsStringAsync().Result);
                // The JSON body carries its own status, so a 200 reply can still fail here; Code
                // is then always 200 because the HTTP check above has already passed.
                if (result.HttpStatus != "OK")
                {
                    throw new WSException(new DTOError() { Message = result.HttpsStatusError, Code = (int)response.StatusCode });
                }
                return result;
            }
            catch (Exception)
            {
                // Rethrows unchanged with the original stack trace, so callers see the WSException
                // or any network or parsing exception as it was raised.
                throw;
            }
        }

        public async Task<DTOGoogleAddresses> MapDirections(string latitudOrigin, string longitudOrigin, string latitudDestination, string longitudDestination)
        {
            try
            {
                // Unlike MapURL, this writes the base URL into the instance field URL, overwriting
                // it on every call.
                URL = (Environment.GetEnvironmentVariable("GOOGLE_MAPS_URL") ?? "https://maps.googleapis.com/maps/api/") + "directions/json?origin=";
                String latitudOriginReplace = latitudOrigin.Replace(',', '.');
                String longitudOriginReplace = longitudOrigin.Replace(',', '.');
                String latitudDestinationReplace = latitudDestination.Replace(',', '.');
                String longitudDestinationReplace = longitudDestination.Replace(',', '.');
                // Yields ".../directions/json?origin=lat,lng&destination=lat,lng" plus the key
                // fragment, with all four values comma-normalized as in MapURL.
                string u = URL + latitudOriginReplace + "," + longitudOriginReplace + "&destination=" + latitudDestinationReplace + "," + longitudDestinationReplace + apikeygoogle;
                var response = await base.getResponseExtend(u, METHOD_GET, "", "application/json", null, 1);
                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    throw new WSException(new DTOError() { Message = response.StatusCode.ToString(), Code = (int)response.StatusCode });
                }
                var result = JSon.deserializeJSON<DTOGoogleAddresses>(response.Content.ReadAsStringAsync().Result);
                if (result.HttpStatus != "OK")
                {
                    throw new WSException(new DTOError() { Message = result.HttpsStatusError, Code = (int)response.StatusCode });
                }
                return result;
            }
            catch (Exception)
            {
                throw;
            }
        }


    }
}
