/*
 * Wraps HttpClient to send string bodies by POST, PUT or GET and returns the body, status code and
 * reason phrase in an HttpResponse. Each HttpConnection holds an optional authorization scheme,
 * which is written to its client's default headers on every call. It also holds a one-slot
 * semaphore, so only one request at a time runs on it. HttpPool hands out connections by name,
 * creates and keeps one on the first lookup, and disposes all of them when it is disposed.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace es.talsaro.utils.dataaccess.http
{

    public class HttpConnection: IDisposable
    {

        /// <summary>
        /// Until setAuthorizationHeader is called, this holds the enum's default key and a null
        /// value.
        /// </summary>
        private KeyValuePair<AuthorizationType, string> _authorizationValues;
        private HttpClient _client;
        private string _name;
        private SemaphoreSlim _semaphore;

        public readonly static int METHOD_POST = 0;
        public readonly static int METHOD_GET = 1;
        public readonly static int METHOD_PUT = 2;

        /// <summary>
        /// Reports the client's timeout in milliseconds; it throws after Dispose, because _client
        /// is then null.
        /// </summary>
        public long TimeOut { get => (long)_client.Timeout.TotalMilliseconds; }

        public string Name { get => _name; }


        /// <summary>
        /// Here timeout is already in milliseconds, unlike the public int constructor, which takes
        /// seconds.
        /// </summary>
        internal HttpConnection(string name, int timeout=0)
        {
            initializate(name, timeout);
        }
        public HttpConnection()
        {
            initializate("", 0);
        }


        public HttpConnection(int timeout)
        {
            // Seconds are converted to milliseconds; for example 30 becomes 30000.
            initializate("", timeout*1000);
        }

        private void initializate(string name, int timeout)
        {
            _client = new HttpClient();
            // A timeout of zero or less keeps HttpClient's default timeout, and ExpectContinue is
            // turned off only when a timeout is given.
            if (timeout > 0)
            {
                _client.Timeout = TimeSpan.FromMilliseconds(timeout);
                _client.DefaultRequestHeaders.ExpectContinue = false;
            }
            _name = name;
            _semaphore = new SemaphoreSlim(1);
        }

        public void setAuthorizationHeader(AuthorizationType type, string value)
        {
            _authorizationValues = new KeyValuePair<AuthorizationType, string>(type, value);
        }

        public async Task<HttpResponse> getResponseAsync(EndpointParameters p)
        {
            HttpResponseMessage response = null;
            using (var content = new StringContent(p.Data, Encoding.UTF8, p.ContentType))
            {
                // Custom headers go on the content headers, so they travel with the body; the GET
                // branch ignores the content, so they are not sent there.
                if (p.Headers != null)
                {
                    foreach (var i in p.Headers)
                    {
                        content.Headers.Add(i.Key, i.Value);
                    }
                }

                // The scheme is written to the client's default headers, so it applies to this
                // request and to later ones. Key sends scheme "key" with "=" before the value; for
                // example value abc gives "key =abc".
                if (_authorizationValues.Key == AuthorizationType.Basic)
                {
                    _client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", _authorizationValues.Value);
                }
                else if (_authorizationValues.Key == AuthorizationType.Bearer)
                {
                    _client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", _authorizationValues.Value);
                }
                else if (_authorizationValues.Key == AuthorizationType.Key)
                {
                    _client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("key", "=" + _authorizationValues.Value);
                }
                else
                {
                    _client.DefaultRequestHeaders.Authorization = null;
                }


                var httpResponse = new HttpResponse();
                // Only one send runs at a time per connection; the release sits in finally, so a
                // failed send does not leave the semaphore held.
                await _semaphore.WaitAsync();
                try
                {
                    if (p.Method == METHOD_PUT)
                    {
                        response = await _client.PutAsync(p.URL, content);
                    }
                    else if (p.Method == METHOD_POST)
                    {
                        response = await _client.PostAsync(p.URL, content);
                    }
                    else
                    {
                        // Any method other than PUT and POST ends here, not only METHOD_GET.
                        response = await _client.GetAsync(p.URL);
                    }

                    // Non-success status codes do not throw; callers must check StatusCode.
                    // ContentType is left unset.
                    httpResponse.Body = await response.Content.ReadAsStringAsync();
                    httpResponse.StatusCode = (int)response.StatusCode;
                    httpResponse.ReasonPhrase = response.ReasonPhrase;

                }
                finally
                {
                    // response stays null when the send threw, so there is nothing to dispose.
                    if (response != null)
                    {
                        response.Dispose();
                    }
                    _semaphore.Release();
                }
                return httpResponse;
            }
        }

        public async Task<HttpResponse> getResponseAsync(string httpuri, int method, string data, string mediatype = "application/json", List<KeyValuePair<string, string>> headers = null)
        {
            // Null data becomes an empty body, because StringContent is built from it.
            return await getResponseAsync(new EndpointParameters()
            {
                URL = httpuri,
                Method = method,
                ContentType = mediatype,
                Data = data ?? "",
                Headers = headers
            });
        }

        #region IDisposable Support
        private bool disposedValue; 

        /// <summary>
        /// Only the first call does any work. Afterwards the fields are null, so further requests
        /// throw NullReferenceException.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    _client.Dispose();
                    _semaphore.Dispose();
                }
                _semaphore = null;
                _client = null;
                _name = null;

                disposedValue = true;
            }
        }

         
        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }

    public class HttpPool : IDisposable
    {
        List<HttpConnection> _connections = new List<HttpConnection>();

        public HttpConnection this[string key]
        {
            get { return getConnection(key); }
        }

        /// <summary>
        /// Linear search by case-sensitive ordinal name match. A miss creates a connection with the
        /// default timeout and keeps it for later lookups.
        /// </summary>
        private HttpConnection getConnection(string name)
        {
            HttpConnection result = null;

            foreach (HttpConnection c in _connections)
            {
                if (c.Name.Equals(name))
                {
                    result = c;
                    break;
                }
            }
            if (result == null)
            {
                result = new HttpConnection(name);
                _connections.Add(result);
            }
            return result;
        }
        #region IDisposable Support
        private bool disposedValue;

        /// <summary>
        /// Disposes every pooled connection once; afterwards the list is null, so the indexer
        /// throws.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                   
                    foreach (HttpConnection c in _connections)
                    {
                        c.Dispose();
                    }
                }
                _connections = null;
                disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put clean-up code in Dispose(bool disposing) above.
            Dispose(true);
        }
        #endregion
    }

}
