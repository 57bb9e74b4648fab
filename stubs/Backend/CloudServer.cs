// Stand-in for the maker's cloud (backend): the five HTTP calls of SolvoRo.Services.CloudDataStore
// (login, matrix, dealers, firmwares, report upload) served on loopback from a JSON data file,
// checking the user's credentials and the Basic Authorization header, and keeping the reports it receives.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Backend {
    /// <summary>A report entry as POSTed by CloudDataStore.UploadReportEntry.</summary>
    public class Report {
        public int IdLogicalGroup { get; set; }
        public string Code { get; set; }
        public string Serial { get; set; }
        public string Date { get; set; }
        public string Filename { get; set; }
        public string FileContent { get; set; }
        public float Of1 { get; set; }
        public string Username { get; set; }    // who sent it (from the Authorization header)
    }

    public class CloudServer {
        public const string DataFileName = "backend-data.json";

        readonly JObject data;
        readonly string reportsFile;
        HttpListener listener;

        public string DataFile { get; }
        public string Url { get; private set; }   // e.g. http://127.0.0.1:5080 (no trailing slash): the value for SOLVORO_BACKEND_URL
        public List<Report> Reports { get; } = new List<Report>();
        public Action<string> Log { get; set; }

        /// <param name="dataFile">data file; default backend-data.json in AppContext.BaseDirectory</param>
        /// <param name="reportsFolder">where reports.json is appended; default the data file's folder</param>
        public CloudServer(string dataFile = null, string reportsFolder = null) {
            DataFile = Path.GetFullPath(dataFile ?? Path.Combine(AppContext.BaseDirectory, DataFileName));
            data = JObject.Parse(File.ReadAllText(DataFile));
            reportsFile = Path.Combine(reportsFolder ?? Path.GetDirectoryName(DataFile), "reports.json");
        }

        /// <summary>Starts listening on 127.0.0.1:port (a free port when 0) and returns the base URL.</summary>
        public string Start(int port = 0) {
            for (int attempt = 0; ; attempt++) {
                int p = port != 0 ? port : FreePort();
                listener = new HttpListener();
                listener.Prefixes.Add($"http://127.0.0.1:{p}/");
                try {
                    listener.Start();
                    Url = $"http://127.0.0.1:{p}";
                    break;
                } catch (HttpListenerException) when (port == 0 && attempt < 5) {
                    listener.Close();
                }
            }
            Task.Run(AcceptLoop);
            return Url;
        }

        public void Stop() {
            try { listener?.Close(); } catch (ObjectDisposedException) { }
        }

        static int FreePort() {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        async Task AcceptLoop() {
            while (listener.IsListening) {
                HttpListenerContext ctx;
                try { ctx = await listener.GetContextAsync(); } catch (Exception) { return; }
                _ = Task.Run(() => Handle(ctx));
            }
        }

        void Handle(HttpListenerContext ctx) {
            var req = ctx.Request;
            int status;
            string body = null;
            try {
                (status, body) = Dispatch(req.HttpMethod, req.Url.AbsolutePath.TrimEnd('/'), req);
            } catch (Exception e) {
                (status, body) = (500, Camel(new { error = e.Message }));
            }
            Log?.Invoke($"{req.HttpMethod} {req.Url.AbsolutePath} -> {status}");
            try {
                ctx.Response.StatusCode = status;
                if (body != null) {
                    byte[] bytes = Encoding.UTF8.GetBytes(body);
                    ctx.Response.ContentType = "application/json; charset=utf-8";
                    ctx.Response.ContentLength64 = bytes.Length;
                    ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                }
                ctx.Response.Close();
            } catch (Exception) { }
        }

        (int, string) Dispatch(string method, string path, HttpListenerRequest req) {
            if (method == "GET" && path == "/api/v3/login") {
                JObject user = FindUser(req.QueryString["username"], req.QueryString["password"]);
                if (user == null)
                    return (401, null);
                return (200, Json(new JObject {
                    ["id"] = user["id"], ["cid"] = user["cid"], ["apUsername"] = user["apUsername"],
                    ["apPassword"] = user["apPassword"], ["idLogicalGroup"] = user["idLogicalGroup"]
                }));
            }

            bool known = path == "/api/v2/dealers" || path == "/api/v3/firmware/app" || path == "/api/v2/report" || path.StartsWith("/api/matrix/");
            if (!known)
                return (404, null);
            JObject caller = Authorized(req.Headers["Authorization"]);
            if (caller == null)
                return (401, null);

            if (method == "GET" && path.StartsWith("/api/matrix/"))
                return (200, Json(data["matrix"]?[path.Substring("/api/matrix/".Length)] ?? new JArray()));
            if (method == "GET" && path == "/api/v2/dealers")
                return (200, Json(data["dealers"] ?? new JArray()));
            if (method == "GET" && path == "/api/v3/firmware/app")
                return (200, Json(data["firmwares"] ?? new JArray()));
            if (method == "GET" && path == "/api/v2/report") {
                lock (Reports)
                    return (200, Camel(Reports));
            }
            if (method == "POST" && path == "/api/v2/report") {
                string text;
                using (var reader = new StreamReader(req.InputStream, Encoding.UTF8))
                    text = reader.ReadToEnd();
                Report report;
                try { report = JsonConvert.DeserializeObject<Report>(text); } catch (JsonException) { return (400, null); }
                if (report == null)
                    return (400, null);
                report.Username = (string)caller["username"];
                lock (Reports) {
                    Reports.Add(report);
                    File.AppendAllText(reportsFile, Camel(report) + "\n");
                    return (200, Camel(new { id = Reports.Count }));
                }
            }
            return (405, null);
        }

        JObject FindUser(string username, string password) {
            return (data["users"] as JArray ?? new JArray()).OfType<JObject>()
                .FirstOrDefault(u => (string)u["username"] == username && (string)u["password"] == password && username != null);
        }

        // Authorization: Basic base64(username:password) of a known user
        JObject Authorized(string header) {
            if (header == null || !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
                return null;
            try {
                string pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim()));
                int colon = pair.IndexOf(':');
                return colon < 0 ? null : FindUser(pair.Substring(0, colon), pair.Substring(colon + 1));
            } catch (FormatException) {
                return null;
            }
        }

        static string Json(JToken token) => token.ToString(Formatting.None);
        static string Camel(object value) => JsonConvert.SerializeObject(value, new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() });
    }
}
