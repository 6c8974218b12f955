/*
 * Describes one HTTP request for HttpConnection; Method 0 equals METHOD_POST, and null Headers
 * means no extra headers are added.
 */
using System.Collections.Generic;
using System.Net.Http;

namespace es.talsaro.utils.dataaccess.http
{
    public class EndpointParameters
    {
        public string URL { get; set; } = "";
        public int Method { get; set; } = 0;
        public string ContentType { get; set; } = "application/json";
        public string Data { get; set; } = "";
        public List<KeyValuePair<string, string>> Headers;
    }
}
