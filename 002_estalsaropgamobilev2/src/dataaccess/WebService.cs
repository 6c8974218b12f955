/*
 * Sends HTTP requests for derived web service classes and checks whether a URL is reachable. A
 * WebServiceParameters object describes one request. getResponseExtend opens a fresh HttpClient
 * for it and applies the instance's timeout and authorization settings plus the request headers.
 * It then sends the request in a retry loop tracked by a WebServiceTaskPackage and disposes the
 * client before returning the response. isOnline keeps per-URL times of the last successful check
 * in static lists, shared by every instance under one lock, so a recent success is answered
 * without a request. Derived classes set the timeout and authorization before making requests.
 */
using es.talsaro.utils.debug;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Diagnostics;

namespace es.talsaro.pgamobile.v2.dataaccess
{
    public class WebServiceParameters
    {
        public string URL { get; set; } = "";
        public string ContentType { get; set; } = "application/json";
        public List<KeyValuePair<string, string>> Headers;
        public int Method { get; set; } = WebService.METHOD_GET;
        public string Data { get; set; } = "";
        public bool ReportLog { get; set; } = true;

        /// <summary>
        /// Total tries, counting the first, allowed when a request fails with HttpRequestException;
        /// the default 1 means no retry.
        /// </summary>
        public int NumberOfAttempts = 1;
        /// <summary>
        /// Total tries for a host-not-found failure, each retry preceded by a 500 ms pause; the
        /// default 5 allows four retries and about two seconds of added wait.
        /// </summary>
        public int NumberOfAttemptsDNSError = 5;

        /// <summary>
        /// Text written to the debug log before a request is sent. Headers are listed only when the
        /// list is not null, the body is written in full, and any method code other than DELETE,
        /// GET or POST is printed as PUT.
        /// </summary>
        public override string ToString()
        {
            string s = "URL: " + URL + Environment.NewLine +
                "Content-type: " + ContentType + Environment.NewLine +
                "Method: ";

            if (Method == WebService.METHOD_DELETE)
            {
                s += "DELETE";
            }
            else if (Method == WebService.METHOD_GET)
            {
                s += "GET";
            }
            else if (Method == WebService.METHOD_POST)
            {
                s += "POST";
            }
            else
            {
                s += "PUT";
            }

            s += Environment.NewLine;

            if (Headers != null)
            {
                s += "Headers: " + Environment.NewLine;
                foreach (KeyValuePair<string, string> item in Headers)
                {
                    s += item.Key + ": " + item.Value + Environment.NewLine;
                }
            }
            s += "Content: " + Environment.NewLine + Data + Environment.NewLine;
            return s;
        }

    }

    /// <summary>
    /// State of one request across its retry loop: Count is raised before each try, so the first
    /// try is 1, and Count is the value the attempt limits are compared with.
    /// </summary>
    internal class WebServiceTaskPackage
    {
        public WebServiceParameters Parameters { get; set; }

        public HttpContent Content { get; set; }

        public HttpResponseMessage Response { get; set; }

        public HttpClient Connection { get; set; }

        public int Count { get; set; }
        public long MilliSeconds { get; set; }
    }

    /// <summary>
    /// Base of web service classes. Is an abstract class and should not be instantiated 
    /// </summary>
    public abstract class WebService : IDisposable
    {
        /// <summary>
        /// Log tag
        /// </summary>
        private static readonly string TAG = "WebService";

        /// <summary>
        /// POST Method
        /// </summary>
        public static readonly int METHOD_POST = 0;
        /// <summary>
        /// GET Method
        /// </summary>
        public static readonly int METHOD_GET = 1;
        /// <summary>
        /// PUT Method
        /// </summary>
        public static readonly int METHOD_PUT = 2;
        /// <summary>
        /// DELETE Method
        /// </summary>
        public static readonly int METHOD_DELETE = 3;
        /// <summary>
        /// Time out of a connection
        /// </summary>
        public int TimeOut { get; private set; } = 30;
        public long MilliSeconds { get; private set; }
        /// <summary>
        /// Number of attempt to check if connection is working, checking status code
        /// </summary>
        public int NumberOfAttemptsToCheckOnLine { get; set; } = 5;


