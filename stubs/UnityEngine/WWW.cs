// Stand-in for the Unity engine: WWW, a real HTTP request through HttpClient (GET, or POST when
// there is a body), and file:// reads. The setting SPACE_SERVER (for example
// http://127.0.0.1:5055) sends every http(s) request to the stand-in game server instead of the
// fixed hosts the game names, keeping the path and query and telling the original host in the
// X-Original-Host header. The player loop lets requests in flight finish between frames, so game
// time does not run ahead of the network.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
        static int inFlight, started;

        /// <summary>Requests in flight now, and started since the process began.</summary>
        internal static int InFlight { get { return Volatile.Read(ref inFlight); } }
        internal static int Started { get { return Volatile.Read(ref started); } }

        readonly string mUrl;
        volatile bool mDone;
        byte[] mBytes = new byte[0];
        string mError;
        AssetBundle mBundle;
        Dictionary<string, string> mHeaders = new Dictionary<string, string>();
        readonly CancellationTokenSource cancel = new CancellationTokenSource();

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, byte[] postData) : this(url, postData, null) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            mUrl = url;
            if (url != null && url.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) { ReadFile(url.Substring(7)); return; }
            Interlocked.Increment(ref inFlight);
            Interlocked.Increment(ref started);
            Task.Run(() => Send(url, postData, headers));
        }

        /// <summary>The URL the request goes to: the stand-in server when SPACE_SERVER is set.</summary>
        internal static HttpRequestMessage BuildRequest(string url, byte[] postData, Dictionary<string, string> headers)
        {
            var uri = new Uri(url);
            var server = Environment.GetEnvironmentVariable("SPACE_SERVER");
            string originalHost = null;
            if (!string.IsNullOrEmpty(server) && !uri.IsLoopback)
            {
                originalHost = uri.Authority;
                uri = new Uri(server.TrimEnd('/') + uri.PathAndQuery);
            }
            var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, uri);
            if (originalHost != null) request.Headers.TryAddWithoutValidation("X-Original-Host", originalHost);
            if (postData != null)
            {
                request.Content = new ByteArrayContent(postData);
                request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
            }
            if (headers != null)
            {
                foreach (var h in headers)
                {
                    if (request.Content != null && h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
                    {
                        request.Content.Headers.Remove(h.Key);
                        request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                    else request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
            }
            return request;
        }

        async Task Send(string url, byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                using (var request = BuildRequest(url, postData, headers))
                using (var response = await client.SendAsync(request, cancel.Token))
                {
                    mBytes = await response.Content.ReadAsByteArrayAsync();
                    var h = new Dictionary<string, string>();
                    foreach (var pair in response.Headers) h[pair.Key] = string.Join(", ", pair.Value);
                    foreach (var pair in response.Content.Headers) h[pair.Key] = string.Join(", ", pair.Value);
                    h["STATUS"] = "HTTP/" + response.Version + " " + (int)response.StatusCode + " " + response.ReasonPhrase;
                    mHeaders = h;
                    if (!response.IsSuccessStatusCode) mError = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                mError = e is TaskCanceledException ? "Request timeout" : e.GetBaseException().Message;
            }
            finally
            {
                mDone = true;
                Interlocked.Decrement(ref inFlight);
            }
        }

        void ReadFile(string path)
        {
            try { mBytes = File.ReadAllBytes(path); }
            catch (Exception e) { mError = e.Message; }
            mDone = true;
        }

        /// <summary>Waits (in real time, at most the given seconds) until no request is in flight.</summary>
        internal static void Settle(double maxSeconds)
        {
            var until = DateTime.UtcNow.AddSeconds(maxSeconds);
            while (Volatile.Read(ref inFlight) > 0 && DateTime.UtcNow < until) Thread.Sleep(1);
        }

        public string url { get { return mUrl; } }
        public bool isDone { get { return mDone; } }
        /// <summary>
        /// Unity reports the fraction downloaded so far; this stub reports 0 until the request is
        /// done, then 1.
        /// </summary>
        public float progress { get { return mDone ? 1f : 0f; } }
        /// <summary>
        /// Unity reports the fraction uploaded so far; here, too, it is only 0 or 1.
        /// </summary>
        public float uploadProgress { get { return mDone ? 1f : 0f; } }
        public string error { get { return mDone ? mError : null; } }
        public byte[] bytes { get { return mDone ? mBytes : new byte[0]; } }
        public int bytesDownloaded { get { return bytes.Length; } }
        public Dictionary<string, string> responseHeaders { get { return mDone ? mHeaders : new Dictionary<string, string>(); } }

        public string text
        {
            get
            {
                if (!mDone) return "";
                var s = System.Text.Encoding.UTF8.GetString(mBytes);
                return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
            }
        }

        public Texture2D texture
        {
            get
            {
                var tex = new Texture2D(2, 2);
                LoadImageIntoTexture(tex);
                return tex;
            }
        }

        /// <summary>The bundle the response holds (see AssetBundle), made once.</summary>
        public AssetBundle assetBundle
        {
            get
            {
                if (!mDone || mError != null) return null;
                return mBundle ?? (mBundle = AssetBundle.FromBytes(mBytes));
            }
        }

        public void LoadImageIntoTexture(Texture2D tex)
        {
            if (!mDone || !tex.LoadImage(mBytes)) tex.SetBlank(8, 8);
        }

        public static string EscapeURL(string s) { return Uri.EscapeDataString(s ?? ""); }

        public void Dispose() { if (!mDone) cancel.Cancel(); }
    }
}
