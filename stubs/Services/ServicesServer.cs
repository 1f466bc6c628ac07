// Stand-in for the maker's service servers (auth, track, log, EOS, email, the game's own server, cloud data, IAP catalog and receipts, the CDN), answering the SDK's clients in src/Wellezo on loopback.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace StandIn.Services
{
    /// <summary>
    /// An HTTP server on a loopback URL (the URL in src/Resources/Settings/Services.json) that
    /// answers the SDK's service calls from what it was sent: it keeps the accounts it registered,
    /// the track calls, log entries, experiment events and email contacts it received, and
    /// answers experiment assignments from the ones it was given; it holds the game's cloud data
    /// rows; it serves the IAP catalog and validates purchase receipts (Iap); it serves the CDN's
    /// files it was given (Cdn). Received lists every request; a request no service answers gets 404.
    /// More services plug in through AddRoutes. Each request is printed as one "[services] ..." line.
    /// </summary>
    public class ServicesServer : IDisposable
    {
        private readonly object sync = new object();
        private readonly List<IRouteGroup> routes = new List<IRouteGroup>();
        private readonly List<ServiceRequest> received = new List<ServiceRequest>();
        private HttpListener listener;

        public ServicesServer(string baseUrl)
        {
            BaseUrl = baseUrl.EndsWith("/") ? baseUrl : baseUrl + "/";
            Auth = new AuthRoutes();
            Track = new TrackRoutes();
            Log = new LogRoutes();
            Eos = new EosRoutes();
            Email = new EmailRoutes();
            Renrobex = new RenrobexRoutes(Eos);
            Parse = new ParseRoutes();
            Iap = new IapRoutes();
            Cdn = new CdnRoutes();
            AddRoutes(Auth);
            AddRoutes(Track);
            AddRoutes(Log);
            AddRoutes(Eos);
            AddRoutes(Email);
            AddRoutes(Renrobex);
            AddRoutes(Parse);
            AddRoutes(Iap);
            AddRoutes(Cdn);
            AddRoutes(new NanigansRoutes());
        }

        public string BaseUrl { get; private set; }

        public AuthRoutes Auth { get; private set; }

        public TrackRoutes Track { get; private set; }

        public LogRoutes Log { get; private set; }

        public EosRoutes Eos { get; private set; }

        public EmailRoutes Email { get; private set; }

        public RenrobexRoutes Renrobex { get; private set; }

        public ParseRoutes Parse { get; private set; }

        /// <summary>
        /// The IAP catalog and purchase validation.
        /// </summary>
        public IapRoutes Iap { get; private set; }

        /// <summary>
        /// The content delivery network: asset bundles and images.
        /// </summary>
        public CdnRoutes Cdn { get; private set; }

        /// <summary>
        /// Every request received so far, in order.
        /// </summary>
        public List<ServiceRequest> Received
        {
            get
            {
                lock (sync)
                {
                    return new List<ServiceRequest>(received);
                }
            }
        }

        public void AddRoutes(IRouteGroup group)
        {
            lock (sync)
            {
                routes.Add(group);
            }
        }

        /// <summary>
        /// Requests whose path starts with the given prefix (no leading slash), e.g. "track/".
        /// </summary>
        public List<ServiceRequest> ReceivedAt(string pathPrefix)
        {
            return Received.FindAll(r => r.Path.StartsWith(pathPrefix, StringComparison.Ordinal));
        }

        /// <summary>
        /// Starts from the seed files in the folder, those that are there: ConfigSeed.json (experiment
        /// assignments for every player, see EosRoutes.Seed; "{BaseUrl}" in it stands for this
        /// server's URL), CloudSeed.json (cloud rows, as ParseSeed.json) and the files under Cdn/
        /// (the CDN's files, at their paths under it).
        /// </summary>
        public void LoadSeeds(string folder)
        {
            string file = Path.Combine(folder, "ConfigSeed.json");
            if (File.Exists(file))
            {
                Eos.Seed(File.ReadAllText(file).Replace("{BaseUrl}", BaseUrl));
            }
            file = Path.Combine(folder, "CloudSeed.json");
            if (File.Exists(file))
            {
                Parse.Seed(File.ReadAllText(file));
            }
            if (Directory.Exists(Path.Combine(folder, "Cdn")))
            {
                Cdn.PutFolder(Path.Combine(folder, "Cdn"));
            }
        }

        /// <summary>
        /// Keeps the accounts (Accounts.json) and the cloud rows (Cloud.json) in the folder from one
        /// start to the next: what it holds takes the place of the seeded rows.
        /// </summary>
        public void KeepState(string folder)
        {
            Auth.KeepIn(Path.Combine(folder, "Accounts.json"));
            Parse.KeepIn(Path.Combine(folder, "Cloud.json"));
        }

        public void Start()
        {
            listener = new HttpListener();
            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            Task.Run(() => Listen(listener));
        }

        public void Stop()
        {
            if (listener != null)
            {
                listener.Close();
                listener = null;
            }
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>
        /// Answers one request; the HTTP loop calls this, and so can a test without HTTP.
        /// </summary>
        public ServiceResponse Handle(ServiceRequest request)
        {
            ServiceResponse response = null;
            lock (sync)
            {
                received.Add(request);
                foreach (IRouteGroup group in routes)
                {
                    response = group.Handle(request);
                    if (response != null)
                    {
                        break;
                    }
                }
            }
            response = response ?? ServiceResponse.Error(404, "not_found", "No service answers " + request);
            // One line per request, as a server's access log: what the service made of it, or an error's status.
            StandInLog.Say("services", request.Method + " " + (request.Path.Length > 0 ? request.Path : "/") + (request.Note != null ? ": " + request.Note : "")
                + (response.Status >= 400 ? " -> " + response.Status : ""));
            return response;
        }

        private async Task Listen(HttpListener httpListener)
        {
            while (httpListener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await httpListener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Answer(context);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("StandIn.Services: " + e);
                }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            HttpListenerRequest httpRequest = context.Request;
            string body;
            using (var reader = new StreamReader(httpRequest.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            var query = new Dictionary<string, string>();
            foreach (string key in httpRequest.QueryString.AllKeys)
            {
                if (key != null)
                {
                    query[key] = httpRequest.QueryString[key];
                }
            }
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string key in httpRequest.Headers.AllKeys)
            {
                headers[key] = httpRequest.Headers[key];
            }
            string basePath = new Uri(BaseUrl).AbsolutePath;
            string path = httpRequest.Url.AbsolutePath;
            path = path.StartsWith(basePath, StringComparison.Ordinal) ? path.Substring(basePath.Length) : path.TrimStart('/');

            ServiceResponse response = Handle(new ServiceRequest(httpRequest.HttpMethod, path, query, headers, body));

            byte[] bytes = response.Bytes ?? Encoding.UTF8.GetBytes(response.Body ?? string.Empty);
            context.Response.StatusCode = response.Status;
            context.Response.ContentType = response.ContentType + (response.Bytes == null ? "; charset=utf-8" : "");
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.OutputStream.Close();
        }
    }
}
