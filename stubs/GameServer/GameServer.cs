// Stand-in for the game's servers: the backend API, the game-data and asset CDNs, the CMS and the
// analytics pixel, as one HTTP program on 127.0.0.1. Each request is routed by the host the game
// called (header X-Original-Host, set by the engine stand-in's WWW; without it, the backend API).
// State lives in memory; content comes from gamedata.json and Bundles/ beside the program.
// Start: dotnet run --project stubs/GameServer -- [port]   (default port 5055)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Space.Server
{
    record Reply(int Status, string ContentType, byte[] Body);

    public static class GameServer
    {
        static WebApplication app;
        static Backend backend;

        /// <summary>The analytics pixel's recorded query strings, oldest first.</summary>
        public static List<string> PixelLog { get { lock (pixels) return new List<string>(pixels); } }
        static readonly List<string> pixels = new List<string>();
        /// <summary>What the CMS received, by action name then challenge id.</summary>
        public static readonly Dictionary<string, JsonObject> CmsSettings = new Dictionary<string, JsonObject>();
        /// <summary>Seconds added to the server's clock, so that a test can move time on; Start resets it.</summary>
        public static long ClockOffset;

        public static void Main(string[] args)
        {
            Console.WriteLine("Game server on " + Start(args.Length > 0 ? int.Parse(args[0]) : 5055));
            app.WaitForShutdown();
        }

        /// <summary>Starts on 127.0.0.1 (port 0: a free port) with fresh state; returns the base URL.</summary>
        public static string Start(int port = 0)
        {
            Stop();
            ClockOffset = 0;
            backend = new Backend(new GameData(AppContext.BaseDirectory));
            lock (pixels) pixels.Clear();
            CmsSettings.Clear();
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls("http://127.0.0.1:" + port);
            app = builder.Build();
            app.Run(Handle);
            app.StartAsync().GetAwaiter().GetResult();
            return app.Urls.First();
        }

        public static void Stop()
        {
            if (app == null) return;
            app.StopAsync().GetAwaiter().GetResult();
            app.DisposeAsync().AsTask().GetAwaiter().GetResult();
            app = null;
        }

        static async Task Handle(HttpContext ctx)
        {
            var request = ctx.Request;
            var body = new MemoryStream();
            await request.Body.CopyToAsync(body);
            string host = request.Headers["X-Original-Host"];
            host = string.IsNullOrEmpty(host) ? Backend.Host : host.Split(':')[0];
            string path = request.Path.Value.TrimStart('/');
            Reply reply;
            lock (backend)
            {
                switch (host)
                {
                    case Backend.Host: reply = backend.Handle(path, request.Query, request.Headers[Backend.SessionHeader], body.ToArray()); break;
                    case "cdn.gamedata.example": reply = backend.Data.Zip(path); break;
                    case "cdn.assets.example":
                    case "assets-stage.example":
                    case "thumbnails-stage.example": reply = Asset(path); break;
                    case "cms.example": reply = Cms(path, request.Query, body.ToArray()); break;
                    case "pixel.example": reply = Pixel(request.QueryString.Value); break;
                    default: reply = Json.Error(404, "unknown_host"); break;
                }
            }
            ctx.Response.StatusCode = reply.Status;
            ctx.Response.ContentType = reply.ContentType;
            await ctx.Response.Body.WriteAsync(reply.Body);
        }

        /// <summary>Uploads as sent (an entry's render at any size), other images blank, bundles as zips of Bundles/name/.</summary>
        static Reply Asset(string path)
        {
            if (backend.Uploads.TryGetValue(path, out byte[] upload) || backend.Uploads.TryGetValue(path.Split('_')[0], out upload)) return new Reply(200, "image/jpeg", upload);
            string ext = Path.GetExtension(path).ToLowerInvariant();
            if (ext == ".png" || ext == ".jpg" || ext == ".jpeg") return new Reply(200, "image/png", BlankPng(8, 8));
            var zip = new MemoryStream();
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            {
                var folder = Path.Combine(AppContext.BaseDirectory, "Bundles", path.Split('/').Last());
                if (Directory.Exists(folder))
                    foreach (var file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                        archive.CreateEntryFromFile(file, Path.GetRelativePath(folder, file).Replace('\\', '/'));
            }
            return new Reply(200, "application/zip", zip.ToArray());
        }

        /// <summary>index.php/&lt;action&gt;: keeps the settings sent (query and JSON body) per challenge.</summary>
        static Reply Cms(string path, IQueryCollection query, byte[] body)
        {
            string action = path.Split('/').Last();
            var settings = body.Length > 0 && Json.Parse(body) is JsonObject o ? o : new JsonObject();
            foreach (var pair in query) settings[pair.Key] = pair.Value.ToString();
            if (action != "UpdateSpawnerSettings" && action != "UpdateLightSettings" || settings["challengeId"] == null)
                return Json.Error(400, "bad_request");
            CmsSettings[action + "/" + Json.Str(settings, "challengeId")] = settings;
            return Json.Ok(new JsonObject { ["status"] = 200, ["action"] = action, ["challengeId"] = settings["challengeId"].DeepClone() }, false);
        }

        static Reply Pixel(string query)
        {
            lock (pixels) pixels.Add(query);
            return new Reply(200, "image/gif", Convert.FromBase64String("R0lGODlhAQABAIAAAAAAAP///yH5BAEAAAAALAAAAAABAAEAAAIBRAA7"));
        }

        /// <summary>An opaque white PNG of the given size.</summary>
        static byte[] BlankPng(int width, int height)
        {
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Optimal, true))
                for (int y = 0; y < height; y++)
                {
                    z.WriteByte(0);
                    z.Write(Enumerable.Repeat((byte)255, width * 3).ToArray());
                }
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var header = new byte[13];
            BigEndian(header, 0, (uint)width);
            BigEndian(header, 4, (uint)height);
            header[8] = 8; header[9] = 2;
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", raw.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void Chunk(Stream png, string type, byte[] data)
        {
            var bytes = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            var n = new byte[4];
            BigEndian(n, 0, (uint)data.Length);
            png.Write(n);
            png.Write(bytes);
            uint crc = 0xFFFFFFFF;
            foreach (byte b in bytes)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1));
            }
            BigEndian(n, 0, ~crc);
            png.Write(n);
        }

        static void BigEndian(byte[] a, int at, uint v)
        {
            a[at] = (byte)(v >> 24); a[at + 1] = (byte)(v >> 16); a[at + 2] = (byte)(v >> 8); a[at + 3] = (byte)v;
        }
    }

    /// <summary>gamedata.json: its text, hash and zip, and lookups into its content.</summary>
    class GameData
    {
        public readonly string Text, Md5;
        public readonly JsonObject Root;
        readonly byte[] zip;

        /// <summary>Reads gamedata.json; a challenge or item with "dates_from_start" counts its dates in seconds from now (the server's start).</summary>
        public GameData(string folder)
        {
            Root = Json.Parse(File.ReadAllBytes(Path.Combine(folder, "gamedata.json"))).AsObject();
            long start = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            foreach (var dated in List("challenges").Concat(List("items")).Where(c => Json.Long(c, "dates_from_start") != 0))
                foreach (string key in new[] { "start_date", "end_date", "vote_start_date", "vote_end_date", "store_start_date" }.Where(k => dated[k] != null))
                    dated[key] = start + Json.Long(dated, key);
            Text = Root.ToJsonString(new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
            var bytes = Encoding.UTF8.GetBytes(Text);
            Md5 = Convert.ToHexString(System.Security.Cryptography.MD5.HashData(bytes)).ToLowerInvariant();
            var stream = new MemoryStream();
            using (var archive = new ZipArchive(stream, ZipArchiveMode.Create, true))
            using (var entry = archive.CreateEntry("gamedata.json").Open())
                entry.Write(bytes);
            zip = stream.ToArray();
        }

        /// <summary>&lt;md5&gt;.zip for the current hash.</summary>
        public Reply Zip(string path)
        {
            return path == Md5 + ".zip" ? new Reply(200, "application/zip", zip) : Json.Error(404, "not_found");
        }

        public IEnumerable<JsonObject> List(string key)
        {
            return (Root[key] as JsonArray ?? new JsonArray()).OfType<JsonObject>();
        }

        public JsonObject Find(string list, string key, object value)
        {
            return List(list).FirstOrDefault(o => Json.Str(o, key) == value?.ToString());
        }

        public long Config(string name, long fallback)
        {
            var entry = Find("config", "name", name);
            return entry == null ? fallback : Json.Long(entry, "value", fallback);
        }
    }

    /// <summary>Reading loosely typed JSON (numbers may come as strings) and building answers.</summary>
    static class Json
    {
        public static JsonNode Parse(byte[] body)
        {
            try { return JsonNode.Parse(body); } catch (JsonException) { return null; }
        }

        public static long Long(JsonNode o, string key, long fallback = 0)
        {
            return AsLong(o?[key], fallback);
        }

        public static long AsLong(JsonNode n, long fallback = 0)
        {
            var kind = n is JsonValue v ? v.GetValueKind() : JsonValueKind.Undefined;
            string text = kind == JsonValueKind.String ? n.GetValue<string>() : n?.ToJsonString();
            return kind == JsonValueKind.True ? 1 : kind == JsonValueKind.False ? 0
                : (kind == JsonValueKind.Number || kind == JsonValueKind.String) && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? (long)d : fallback;
        }

        public static int Int(JsonNode o, string key, int fallback = 0) { return (int)Long(o, key, fallback); }

        public static double Double(JsonNode o, string key)
        {
            var n = o?[key];
            return n is JsonValue v && v.GetValueKind() == JsonValueKind.Number ? double.Parse(n.ToJsonString(), CultureInfo.InvariantCulture) : Long(o, key);
        }

        public static string Str(JsonNode o, string key)
        {
            var n = o?[key];
            return n == null ? null : n is JsonValue v && v.TryGetValue(out string s) ? s : n.ToJsonString();
        }

        public static Reply Ok(JsonNode data, bool wrap = true)
        {
            return Send(200, wrap ? new JsonObject { ["success"] = true, ["data"] = data } : data);
        }

        /// <summary>A refusal the client reads through WebResponseData: success false, data.error and data.message.</summary>
        public static Reply Refuse(string error, string message, JsonObject data = null)
        {
            data ??= new JsonObject();
            data["error"] = error;
            data["message"] ??= message;
            return Send(200, new JsonObject { ["success"] = false, ["data"] = data });
        }

        /// <summary>An HTTP error in the form NetworkTaskManager reads: the status and a JSON status_code.</summary>
        public static Reply Error(int status, string error)
        {
            return Send(status, new JsonObject { ["success"] = false, ["status_code"] = status, ["data"] = new JsonObject { ["error"] = error } });
        }

        static Reply Send(int status, JsonNode json)
        {
            return new Reply(status, "application/json", Encoding.UTF8.GetBytes(json.ToJsonString()));
        }
    }
}
