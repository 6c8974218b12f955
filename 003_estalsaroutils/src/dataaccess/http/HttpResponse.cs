/*
 * Plain result holder filled by HttpConnection; ContentType is never assigned there and stays
 * null.
 */
using System.Net.WebSockets;

namespace es.talsaro.utils.dataaccess.http
{
    public class HttpResponse
    {
        public string Body { get; set; }

        public string ContentType { get; set; }
        public int StatusCode { get; set; }
        public string ReasonPhrase { get; set; }

    }
}