        /// <summary>
        /// Registro de ultimo check on line
        /// </summary>
        private static List<DateTime> LastIsOnLineCheck { get; set; } = new List<DateTime>();

        /// <summary>
        /// Parallel to LastIsOnLineCheck: the URL at an index owns the timestamp at the same index.
        /// Entries are only ever appended, so an index found once stays valid; both lists are
        /// touched only under Mutex.
        /// </summary>
        private static List<string> LastURLOnLineCheck { get; set; } = new List<string>();

        private static readonly object Mutex = new object();
        /// <summary>
        /// Single-slot semaphore, so callers of WaitToStartNewConnectionAsync pause one after
        /// another: with three waiting, the last resumes roughly 300 ms after the first started.
        /// </summary>
        private static SemaphoreSlim SemaphorePauseBetweenConnections { get; set; } = new SemaphoreSlim(1);

        /// <summary>
        /// Seconds during which a successful isOnline result for a URL is reused without a new
        /// request; static, so it applies to every instance.
        /// </summary>
        public static int IsOnlineCheckPeriod { get; set; } = 60;

        [DataContract]
        private class WSUser
        {
            [DataMember]
            public string user { get; set; }
            [DataMember]
            public string password { get; set; }
        }


        /// <summary>
        /// A seconds value of zero or less leaves the client's own default timeout in place.
        /// </summary>
        private static void initializeConnection(HttpClient cli, int seconds = 30)
        {
            //To avoid null refernce
            if (seconds > 0)
            {
                cli.Timeout = new TimeSpan(0, 0, seconds);
            }

            //To avoid header: Keep-Alive
            cli.DefaultRequestHeaders.ConnectionClose = false;
            // Without an Expect: 100-continue header, POST and PUT send their body at once instead
            // of waiting for an interim reply from the server.
            cli.DefaultRequestHeaders.ExpectContinue = false;
        }

        /// <summary>
        /// Set time out value
        /// </summary>
        /// <param name="seconds">Number of seconds</param>
        protected void setTimeOut(int seconds)
        {
            // Takes effect on the next getResponseExtend call, because each call builds its own
            // client from TimeOut; isOnline always uses 20 seconds.
            this.TimeOut = seconds;
        }

        private static bool isHostNotFound(Exception ex)
        {
            // Only the exception itself and its direct inner exception are examined; a socket
            // error nested two levels deep is not recognised.
            SocketException se = ex as SocketException ?? ex.InnerException as SocketException;
            return se != null && se.SocketErrorCode == SocketError.HostNotFound;
        }

        /// <summary>
        /// Wait to next connection
        /// </summary>
        /// <returns></returns>
        async private Task WaitToStartNewConnectionAsync()
        {
            //Para que no salten conexiones demasiado rápido, espero 100ms
            await SemaphorePauseBetweenConnections.WaitAsync();

            // The pause happens while the semaphore is held, which is what spaces the callers out.
            await Task.Delay(100);

            SemaphorePauseBetweenConnections.Release();
        }

        /// <summary>
        ///Get timeout on seconds
        /// </summary>
        /// <returns></returns>
        protected int getTimeOut()
        {
            return this.TimeOut;
        }

        /// <summary>
        /// Values for Authorization header
        /// </summary>
        private KeyValuePair<AuthorizationType, string> _authorizationValues;

        /// <summary>
        /// To set Authotization header
        /// </summary>
        /// <param name="type">Bearer/Basic</param>
        /// <param name="value">Value</param>
        protected void setAuthorizationHeader(AuthorizationType type, string value = null)
        {
            // Kept until replaced and applied to every later request of this instance, not just
            // the next one.
            _authorizationValues = new KeyValuePair<AuthorizationType, string>(type, value);

        }

