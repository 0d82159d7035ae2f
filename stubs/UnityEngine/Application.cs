// Stand-in for the Unity engine: Application, Time, Debug (the log goes to standard error, as the
// player's log), PlayerPrefs, QualitySettings, SystemInfo and Screen, as an Android player would
// report them. Settings (environment variables):
//   SPACE_DATA_DIR  folder that holds persistentDataPath and temporaryCachePath
//   SPACE_SCREEN    screen size and dpi, "widthxheight@dpi" (default 1080x1920@420)
//   SPACE_MEMORY_MB system memory in MB (default 3072)
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum LogType { Error, Assert, Warning, Log, Exception }
    public enum SystemLanguage { English = 10, Unknown = 43 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }

        static string DataRoot
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("SPACE_DATA_DIR");
                if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Path.GetTempPath(), "space-player");
                return dir;
            }
        }

        public static string persistentDataPath { get { return Folder("files"); } }
        public static string temporaryCachePath { get { return Folder("cache"); } }
        /// <summary>
        /// Unity on Android gives the path of the installed package here; this stub gives the
        /// folder the program runs from.
        /// </summary>
        public static string dataPath { get { return AppContext.BaseDirectory; } }
        public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }

        static string Folder(string name)
        {
            var path = Path.Combine(DataRoot, name);
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// This stub returns fixed values, where Unity reports the running player's platform, build
        /// version, bundle identifier and device language.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static bool isMobilePlatform { get { return true; } }
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static string version { get { return "1.0.0"; } }
        public static string unityVersion { get { return "5.6.7f1"; } }
        public static string identifier { get { return "com.dalvalin.space"; } }
        public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
        /// <summary>The phone's network, set by the host as its back key is; reachable unless the host takes it away.</summary>
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static int targetFrameRate { get; set; } = 30;
        public static bool runInBackground { get; set; }

        /// <summary>No browser here: the URL is logged.</summary>
        public static void OpenURL(string url) { Debug.Log("[Application] OpenURL " + url); }

        /// <summary>Stops the player loop after the current frame.</summary>
        public static void Quit() { EngineLoop.QuitRequested = true; }
    }

    public static class Time
    {
        static readonly Stopwatch realtime = Stopwatch.StartNew();
        static float mTime, mUnscaledTime, mDeltaTime, mUnscaledDeltaTime;

        public static float time { get { return mTime; } }
        public static float deltaTime { get { return mDeltaTime; } }
        public static float unscaledTime { get { return mUnscaledTime; } }
        public static float unscaledDeltaTime { get { return mUnscaledDeltaTime; } }
        /// <summary>
        /// Unity smooths this over recent frames; here it is just the last frame's deltaTime.
        /// </summary>
        public static float smoothDeltaTime { get { return mDeltaTime; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup { get { return (float)realtime.Elapsed.TotalSeconds; } }
        /// <summary>
        /// Unity restarts this count when a scene loads; here it always equals time.
        /// </summary>
        public static float timeSinceLevelLoad { get { return mTime; } }

        internal static void Advance(float dt)
        {
            frameCount++;
            mUnscaledDeltaTime = dt;
            mUnscaledTime += dt;
            // Unity caps deltaTime at Time.maximumDeltaTime after a long frame; here the whole
            // gap, scaled, goes into deltaTime and time.
            mDeltaTime = dt * timeScale;
            mTime += mDeltaTime;
        }

        internal static void Restart()
        {
            mTime = mUnscaledTime = mDeltaTime = mUnscaledDeltaTime = 0f;
            frameCount = 0;
            timeScale = 1f;
        }
    }

    public static class Debug
    {
        public static bool isDebugBuild { get { return true; } }

        static void Write(LogType type, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            string prefix = type == LogType.Log ? "" : type.ToString().ToUpperInvariant() + ": ";
            Console.Error.WriteLine(prefix + text);
            // Unity hands log listeners the stack trace of the call; this stub always hands them
            // an empty string.
            Application.RaiseLog(text, "", type);
        }

        public static void Log(object message) { Write(LogType.Log, message); }
        public static void Log(object message, Object context) { Write(LogType.Log, message); }
        public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args)); }
        public static void LogWarning(object message) { Write(LogType.Warning, message); }
        public static void LogWarning(object message, Object context) { Write(LogType.Warning, message); }
        public static void LogWarningFormat(string format, params object[] args) { Write(LogType.Warning, string.Format(format, args)); }
        public static void LogError(object message) { Write(LogType.Error, message); }
        public static void LogError(object message, Object context) { Write(LogType.Error, message); }
        public static void LogErrorFormat(string format, params object[] args) { Write(LogType.Error, string.Format(format, args)); }
        public static void LogException(Exception exception) { Write(LogType.Exception, exception); }
        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message); }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void Break() { }
    }

    /// <summary>Kept in a JSON file under persistentDataPath, so the values survive a restart.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, JsonElement> values;
        static string loadedFrom;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); } }

        static Dictionary<string, JsonElement> Store
        {
            get
            {
                var path = FilePath;
                if (values == null || loadedFrom != path)
                {
                    loadedFrom = path;
                    values = File.Exists(path)
                        ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path)) ?? new Dictionary<string, JsonElement>()
                        : new Dictionary<string, JsonElement>();
                }
                return values;
            }
        }

        static void Set(string key, object value)
        {
            Store[key] = JsonSerializer.SerializeToElement(value);
            // Unity writes PlayerPrefs to disk on Save or when the player quits; this stub
            // rewrites the whole file on every set.
            Save();
        }

        /// <summary>Drops the values read so far; the next read loads the file again (a new player run).</summary>
        internal static void Reload() { values = null; }

        public static void Save() { File.WriteAllText(FilePath, JsonSerializer.Serialize(Store)); }

        public static bool HasKey(string key) { return Store.ContainsKey(key); }
        public static void DeleteKey(string key) { if (Store.Remove(key)) Save(); }
        public static void DeleteAll() { Store.Clear(); Save(); }

        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value ?? ""); }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Store.TryGetValue(key, out var e) && e.ValueKind == JsonValueKind.Number && e.TryGetInt32(out int v) ? v : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            return Store.TryGetValue(key, out var e) && e.ValueKind == JsonValueKind.Number ? e.GetSingle() : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return Store.TryGetValue(key, out var e) && e.ValueKind == JsonValueKind.String ? e.GetString() : defaultValue;
        }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
        public static int antiAliasing { get; set; }
    }

    public static class SystemInfo
    {
        public static string deviceModel { get { return "Stand-in Android phone"; } }
        public static string deviceName { get { return "stand-in"; } }
        public static string operatingSystem { get { return "Android OS 7.0 / API-24"; } }
        public static int graphicsShaderLevel { get { return 35; } }

        public static int systemMemorySize
        {
            get { return int.TryParse(Environment.GetEnvironmentVariable("SPACE_MEMORY_MB"), out int mb) ? mb : 3072; }
        }

        /// <summary>Stable for this machine and data folder.</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                // Unity derives this from the device; this stub makes a random GUID once and keeps
                // it in this file, so a new data folder gives a new identifier.
                var path = Path.Combine(Application.persistentDataPath, "device-id");
                if (!File.Exists(path)) File.WriteAllText(path, Guid.NewGuid().ToString("N"));
                return File.ReadAllText(path);
            }
        }
    }

    public static class Screen
    {
        static int Part(int index, int fallback)
        {
            var s = Environment.GetEnvironmentVariable("SPACE_SCREEN");
            if (string.IsNullOrEmpty(s)) return fallback;
            var parts = s.Split('x', '@');
            return parts.Length > index && int.TryParse(parts[index], out int v) ? v : fallback;
        }

        public static int width { get { return Part(0, 1080); } }
        public static int height { get { return Part(1, 1920); } }
        public static float dpi { get { return Part(2, 420); } }
        public static int sleepTimeout { get; set; }
    }
}
