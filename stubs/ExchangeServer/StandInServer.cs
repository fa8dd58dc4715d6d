/*
 * STAND-IN for the exchanges' and the rate sites' HTTP APIs. An HttpListener on 127.0.0.1 takes
 * $SERVER/HOST/PATH?QUERY, finds the Dialect that serves HOST and lets it answer from the shared
 * ServerState. Every Dialect subclass in this assembly is found by reflection.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;

namespace BrivaNex.Stubs.ExchangeServer
{
    public class StandInRequest
    {
        public string Method;
        public string Host;
        /// <summary>The site's own path, such as /api/ticker/.</summary>
        public string Path;
        public NameValueCollection Query;
        /// <summary>The body parsed as a form (empty when it is not one).</summary>
        public NameValueCollection Form;
        public string Body;
        public NameValueCollection Headers;
        public CookieCollection Cookies;

        /// <summary>A value from the query or else from the form.</summary>
        public string this[string name]
        {
            get { return Query[name] ?? Form[name]; }
        }

        public string Cookie(string name)
        {
            Cookie cookie = Cookies[name];
            return cookie == null ? null : cookie.Value;
        }
    }

    public class StandInResponse
    {
        public int Status = 200;
        public string ContentType = "application/json; charset=utf-8";
        public string Body = "";
        public byte[] Bytes;
        public Dictionary<string, string> SetCookies = new Dictionary<string, string>();
    }

    public class StandInServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, Dialect> dialects = new Dictionary<string, Dialect>(StringComparer.OrdinalIgnoreCase);
        private Thread thread;

        public ServerState State { get; private set; }

        public StandInServer(string stateJson)
        {
            State = ServerState.Load(stateJson);
            foreach (Type type in typeof(Dialect).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(Dialect)) && !t.IsAbstract))
            {
                Dialect dialect = (Dialect)Activator.CreateInstance(type);
                dialect.State = State;
                foreach (string host in dialect.Hosts)
                {
                    dialects.Add(host, dialect);
                }
            }
        }

        /// <summary>Listens on 127.0.0.1 (port 0 takes a free one) and returns the base address.</summary>
        public string Start(int port = 0)
        {
            if (port == 0)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            string url = "http://127.0.0.1:" + port;
            listener.Prefixes.Add(url + "/");
            listener.Start();
            thread = new Thread(Serve) { IsBackground = true, Name = "ExchangeStandIn" };
            thread.Start();
            return url;
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            StandInResponse response = new StandInResponse();
            try
            {
                StandInRequest request = Parse(context.Request);
                Dialect dialect;
                if (dialects.TryGetValue(request.Host, out dialect))
                {
                    dialect.Handle(request, response);
                }
                else
                {
                    response.Status = 404;
                    response.Body = "no stand-in for host " + request.Host;
                }
            }
            catch (Exception ex)
            {
                response.Status = 500;
                response.ContentType = "text/plain; charset=utf-8";
                response.Body = ex.ToString();
            }
            try
            {
                HttpListenerResponse output = context.Response;
                output.StatusCode = response.Status;
                output.ContentType = response.ContentType;
                foreach (KeyValuePair<string, string> cookie in response.SetCookies)
                {
                    output.Headers.Add("Set-Cookie", cookie.Key + "=" + cookie.Value + "; Path=/");
                }
                byte[] bytes = response.Bytes ?? Encoding.UTF8.GetBytes(response.Body ?? "");
                output.ContentLength64 = bytes.Length;
                output.OutputStream.Write(bytes, 0, bytes.Length);
                output.Close();
            }
            catch (Exception)
            {
            }
        }

        private static StandInRequest Parse(HttpListenerRequest request)
        {
            // The raw URL is /HOST/PATH?QUERY: the first segment names the real site.
            string raw = request.RawUrl;
            int queryStart = raw.IndexOf('?');
            string path = queryStart < 0 ? raw : raw.Substring(0, queryStart);
            string query = queryStart < 0 ? "" : raw.Substring(queryStart + 1);
            int slash = path.IndexOf('/', 1);
            string body;
            using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            bool isForm = (request.ContentType ?? "").StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase);
            return new StandInRequest
            {
                Method = request.HttpMethod.ToUpperInvariant(),
                Host = slash < 0 ? path.Substring(1) : path.Substring(1, slash - 1),
                Path = slash < 0 ? "/" : path.Substring(slash),
                Query = HttpUtility.ParseQueryString(query),
                Form = isForm ? HttpUtility.ParseQueryString(body) : new NameValueCollection(),
                Body = body,
                Headers = request.Headers,
                Cookies = request.Cookies
            };
        }

        public void Dispose()
        {
            if (listener.IsListening)
            {
                listener.Stop();
            }
            listener.Close();
        }
    }
}
