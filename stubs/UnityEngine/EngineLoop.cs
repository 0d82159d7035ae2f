// Stand-in for the Unity engine: the player loop, which Unity runs and this stand-in exposes so
// that the start program and the tests can drive it. Each frame runs Start for new components,
// FixedUpdate, Update, the coroutines and Invokes, the animators, LateUpdate, the end-of-frame
// coroutines and the destructions queued with Object.Destroy, over the live objects of the scene.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace UnityEngine
{
    public static class EngineLoop
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<(Object obj, float due)> pendingDestroy = new List<(Object, float)>();
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Runs after Update and the coroutines, each frame (MovementEffects' Timing hooks in here).</summary>
        public static event Action OnUpdate;
        /// <summary>Runs after LateUpdate, each frame.</summary>
        public static event Action OnLateUpdate;
        /// <summary>Runs at the end of each frame, after the end-of-frame coroutines.</summary>
        public static event Action OnEndOfFrame;

        /// <summary>When set, an exception thrown by a message or coroutine propagates out of the frame instead of being only logged.</summary>
        public static bool RethrowExceptions;

        public static bool QuitRequested { get; internal set; }

        internal static void Add(GameObject go) { lock (objects) objects.Add(go); }
        internal static void Remove(GameObject go) { lock (objects) objects.Remove(go); }
        internal static GameObject[] Objects() { lock (objects) return objects.ToArray(); }

        internal static void QueueDestroy(Object obj, float delay)
        {
            pendingDestroy.Add((obj, Time.time + delay));
        }

        /// <summary>An engine asset at the given Resources path (a texture, a text...): Resources.Load returns it.</summary>
        public static void AddAsset(string path, Object asset) { assets[path] = asset; }

        /// <summary>
        /// A prefab at the given Resources path, as the engine holds one: the objects the builder
        /// creates stay out of the scene and are not woken (no Awake); Resources.Load returns the
        /// root, which Instantiate copies into the scene.
        /// </summary>
        public static void AddAsset(string path, Func<GameObject> build)
        {
            BuildingAsset = true;
            try { assets[path] = build(); }
            finally { BuildingAsset = false; }
        }

        internal static bool BuildingAsset;

        internal static Object FindAsset(string path)
        {
            return assets.TryGetValue(path, out var a) ? a : null;
        }

        /// <summary>Runs one frame of deltaTime seconds (by default 1 / targetFrameRate).</summary>
        public static void RunFrame()
        {
            float fps = Application.targetFrameRate > 0 ? Application.targetFrameRate : 30;
            RunFrame(1f / fps);
        }

        public static void RunFrame(float deltaTime)
        {
            WWW.Settle(30);
            Time.Advance(deltaTime);
            var live = Objects();

            foreach (var mb in Behaviours(live))
            {
                if (mb.started || !mb.isActiveAndEnabled) continue;
                mb.started = true;
                Messages.Send(mb, "Start", null);
            }
            foreach (var mb in Behaviours(live)) if (mb.isActiveAndEnabled && mb.started) Messages.Send(mb, "FixedUpdate", null);
            foreach (var mb in Behaviours(live)) if (mb.isActiveAndEnabled && mb.started) Messages.Send(mb, "Update", null);
            foreach (var mb in Behaviours(live))
            {
                if (mb.destroyed) continue;
                foreach (var co in mb.coroutines.ToArray()) co.Resume(false);
                mb.RunInvokes();
            }
            OnUpdate?.Invoke();
            foreach (var go in live)
            {
                if (go.destroyed || !go.registered) continue;
                foreach (var c in go.ComponentList.ToArray())
                    if (c is Animator animator && animator.isActiveAndEnabled) animator.Advance(Time.deltaTime);
            }
            foreach (var mb in Behaviours(live)) if (mb.isActiveAndEnabled && mb.started) Messages.Send(mb, "LateUpdate", null);
            OnLateUpdate?.Invoke();
            foreach (var mb in Behaviours(Objects()))
            {
                if (mb.destroyed) continue;
                foreach (var co in mb.coroutines.ToArray()) co.Resume(true);
            }
            OnEndOfFrame?.Invoke();
            RunDestroys();
            Input.EndFrame();
        }

        static IEnumerable<MonoBehaviour> Behaviours(GameObject[] live)
        {
            foreach (var go in live)
            {
                if (go.destroyed || !go.registered) continue;
                foreach (var c in go.ComponentList.ToArray())
                    if (c is MonoBehaviour mb && !mb.destroyed) yield return mb;
            }
        }

        static void RunDestroys()
        {
            var due = pendingDestroy.FindAll(p => p.due <= Time.time);
            pendingDestroy.RemoveAll(p => p.due <= Time.time);
            foreach (var p in due) if (!p.obj.destroyed) p.obj.DestroyNow();
        }

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++) RunFrame();
        }

        /// <summary>Runs frames until the condition holds; false if it did not within the given real time.</summary>
        public static bool RunUntil(Func<bool> condition, float timeoutSeconds = 20f)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed.TotalSeconds > timeoutSeconds) return false;
                RunFrame();
                Thread.Sleep(1);
            }
            return true;
        }

        /// <summary>
        /// Runs the player at its target frame rate, in real time, until Application.Quit or the
        /// given number of seconds (0: no limit).
        /// </summary>
        public static void Run(float seconds = 0f)
        {
            var watch = Stopwatch.StartNew();
            while (!QuitRequested && (seconds <= 0f || watch.Elapsed.TotalSeconds < seconds))
            {
                var frameStart = watch.Elapsed.TotalSeconds;
                RunFrame();
                float fps = Application.targetFrameRate > 0 ? Application.targetFrameRate : 30;
                var wait = 1.0 / fps - (watch.Elapsed.TotalSeconds - frameStart);
                if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
            }
            SendQuit();
        }

        /// <summary>
        /// Runs frames for at least the given seconds of game time, then until no web request has
        /// been in flight or started for half a second of game time, for at most maxRealSeconds.
        /// </summary>
        public static void RunSettled(float seconds, float maxRealSeconds)
        {
            var watch = Stopwatch.StartNew();
            float start = Time.time, quietSince = Time.time;
            int started = WWW.Started;
            while (!QuitRequested && watch.Elapsed.TotalSeconds < maxRealSeconds)
            {
                RunFrame();
                if (WWW.InFlight > 0 || WWW.Started != started) { quietSince = Time.time; started = WWW.Started; }
                if (Time.time - start >= seconds && Time.time - quietSince >= 0.5f) break;
            }
        }

        /// <summary>Sends OnApplicationQuit to every live behaviour, as the player does when it ends.</summary>
        public static void SendQuit()
        {
            foreach (var mb in Behaviours(Objects())) Messages.Send(mb, "OnApplicationQuit", null);
        }

        /// <summary>Sends OnApplicationPause to every live behaviour, as the device does when the app goes to the background and back.</summary>
        public static void Pause(bool paused)
        {
            foreach (var mb in Behaviours(Objects())) if (mb.isActiveAndEnabled) Messages.Send(mb, "OnApplicationPause", paused);
        }

        /// <summary>Destroys every object, clears the assets and restarts the clock: a fresh player, for the next test.</summary>
        public static void Reset()
        {
            foreach (var go in Objects()) if (go.transform.parent == null) go.DestroyNow();
            lock (objects) objects.Clear();
            pendingDestroy.Clear();
            assets.Clear();
            Object.UnloadAll();
            MovementEffects.Timing.KillCoroutines();
            QuitRequested = false;
            PlayerPrefs.Reload();
            Input.EndFrame();
            Input.SetTouches();
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            Time.Restart();
        }
    }
}
