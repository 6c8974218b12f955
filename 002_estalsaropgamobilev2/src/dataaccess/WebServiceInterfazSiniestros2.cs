/*
 * Fetches web API connection parameters from a SOAP 1.2 service by posting the stored credentials
 * and extracting four values from the reply text. The constructor stores host, user and password,
 * and getWebAPIParameters builds the envelope from them and posts it through the inherited
 * getResponseExtend. It throws WSException on any non-OK status; otherwise it returns a
 * DTOResponse whose response is filled only when the pattern matches.
 */
using es.talsaro.pgamobile.v2.core.dto;
using es.talsaro.pgamobile.v2.core.exceptions;
using System;
using System.Collections.Generic;
using System.Security;
using System.Text.RegularExpressions;

namespace es.talsaro.pgamobile.v2.dataaccess
{
    internal class WebServiceInterfazSiniestros2 : WebService
    {
        private string _host;
        private string _user;
        private string _password;

        internal WebServiceInterfazSiniestros2(string host, string user, string password)
        {
            initialize(host, user, password);
        }

        private void initialize(string host, string user, string password)
        {
            _host = host;
            _user = user;
            _password = password;
        }

        internal async System.Threading.Tasks.Task<DTOResponse<DTOWebApiParamters>> getWebAPIParameters()
        {
            DTOResponse<DTOWebApiParamters> response = null;

            List<KeyValuePair<string, string>> headerData = new List<KeyValuePair<string, string>>();
            headerData.Add(new KeyValuePair<string, string>("Content-Type", "application/soap+xml; charset=utf-8"));

            // SecurityElement.Escape replaces XML-special characters in the credentials so they
            // cannot break the envelope markup; for example, a password "a<b" is sent as "a&lt;b".
            string postString = "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap12:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:soap12=\"http://www.w3.org/2003/05/soap-envelope\"><soap12:Body><AndroidGetParametrosWebApi xmlns=\"http://tempuri.org/\"><usuario>" + SecurityElement.Escape(_user) + "</usuario><password>" + SecurityElement.Escape(_password) + "</password></AndroidGetParametrosWebApi></soap12:Body></soap12:Envelope>";

            // Only the host varies; the service path and the http scheme are fixed.
            var responseMessage = await getResponseExtend("http://" + _host + "/interfazsiniestros2/servicio.asmx", WebService.METHOD_POST, postString, "application/json", headerData, 1);
            if (responseMessage.StatusCode != System.Net.HttpStatusCode.OK)
            {
                throw new WSException(new DTOError { Code = 0, Message = "Error" });
            }

            string result = responseMessage.Content.ReadAsStringAsync().Result;
            response = new DTOResponse<DTOWebApiParamters>();

            // The tags must appear in the order url, idprovider, user, password, and groups 1 to 4
            // map in that order to the DTO fields.
            Regex r = new Regex("<url>(.*)</url>.*<idprovider>(.*)</idprovider>.*<user>(.*)</user>.*<password>(.*)</password>");

            Match match = r.Match(result);
            // A reply without these tags raises no error: response stays null, so callers must
            // check it.
            if (match.Success)
            {
                response.response = new DTOWebApiParamters()
                {
                    Url = match.Groups[1].Value,
                    IdProvider = match.Groups[2].Value,
                    User = match.Groups[3].Value,
                    Password = match.Groups[4].Value
                };
            }

            return response;
        }
    }
}
