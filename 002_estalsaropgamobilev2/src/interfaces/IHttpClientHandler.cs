/*
 * Contract that supplies an HttpClientHandler instance to callers.
 */
using System.Net.Http;

namespace es.talsaro.pgamobile.v2.interfaces
{
    public interface IHttpClientHandler
    {
        HttpClientHandler getHandler();
    }
}
