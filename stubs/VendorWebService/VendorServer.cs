// Stand-in for the wheel vendor's web service (simhub-api): answers the plugin's update check and
// car data requests on 127.0.0.1, computed from vendor-data.json.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace VendorWebService
{
    /// <summary>
    /// Serves http://127.0.0.1:port/ from the moment it is created until it is disposed. Its
    /// BaseAddress is the value for CALSAREN_API_BASE.
    /// </summary>
    public class VendorServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly JObject _data;

        public string BaseAddress { get; }

        /// <summary>
        /// Port 0 takes a free port. Without a data file, vendor-data.json in the program's folder is read.
        /// </summary>
        public VendorServer(int port = 0, string? dataFile = null)
        {
            _data = JObject.Parse(File.ReadAllText(dataFile ??
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "vendor-data.json")));
            if (port == 0)
            {
                // HttpListener can't bind port 0, so the system picks one for a TcpListener first.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            BaseAddress = $"http://127.0.0.1:{port}";
            _listener.Prefixes.Add(BaseAddress + "/");
            _listener.Start();
            Task.Run(Serve);
        }

        public static void Main(string[] args)
        {
            using (var server = new VendorServer(args.Length > 0 ? int.Parse(args[0]) : 0, args.Length > 1 ? args[1] : null))
            {
                Console.WriteLine($"Serving; set CALSAREN_API_BASE={server.BaseAddress}. Enter stops.");
                Console.ReadLine();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private async Task Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return; // closed
                }
                Answer(context);
            }
        }

        /// <summary>
        /// Unknown paths get 404, a known path with missing or unreadable parameters 400.
        /// </summary>
        private void Answer(HttpListenerContext context)
        {
            var query = context.Request.QueryString;
            JObject? answer = null;
            int status = 200;
            switch (context.Request.Url.AbsolutePath)
            {
                case "/downloads/simhub":
                    answer = Updates(query["channel"], query["version"]);
                    break;
                case "/car-data":
                    answer = query["property"] == "rpm" ? CarRpm(query["car"], query["game"]) : null;
                    break;
                default:
                    status = 404;
                    break;
            }
            if (answer == null && status == 200)
            {
                status = 400;
            }
            byte[] body = Encoding.UTF8.GetBytes(answer?.ToString() ?? (status == 404 ? "Not found" : "Bad request"));
            context.Response.StatusCode = status;
            context.Response.ContentType = answer != null ? "application/json" : "text/plain";
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        /// <summary>
        /// The channel's releases newer than version, newest first; the message tells of the newest.
        /// An unknown channel has no releases.
        /// </summary>
        private JObject? Updates(string? channel, string? version)
        {
            if (channel == null || !Version.TryParse(version, out Version current))
            {
                return null;
            }
            var newer = ((_data["channels"]?[channel] as JArray) ?? new JArray())
                .Where(release => Version.Parse((string)release["version"]!) > current)
                .OrderByDescending(release => Version.Parse((string)release["version"]!))
                .ToList();
            return new JObject
            {
                ["message"] = newer.Count > 0
                    ? $"Version {newer[0]["version"]} is available: {newer[0]["message"]}"
                    : $"Version {version} is up to date.",
                ["updates"] = new JArray(newer),
            };
        }

        /// <summary>
        /// The car's RPM list in that game; without one the answer has no "rpm" field.
        /// </summary>
        private JObject? CarRpm(string? car, string? game)
        {
            if (car == null || game == null)
            {
                return null;
            }
            var answer = new JObject { ["car"] = car, ["game"] = game };
            if (_data["games"]?[game]?[car] is JArray rpm)
            {
                answer["rpm"] = rpm.DeepClone();
            }
            return answer;
        }
    }
}
