/*
 * Sends a log message to a remote manager service as a JSON POST with Basic authentication,
 * attaching the app version, device platform, manufacturer, model and local IPv4 address.
 * SendDataToManager wraps a DTOManager payload in a request envelope, serializes it, sets the
 * authorization header and awaits getResponseExtend. GetLocalIPAddress supplies the IP field. The
 * caller receives the same empty DTO whether the send succeeds or fails.
 */
using es.talsaro.pgamobile.v2.core;
using es.talsaro.pgamobile.v2.core.dto;
using es.talsaro.pgamobile.v2.core.exceptions;
using es.talsaro.utils.crypt;
using es.talsaro.utils.serialize;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace es.talsaro.pgamobile.v2.dataaccess
{
    public class WebServiceWebManager : WebService
    {
        public async Task<DTOEmpty> SendDataToManager(String user, String password, ETypeMessageManager type, String message)
        {
            DTOEmpty dtoe = new DTOEmpty();
            try
            { 
                HttpResponseMessage response;
                // The WEBMANAGER_URL environment variable overrides the endpoint, and the fallback
                // applies only when that variable is unset (null), not when it is empty.
                String sURL = Environment.GetEnvironmentVariable("WEBMANAGER_URL") ?? "https://licencias.example/webmanager/manager_webapi.php";
            
                DTORequest<DTOManager> dtor = new DTORequest<DTOManager>();

    

                // Token and provider stay empty, so the only credentials sent are those in the
                // Basic header set below.
                dtor.token = "";
                dtor.provider = "";
                dtor.debug = false;
                dtor.action = "sendLogManager";
                dtor.aktype = "request";

                DTOManager dtom = new DTOManager();
                dtom.Code = 0;
                dtom.Type = type;
                dtom.Message = message;
                dtom.AppVersion = Parameters.StringVersion;
                dtom.VersionOS = Plugin.DeviceInfo.CrossDeviceInfo.Current.Platform.ToString()
                    + " " + Plugin.DeviceInfo.CrossDeviceInfo.Current.Version;
                dtom.VersionTerminal = Plugin.DeviceInfo.CrossDeviceInfo.Current.Manufacturer
                    + " " + Plugin.DeviceInfo.CrossDeviceInfo.Current.Model;
                // This is an empty string when the device has no IPv4 address or the lookup fails.
                dtom.IP = WebServiceWebManager.GetLocalIPAddress();
                dtor.parameters = dtom;

                String json = JSon.serializeJSON(dtor);

                //AuthorizationType.Basic
                setAuthorizationHeader(AuthorizationType.Basic, Base64.Encode(user + ":" + password));

                WebServiceParameters parameters = new WebServiceParameters();
                parameters.ContentType = "application/json";
                parameters.Data = json;
                parameters.Method = METHOD_POST;
                parameters.URL = sURL;
                parameters.ReportLog = false;
                response = await this.getResponseExtend(parameters);
                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    //error
                    DTOError dto = new DTOError();
                    dto.Message = response.StatusCode.ToString();
                    dto.Code = (int)response.StatusCode;
                    WSException e = new WSException(dto);
                }

                return dtoe;
            }
            catch
            {
                // Any exception raised while building, serializing or sending ends here and
                // returns the same empty DTO as the success path.
                return dtoe;
            }

        }


        /// <summary>
        /// Resolves the device's own host name through DNS and returns the first IPv4 address in
        /// the list. It returns an empty string when there is no IPv4 entry or when resolution
        /// throws.
        /// </summary>
        public static string GetLocalIPAddress()
        {
            try
            {
                var host = Dns.GetHostEntry(Dns.GetHostName());
                foreach (var ip in host.AddressList)
                {
                    // InterNetwork means IPv4, so IPv6 entries are skipped.
                    if (ip.AddressFamily == AddressFamily.InterNetwork)
                    {
                        return ip.ToString();
                    }
                }
                return "";
            }
            catch (Exception e)
            {
                return "";
            }
            
        }



    }
}
