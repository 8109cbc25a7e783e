/*
 * Serves HTTP on a loopback port for tests and records every request it receives. The constructor
 * picks the port, starts the listener and starts a background thread that runs Serve until the
 * listener stops. Routes added with On are read by that thread under a lock on the route table,
 * and Requests is a concurrent queue, so tests can read it while requests still arrive. Dispose
 * stops the listener, which ends Serve.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace PrideNix.DesktopApp.Tests
{
    /// <summary>
    /// The server side of a test: an HttpListener on 127.0.0.1 that answers each request from the
    /// routes given ("METHOD path-ending" → status and JSON) and records what it was sent.
    /// </summary>
    public sealed class FakeServer : IDisposable
    {
        /// <summary>
        /// One received request as tests inspect it: Path is the absolute path without the query,
        /// Query keeps its leading question mark, and Authorization is null when the header is
        /// absent.
        /// </summary>
        public class Request
        {
            public string Method;
            public string Path;
            public string Query;
            public string Authorization;
            public string Body;
        }

        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, Func<Request, (int, string)>> _routes = new Dictionary<string, Func<Request, (int, string)>>();

        public ConcurrentQueue<Request> Requests { get; } = new ConcurrentQueue<Request>();
        public int Port { get; }
        public string Url => $"http://127.0.0.1:{Port}/";

        public FakeServer()
        {
            // Binding to port 0 lets the system pick a free port; it is read and released so the
            // HttpListener can take it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // HttpListener prefixes must end with a slash, which Url supplies.
            _listener.Prefixes.Add(Url);
            _listener.Start();
            // As a background thread it does not keep the test process alive if Dispose is never
            // called.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Answers requests whose method is given and whose path ends with pathEnd.
        /// </summary>
        public FakeServer On(string method, string pathEnd, int status, string json)
        {
            return On(method, pathEnd, request => (status, json));
        }

        public FakeServer On(string method, string pathEnd, Func<Request, (int, string)> answer)
        {
            // The key joins method and path ending with a space; registering the same pair again
            // replaces the earlier answer, which is how a test turns a 200 route into a 401 after
            // setup.
            lock (_routes) _routes[method + " " + pathEnd] = answer;
            return this;
        }

        /// <summary>
        /// Walks the whole queue in arrival order and keeps the last match, so the newest request
        /// ending with pathEnd is returned, ignoring case, or null when none did.
        /// </summary>
        public Request Last(string pathEnd)
        {
            Request found = null;
            foreach (var request in Requests)
                if (request.Path.EndsWith(pathEnd, StringComparison.OrdinalIgnoreCase)) found = request;
            return found;
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                // GetContext throws once the listener is stopped or closed, and that is what ends
                // this thread.
                try { context = _listener.GetContext(); } catch { return; }
                var request = new Request
                {
                    Method = context.Request.HttpMethod,
                    Path = context.Request.Url.AbsolutePath,
                    Query = context.Request.Url.Query,
                    Authorization = context.Request.Headers["Authorization"],
                    Body = new StreamReader(context.Request.InputStream).ReadToEnd()
                };
                // Requests are recorded before routing, so unmatched ones still appear in
                // Requests.
                Requests.Enqueue(request);
                // Unmatched requests get 404 with an empty JSON object.
                var answer = (404, "{}");
                lock (_routes)
                {
                    foreach (var route in _routes)
                    {
                        // Splitting at the first space only restores method and path ending; every
                        // matching route's answer runs, and the last one enumerated is the one
                        // sent.
                        var parts = route.Key.Split(new[] { ' ' }, 2);
                        if (parts[0] == request.Method && request.Path.EndsWith(parts[1], StringComparison.OrdinalIgnoreCase))
                            answer = route.Value(request);
                    }
                }
                // A null body from an answer function is sent as an empty body.
                var bytes = Encoding.UTF8.GetBytes(answer.Item2 ?? "");
                context.Response.StatusCode = answer.Item1;
                context.Response.ContentType = "application/json";
                // The length is set before writing so the response goes out with a Content-Length
                // instead of chunked.
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            // Stop makes the pending GetContext throw so Serve returns; errors from an already
            // closed listener are ignored.
            try { _listener.Stop(); _listener.Close(); } catch { }
        }
    }
}