        /// <summary>
        /// Extend method to perform custom connections to ws
        /// </summary>
        /// <param name="p">WebServiceParameters</param>
        /// <returns>Response message</returns>
        protected async Task<HttpResponseMessage> getResponseExtend(WebServiceParameters p)
        {

            // A new client for each call, disposed in the finally block, so nothing is shared
            // between calls, while every retry of this call uses this same client.
            HttpClient _connection = new HttpClient();

            initializeConnection(_connection, TimeOut);

            WebServiceTaskPackage taskpackage;
            try
            {



                // Content is built for every method, but only PUT and POST send it; for GET and
                // DELETE, Data is ignored.
                HttpContent content = new StringContent(p.Data, Encoding.UTF8, p.ContentType);


                using (content)
                {
                    if (p.Headers != null)
                    {
                        foreach (KeyValuePair<string, string> header in p.Headers)
                        {
                            // Request headers go on the client, so every method sends them. Names
                            // the client refuses, such as content headers, go on the content.
                            if (!_connection.DefaultRequestHeaders.TryAddWithoutValidation(header.Key, header.Value))
                            {
                                content.Headers.Add(header.Key, header.Value);
                            }
                        }
                    }

                    // Basic and Bearer set the typed Authorization header with that scheme, Key
                    // adds the raw value key=<value> without validation, and any other type clears
                    // the Authorization header.
                    if(_authorizationValues.Key == AuthorizationType.Basic)
                    {
                        _connection.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", _authorizationValues.Value);
                    }
                    else if (_authorizationValues.Key == AuthorizationType.Bearer)
                    {
                        _connection.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", _authorizationValues.Value);
                    }
                    else if (_authorizationValues.Key == AuthorizationType.Key)
                    {
                        _connection.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", "key=" + _authorizationValues.Value);
                    }
                    else
                    {
                        _connection.DefaultRequestHeaders.Authorization = null;
                    }

                    // The request is logged once, before the first try, not on each retry.
                    if (p.ReportLog)
                    {
                        //Enviamos mensaje al nivel de report
                        await Log.WriteAsync(ETypeLog.DEBUG_VERBOSE, TAG, p.ToString(), true);
                    }

                    taskpackage = new WebServiceTaskPackage { Connection = _connection, Parameters = p, Content = content, Response = null, MilliSeconds = 0 };
                    bool exit = false;
                    bool force_delay = false;
                    do
                    {
                        // Only a host-not-found failure sets force_delay, so only those retries
                        // wait 500 ms; an HttpRequestException retry starts immediately.
                        if (force_delay)
                        {
                            await Task.Delay(500);
                            force_delay = false;
                        }
                        taskpackage.Count++;

                        

                        Stopwatch stopwatch = Stopwatch.StartNew();
                        try
                        {

                            // Any method code other than PUT, POST or DELETE is sent as GET.
                            if (taskpackage.Parameters.Method == METHOD_PUT)
                            {
                                taskpackage.Response= await _connection.PutAsync(taskpackage.Parameters.URL, taskpackage.Content);
                            }
                            else if (taskpackage.Parameters.Method == METHOD_POST)
                            {
                                taskpackage.Response= await _connection.PostAsync(taskpackage.Parameters.URL, taskpackage.Content);
                            }
                            else if (taskpackage.Parameters.Method == METHOD_DELETE)
                            {
                                taskpackage.Response= await _connection.DeleteAsync(taskpackage.Parameters.URL);
                            }
                            else
                            {
                                taskpackage.Response= await _connection.GetAsync(taskpackage.Parameters.URL);
                            }
                            stopwatch.Stop();

                            if (taskpackage.Parameters.ReportLog)
                            {
                                String response = await taskpackage.Response.Content.ReadAsStringAsync();
                                //Enviamos mensaje al nivel de report
                                await Log.WriteAsync(ETypeLog.DEBUG_VERBOSE, TAG, response, true);
                                
                                await Log.WriteAsync(ETypeLog.DEBUG_VERBOSE, TAG, "Connected to: " + taskpackage.Parameters.URL +" ("+stopwatch.ElapsedMilliseconds.ToString()+" ms)", true);
                            }
                            // No status check is made, so any response the server returns,
                            // including 404 or 500, ends the loop and reaches the caller.
                            exit = true;
                        }

                        catch (Exception ex) when (ex is SocketException || isHostNotFound(ex))
                        {
                            // DNS failure is recognised by the socket error code, also when it is
                            // wrapped in another exception.
                            if (isHostNotFound(ex))
                            {
                                // With the default limit of 5, tries 1 to 4 log a retry and loop
                                // after a 500 ms pause, and the fifth logs the error and rethrows.
                                if (taskpackage.Count >= taskpackage.Parameters.NumberOfAttemptsDNSError) //Last time
                                {

                                    if (taskpackage.Parameters.ReportLog)
                                    {
                                        await Log.WriteAsync(ETypeLog.ERROR, TAG, ex.Message, true);
                                    }
                                    // The rethrow keeps the original stack, and the outer finally
                                    // still disposes the client.
                                    throw;
                                }
                                else
                                {
                                    if (taskpackage.Parameters.ReportLog)
                                    {
                                        await Log.WriteAsync(ETypeLog.DEBUG_VERBOSE, TAG, "Retry connecto to (No such host in known): " + taskpackage.Parameters.URL, true);
                                    }
                                    exit = false;
                                    force_delay = true;
                                }
                            }
                            else
                            {
                                // A socket error with any other code is rethrown at once without
                                // retry. Because this catch comes first, an HttpRequestException
                                // wrapping a host-not-found socket error is handled above with the
                                // DNS limit, not by the HttpRequestException catch below.
                                throw;
                            }
                        }
                        catch (HttpRequestException ex)
                        {
                            // Count is shared by both failure kinds: with NumberOfAttempts 2, a
                            // host-not-found failure on try 1 and an HttpRequestException on try 2
                            // give 2 >= 2, so the exception is rethrown.
                            if (taskpackage.Count >= taskpackage.Parameters.NumberOfAttempts) //Last time
                            {

                                if (taskpackage.Parameters.ReportLog)
                                {
                                    await Log.WriteAsync(ETypeLog.ERROR, TAG, ex.Message, true);
                                }
                                throw;
                            }
                            else
                            {
                                if (taskpackage.Parameters.ReportLog)
                                {
                                    await Log.WriteAsync(ETypeLog.DEBUG_VERBOSE, TAG, "Retry connecto to: " + taskpackage.Parameters.URL, true);
                                }
                                exit = false;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any other exception, such as the TaskCanceledException HttpClient
                            // raises on timeout, is logged and rethrown without retry.
                            if (taskpackage.Parameters.ReportLog)
                            {
                                await Log.WriteAsync(ETypeLog.ERROR, TAG, ex.Message, true);
                            }
                            throw;
                        }
                        finally
                        {
                            stopwatch = null;
                        }
                    } while (!exit);

                    this.MilliSeconds = taskpackage.MilliSeconds;
                    return taskpackage.Response;
                }
            }
            finally
            {
                //Close
                _connection.Dispose();
                // Runs on return and on every rethrow above.
                _connection = null;

            }
        }

        /// <summary>
        /// Extend method to perform custom connections to ws
        /// </summary>
        /// <param name="p">WebServiceParameters</param>
        /// <returns>Response message</returns>
        protected async Task<HttpResponseMessage> getResponseExtend(string httpuri, int method, string data, string contenttype = "application/json", List<KeyValuePair<string, string>> headers = null, int attempts = 1)
        {
            // In this shorthand ReportLog stays true and NumberOfAttemptsDNSError stays 5; only
            // the given fields are set.
            return await getResponseExtend(new WebServiceParameters
            {
                ContentType = contenttype,
                Data = data,
                Headers = headers,
                Method = method,
                URL = httpuri,
                NumberOfAttempts = attempts
            });
        }

        // Para detectar llamadas redundantes
        private bool disposedValue = false;

        /// <summary>
        /// Method that checks weather the device have connection or not
        /// </summary>
        /// <returns></returns>
        protected async Task<bool> isOnline(string url, bool force = false)
        {
            // An empty or whitespace URL throws before the cache lists are touched.
            if (string.IsNullOrWhiteSpace(url))
            {
                throw (new Exception("Cant check if empty url is online"));
            }

            int i = 0;

            bool check_needed = false;
            //Verificamos primero si hemos hecho una verificación recientemente
            lock (Mutex)
            {
                bool find = false;

                // Linear search by exact string match; the index found is kept in i and used later
                // by the request task to store the success time.
                for (i = 0; i < LastIsOnLineCheck.Count; i++)
                {
                    if (LastURLOnLineCheck[i].Equals(url))
                    {
                        find = true;
                        break;
                    }
                }

                if (!find)
                {
                    // A new URL starts at DateTime.MinValue, so its first call always makes a
                    // request.
                    LastIsOnLineCheck.Add(DateTime.MinValue);
                    LastURLOnLineCheck.Add(url);
                    i = LastIsOnLineCheck.Count - 1;
                }
                // check_needed is set when the last success is newer than the period. With a
                // period of 60 and a success at 10:00:00, a call at 10:00:45 returns true at once,
                // while one at 10:01:01 makes a request. Failures never update the timestamp, so
                // they are never cached.
                if (!force && LastIsOnLineCheck[i].AddSeconds(IsOnlineCheckPeriod) > DateTime.Now)
                {
                    check_needed = true;
                }
            }
            if (check_needed)
            {
                return true;//Está activo
            }

            int attempts = 0;
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
            // StartNew with an async lambda completes as soon as the lambda first awaits, so
            // awaiting it does not wait for the checks; the outcome arrives through the
            // TaskCompletionSource awaited at the end.
            await Task.Factory.StartNew(async (t) =>
            {
                var x = (TaskCompletionSource<bool>)t;
                bool result = false;
                //Si es necesario hacemos otra
                using (HttpClient cli = new HttpClient())
                {
                    // Fixed 20-second timeout for each check, independent of TimeOut.
                    initializeConnection(cli, 20);

                    do
                    {
                        try
                        {
                            HttpResponseMessage response = await cli.GetAsync(url);

                            // Only 200 OK counts as online; any other status, such as 204, counts
                            // as a failed attempt, and the loop retries immediately with no pause.
                            result = response.StatusCode == HttpStatusCode.OK;
                            if (result)
                            {
                                lock (Mutex)
                                {
                                    // Only successes refresh the timestamp that lets later calls
                                    // skip the request.
                                    LastIsOnLineCheck[i] = DateTime.Now;
                                }
                            }
                            // The result is set once, on success or on the last attempt.
                            if (result || attempts + 1 >= NumberOfAttemptsToCheckOnLine)
                            {
                                tcs.SetResult(result);
                            }

                        }
                        catch (Exception ex)
                        {
                            // Every failed attempt is logged at error level, not only the last.
                            await Log.WriteAsync(ETypeLog.ERROR, TAG, "Ha ocurrido en error en WebService: " + ex.Message, true);
                            result = false;
                            if (attempts + 1 >= NumberOfAttemptsToCheckOnLine)
                            {
                                tcs.SetResult(false);
                            }
                        }

                        //Aumentamos la cantidad de intentos
                        attempts++;
                    }
                    while (attempts < NumberOfAttemptsToCheckOnLine && (!result));
                }
                return;
            }, tcs);
            // With NumberOfAttemptsToCheckOnLine set to 0 or less, the do-while still makes one
            // request and sets its result, since attempts + 1 >= the limit holds on the first
            // pass.
            return await tcs.Task;
        }

        // Code adicionado para implementar correctamente el patrón descartable.
        protected virtual void Dispose(bool disposing)
        {
            // Only marks the object disposed; each request's client is already released inside the
            // method that created it, so nothing else is held.
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        // Este código se agrega para implementar correctamente el patrón descartable.
        public void Dispose()
        {
            Dispose(true);
        }
    }
}
