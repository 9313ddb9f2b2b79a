// Stand-in for the receipt cloud server that the app talks to (the URLs of Constant.Url).
// A small HTTP server on 127.0.0.1 that answers login, QR code decoding, receipts (by ids and by
// beacon), retailers and feedback with {"result": ...} bodies, and serves the receipt and retailer
// images itself. It reads retailers.json and receipts.json from its data folder on each request.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace ReceiptServer
{
    /// <summary>A feedback the app sent to devices/feedback.</summary>
    public record KeptFeedback(string Key, string Session, string DeviceId, string ReceiptDate, string Answer, DateTime Received);

    public class Server
    {
        public static readonly TimeSpan SessionLifetime = TimeSpan.FromHours(1);

        /// <summary>stubs/ReceiptServer/data in the source tree.</summary>
        public static string DefaultDataDir => typeof(Server).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "DataDir").Value;

        HttpListener listener;
        string dataDir;
        readonly ConcurrentDictionary<string, DateTime> sessions = new();   // session -> expiration (UTC)
        readonly ConcurrentDictionary<string, string> users = new();        // user_id -> uuid
        readonly List<KeptFeedback> feedback = new();

        public string BaseUrl { get; private set; }

        public IReadOnlyList<KeptFeedback> Feedback { get { lock (feedback) return feedback.ToArray(); } }

        /// <summary>Starts listening (port 0: a free one) and returns the base URL, ending in "/".</summary>
        public string Start(string dataDir, int port = 0)
        {
            this.dataDir = dataDir;
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            BaseUrl = $"http://127.0.0.1:{port}/";
            listener = new HttpListener();
            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            Task.Run(Loop);
            return BaseUrl;
        }

        public void Stop()
        {
            listener?.Close();
        }

        async Task Loop()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = await listener.GetContextAsync();
                }
                catch
                {
                    return; // stopped
                }
                _ = Task.Run(() => Handle(ctx));
            }
        }

        void Handle(HttpListenerContext ctx)
        {
            var q = ctx.Request.QueryString;
            string path = ctx.Request.Url.AbsolutePath.Trim('/');
            try
            {
                if (path.StartsWith("images/"))
                {
                    string file = Path.Combine(dataDir, "images", Path.GetFileName(path));
                    if (File.Exists(file))
                        Send(ctx, 200, "image/png", File.ReadAllBytes(file));
                    else
                        Send(ctx, 404, null);
                    return;
                }
                if (path == "devices/feedback")
                {
                    KeepFeedback(ctx);
                    return;
                }
                if (path is "receipts" or "devices/receipts" or "retailers" && !ValidSession(q["session"]))
                {
                    Send(ctx, 401, null);
                    return;
                }
                switch (path)
                {
                    case "users/login":
                        Send(ctx, 200, Login(q["user_id"]));
                        break;
                    case "receipts/qrcodedecoder":
                        Send(ctx, 200, Pick(Find("receipts.json", r => Is(r, "code", q["code"])), "retailer_id", "device_id", "receipt_id"));
                        break;
                    case "receipts":
                        Send(ctx, 200, Receipt(Find("receipts.json", r => Is(r, "retailer_id", q["retailer_id"]) && Is(r, "device_id", q["device_id"]) && Is(r, "receipt_id", q["receipt_id"]))));
                        break;
                    case "devices/receipts":
                        Send(ctx, 200, Receipt(Find("receipts.json", r => Is(r, "beacon_id", q["beacon_id"]))));
                        break;
                    case "retailers":
                        Send(ctx, 200, Pick(Find("retailers.json", r => Is(r, "retailer_id", q["retailer_id"])), "retailer_id", "name", "picture_url", "thumbnail_url", "engagement_url"));
                        break;
                    default:
                        Send(ctx, 404, null);
                        break;
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine($"{path}: {ex.Message}");
                Send(ctx, 500, null);
            }
        }

        JsonNode Login(string userId)
        {
            if (string.IsNullOrEmpty(userId))
                return null;
            bool newUser = !users.ContainsKey(userId);
            string uuid = users.GetOrAdd(userId, _ => Guid.NewGuid().ToString());
            string session = Guid.NewGuid().ToString("N");
            DateTime expiration = DateTime.UtcNow + SessionLifetime;
            sessions[session] = expiration;
            return new JsonObject
            {
                ["uuid"] = uuid,
                ["new_user"] = newUser,
                ["session"] = session,
                ["expiration"] = expiration.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)
            };
        }

        void KeepFeedback(HttpListenerContext ctx)
        {
            string text = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
            var body = text.Length > 0 ? JsonNode.Parse(text) as JsonObject : null;
            if (ctx.Request.HttpMethod != "POST" || body == null)
            {
                Send(ctx, 400, null);
                return;
            }
            if (!ValidSession(Str(body["session"])))
            {
                Send(ctx, 401, null);
                return;
            }
            var kept = new KeptFeedback(Str(body["key"]), Str(body["session"]), Str(body["device_id"]), Str(body["receipt_date"]), Str(body["answer"]), DateTime.UtcNow);
            lock (feedback)
                feedback.Add(kept);
            Console.WriteLine($"Feedback: device {kept.DeviceId}, receipt date {kept.ReceiptDate}, answer {kept.Answer}");
            Send(ctx, 200, new JsonObject { ["answer"] = 1 });
        }

        bool ValidSession(string session)
        {
            return session != null && sessions.TryGetValue(session, out DateTime expiration) && expiration > DateTime.UtcNow;
        }

        JsonObject Find(string file, Func<JsonObject, bool> match)
        {
            return JsonNode.Parse(File.ReadAllText(Path.Combine(dataDir, file))).AsArray().OfType<JsonObject>().FirstOrDefault(match);
        }

        JsonObject Receipt(JsonObject r)
        {
            return Pick(r, "retailer_id", "device_id", "receipt_id", "url", "back_url", "uploaded");
        }

        /// <summary>Copies the named fields; image paths ("images/...") become absolute URLs on this server.</summary>
        JsonObject Pick(JsonObject o, params string[] names)
        {
            if (o == null)
                return null;
            var result = new JsonObject();
            foreach (string name in names)
            {
                string value = Str(o[name]);
                result[name] = value != null && value.StartsWith("images/") ? BaseUrl + value : value;
            }
            return result;
        }

        static bool Is(JsonObject o, string name, string value)
        {
            return !string.IsNullOrEmpty(value) && Str(o[name]) == value;
        }

        static string Str(JsonNode node)
        {
            return node?.ToString();
        }

        void Send(HttpListenerContext ctx, int status, JsonNode result)
        {
            Send(ctx, status, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(new JsonObject { ["result"] = result }.ToJsonString()));
        }

        static void Send(HttpListenerContext ctx, int status, string contentType, byte[] body)
        {
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = contentType;
            ctx.Response.ContentLength64 = body.Length;
            ctx.Response.OutputStream.Write(body, 0, body.Length);
            ctx.Response.Close();
        }
    }

    public static class Program
    {
        /// <summary>Port: first argument, else RECEIPT_SERVER_PORT, else 0 (free). Data: RECEIPT_SERVER_DATA, else the source data folder.</summary>
        public static void Main(string[] args)
        {
            string portText = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("RECEIPT_SERVER_PORT");
            int port = string.IsNullOrEmpty(portText) ? 0 : int.Parse(portText, CultureInfo.InvariantCulture);
            string dataDir = Environment.GetEnvironmentVariable("RECEIPT_SERVER_DATA");
            var server = new Server();
            string url = server.Start(string.IsNullOrEmpty(dataDir) ? Server.DefaultDataDir : dataDir, port);
            Console.WriteLine($"Receipt cloud stand-in listening on {url}");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
