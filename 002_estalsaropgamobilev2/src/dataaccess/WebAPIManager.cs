/*
 * Keeps web API clients: a static list shared by all instances, plus one custom client per
 * instance. The custom client is created on first use and re-pointed at a given endpoint and
 * provider.
 */
using System.Collections.Generic;
using es.talsaro.utils;
using es.talsaro.utils.scheduledprocesses;
using es.talsaro.pgamobile.v2.core.exceptions;
using es.talsaro.pgamobile.v2.core.dto;

namespace es.talsaro.pgamobile.v2.dataaccess
{
    class WebAPIManager
    {
        public static int CUSTOM_WS = int.MinValue;
        private static List<WebServiceWebAPI> _ws = new List<WebServiceWebAPI>();

        WebServiceWebAPI _ws_custom;

        public WebAPIManager ()
        {
            initialize();
        }

        private void initialize ()
        {
            _ws_custom = null;
        }

        private void addCustomWS (string endpoint, string provider, bool debug = false)
        {
            if (_ws_custom == null)
            {
                // .Result blocks the calling thread until creation completes. A failure surfaces
                // wrapped in an AggregateException.
                _ws_custom = (WebServiceWebAPI.create(endpoint,provider,true)).Result;
            }

            // These settings are reapplied on every call, even for an existing client. Clearing
            // the token means a new one must be obtained before authenticated calls.
            _ws_custom.Debug = debug;
            _ws_custom.Endpoint = endpoint;
            _ws_custom.IdProvider = provider;
            _ws_custom.Token = "";
        }

    
    }
 
}
