/*
 * Shares one HttpListener among handlers keyed by URL prefix. AddEndpoint registers a handler and
 * starts the listener on the first registration. Process serves one request at a time: it routes
 * the request to the first registered key that starts its URL, closes the response, then starts
 * and awaits the follow-up task the handler returned.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

namespace ChromaAlerts.APIs
{
    public class WebServer
    {
        public static WebServer Instance = new WebServer();

        private readonly HttpListener _listener = new HttpListener();
        /// <summary>
        /// A handler's outer task writes the response. Its inner task, which may be null, must be
        /// unstarted, because Process calls Start on it.
        /// </summary>
        private readonly Dictionary<string, Func<HttpListenerContext, Task<Task>>> _endpoints = new Dictionary<string, Func<HttpListenerContext, Task<Task>>>();

        public WebServer()
        {
        }

        /// <summary>
        /// A key that is already registered is ignored. HttpListener requires each prefix to end in
        /// '/', or Prefixes.Add throws.
        /// </summary>
        public void AddEndpoint(string endpoint, Func<HttpListenerContext, Task<Task>> handler)
        {
            if (_endpoints.ContainsKey(endpoint))
                return;

            _endpoints.Add(endpoint, handler);
            _listener.Prefixes.Add(endpoint);

            // Started on first registration, once its prefix is added: waiting for a request with
            // no prefix throws. Process returns at its first await, so this call does not block.
            if (!_listener.IsListening)
            { _listener.Start(); Process(); }
        }

        /// <summary>
        /// Requests for this prefix stop being routed here. The listener keeps running.
        /// </summary>
        public void RemoveEndpoint(string endpoint)
        {
            _endpoints.Remove(endpoint);
            _listener.Prefixes.Remove(endpoint);
        }

        public async void Process()
        {
            while (_listener.IsListening)
            {
                var ctx = await _listener.GetContextAsync();
                Task afterComplete = null;
                try
                {
                    foreach (var endp in _endpoints)
                    {
                        // Keys are tried in dictionary enumeration order. A request matching no
                        // key gets a closed response with no body.
                        if (ctx.Request.Url.AbsoluteUri.StartsWith(endp.Key))
                        {
                            afterComplete = await endp.Value(ctx);
                            break;
                        }
                    }
                }
                catch (Exception e)
                {
                    // Handler exceptions are written to the console. The response is still closed
                    // and the loop continues.
                    Console.WriteLine(e);
                }
                finally
                {
                    // The response is closed before the follow-up task starts, so the client has
                    // the full page first. The next request is accepted only after that task ends.
                    ctx.Response.OutputStream.Close();
                    afterComplete?.Start();
                    if (afterComplete != null)
                        await afterComplete;
                }
            }
        }

    }
}
