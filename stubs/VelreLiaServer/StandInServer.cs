// Stand-in of the VelreLia server (which can't be had here): the HTTP listener, its routing, the bearer
// tokens of POST /Token and the token check of the API calls. The calls themselves are mapped by the
// *Calls.cs files and work on ServerState.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using Newtonsoft.Json;

namespace VelreLia.StandIn.Server
{
    /// <summary>
    /// Start settings: the URL to listen on (null: a free port on 127.0.0.1), the API key and secret
    /// that get a token, the data folder (null: a new temporary folder), the token lifetime, the link
    /// lifetime, the languages (the first is the user's), the addresses and file extensions a send
    /// refuses, and the registered RSA public keys ("N,E" in Base64, or "pending") by address.
    /// </summary>
    public class ServerOptions
    {
        public string Url = "http://127.0.0.1:5080/";
        public string ApiKey;
        public string ApiSecret;
        public string DataFolder;
        public int TokenLifetime = 3600;
        public TimeSpan LinkExpiration = TimeSpan.FromDays(7);
        public List<string> Languages = new List<string> { "en", "de", "nl" };
        public string UserLanguage;
        public List<string> RejectedAddresses = new List<string>();
        public List<string> RejectedExtensions = new List<string>();
        public Dictionary<string, string> PublicKeys = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Ends a call with the given status and message.
    /// </summary>
    public class HttpError : Exception
    {
        public HttpStatusCode Status { get; }

        public HttpError(HttpStatusCode status, string message) : base(message)
        {
            Status = status;
        }
    }

    /// <summary>
    /// One request as a route handler sees it: the path's named groups, the query and the body.
    /// </summary>
    public class Call
    {
        public HttpListenerRequest Request;
        public Match Path;
        public byte[] Body;

        public string this[string group] => Path.Groups[group].Value;
        public Guid Id => Guid.Parse(this["id"]);
        public string Query(string name) => Request.QueryString[name];
        public int QueryInt(string name) => int.TryParse(Query(name), out var n) ? n : throw new HttpError(HttpStatusCode.BadRequest, name + " missing");
        public string Text => Encoding.UTF8.GetString(Body);
        public T Json<T>() => JsonConvert.DeserializeObject<T>(Text) ?? throw new HttpError(HttpStatusCode.BadRequest, "no body");
    }

    public partial class StandInServer : IDisposable
    {
        class Route
        {
            public string Method;
            public Regex Path;
            public bool Anonymous;
            public Func<Call, object> Handler;
        }

        /// <summary>
        /// A path group that matches a Guid.
        /// </summary>
        protected const string IdGroup = "(?<id>[0-9a-fA-F]{8}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{12})";

        private readonly List<Route> routes = new List<Route>();
        private readonly HttpListener listener = new HttpListener();

        /// <summary>
        /// The server's root URL, ending with a slash; the API is under ApiUrl.
        /// </summary>
        public string Url { get; }
        public string ApiUrl => Url + "api/";
        public ServerState State { get; }

        private StandInServer(ServerOptions options)
        {
            State = new ServerState(options);
            Url = options.Url ?? $"http://127.0.0.1:{FreePort()}/";
            if (!Url.EndsWith("/"))
                Url += "/";

            Map("POST", "Token", IssueToken, anonymous: true);
            MapUploadCalls();
            MapSlotCalls();
            MapClientCalls();

            listener.Prefixes.Add(Url);
            listener.Start();
            new Thread(Listen) { IsBackground = true, Name = "VelreLia server stand-in" }.Start();
        }

        /// <summary>
        /// Starts listening at once; requests are served on threads of their own, never on the thread
        /// pool (the upload manager limits the pool of the process it shares with tests).
        /// </summary>
        public static StandInServer Start(ServerOptions options) => new StandInServer(options);

        public void Dispose()
        {
            listener.Close();
        }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// Adds a call: method and path pattern (relative to the root, without leading slash). Calls
        /// that are not anonymous need a valid bearer token.
        /// </summary>
        private void Map(string method, string pattern, Func<Call, object> handler, bool anonymous = false)
        {
            routes.Add(new Route { Method = method, Path = new Regex("^" + pattern + "$", RegexOptions.IgnoreCase), Handler = handler, Anonymous = anonymous });
        }

        private void Listen()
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
                new Thread(() => Serve(context)) { IsBackground = true }.Start();
            }
        }

        private void Serve(HttpListenerContext context)
        {
            var request = context.Request;
            int status = 200;
            object result;
            try
            {
                var path = request.Url.AbsolutePath.TrimStart('/');
                Match match = null;
                var route = routes.FirstOrDefault(r => r.Method == request.HttpMethod && (match = r.Path.Match(path)).Success)
                            ?? throw new HttpError(HttpStatusCode.NotFound, "no such call: " + request.HttpMethod + " /" + path);

                // The body is read first, also for a refused call: a client still sending it would
                // otherwise see the connection reset instead of the 401.
                var body = new MemoryStream();
                request.InputStream.CopyTo(body);

                if (!route.Anonymous)
                {
                    var authorization = request.Headers["Authorization"] ?? string.Empty;
                    if (!authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) || !State.IsValidToken(authorization.Substring(7).Trim()))
                        throw new HttpError(HttpStatusCode.Unauthorized, "Authorization has been denied for this request.");
                }
                result = route.Handler(new Call { Request = request, Path = match, Body = body.ToArray() });
            }
            catch (HttpError e)
            {
                status = (int)e.Status;
                result = new { Message = e.Message };
            }
            catch (Exception e)
            {
                status = 500;
                result = new { Message = e.Message, ExceptionType = e.GetType().Name };
            }

            try
            {
                var bytes = result as byte[] ?? Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(result));
                context.Response.StatusCode = status;
                context.Response.ContentType = result is byte[] ? "application/octet-stream" : "application/json; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
                // the client went away
            }
        }

        /// <summary>
        /// POST /Token (form: username, password, grant_type=password): a bearer token for the key and
        /// secret the server was started with; others get 400 invalid_grant.
        /// </summary>
        private object IssueToken(Call call)
        {
            var form = HttpUtility.ParseQueryString(call.Text);
            if (form["grant_type"] != "password")
                throw new HttpError(HttpStatusCode.BadRequest, "unsupported_grant_type");

            return State.IssueToken(form["username"], form["password"])
                   ?? throw new HttpError(HttpStatusCode.BadRequest, "invalid_grant: The user name or password is incorrect.");
        }
    }
}
