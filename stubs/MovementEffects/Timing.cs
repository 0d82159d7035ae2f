// Stand-in for the MovementEffects coroutine library (Timing): coroutines written as
// IEnumerator<float>, where each yielded value is the LocalTime at which to resume. They run on
// the engine stand-in's player loop, once per frame after Update.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MovementEffects
{
    public enum Segment { Update, FixedUpdate, LateUpdate, SlowUpdate }

    /// <summary>What RunCoroutine returns; WaitUntilDone waits on it.</summary>
    public class CoroutineHandle
    {
        internal readonly IEnumerator<float> routine;
        internal readonly string tag;
        internal readonly int? layer;
        internal bool done;
        internal float resumeAt;
        internal Func<bool> waitCondition;

        internal CoroutineHandle(IEnumerator<float> routine, string tag, int? layer)
        {
            this.routine = routine;
            this.tag = tag;
            this.layer = layer;
        }

        public bool IsRunning { get { return !done; } }
    }

    public static class Timing
    {
        static readonly List<CoroutineHandle> running = new List<CoroutineHandle>();
        static CoroutineHandle current;

        static Timing() { EngineLoop.OnUpdate += Update; }

        public static float LocalTime { get { return Time.time; } }
        public static float DeltaTime { get { return Time.deltaTime; } }

        /// <summary>Resume on the next frame.</summary>
        public static float WaitForOneFrame { get { return float.NegativeInfinity; } }

        public static float WaitForSeconds(float waitTime) { return LocalTime + waitTime; }

        public static float WaitUntilDone(CoroutineHandle otherCoroutine)
        {
            return WaitUntilTrue(() => otherCoroutine == null || otherCoroutine.done);
        }

        public static float WaitUntilTrue(Func<bool> evaluatorFunc)
        {
            if (current != null) current.waitCondition = evaluatorFunc;
            return float.NaN;
        }

        public static CoroutineHandle RunCoroutine(IEnumerator<float> coroutine) { return Start(coroutine, null, null); }
        public static CoroutineHandle RunCoroutine(IEnumerator<float> coroutine, string tag) { return Start(coroutine, tag, null); }
        /// <summary>
        /// The segment is ignored here. Like every coroutine in this stub, it resumes only in the
        /// once-per-frame Update pass. The library instead runs it in the segment named
        /// (FixedUpdate, LateUpdate or SlowUpdate).
        /// </summary>
        public static CoroutineHandle RunCoroutine(IEnumerator<float> coroutine, Segment segment) { return Start(coroutine, null, null); }
        public static CoroutineHandle RunCoroutine(IEnumerator<float> coroutine, Segment segment, string tag) { return Start(coroutine, tag, null); }

        /// <summary>Runs the coroutine unless one with the tag runs; with overwrite the running one is killed first.</summary>
        public static CoroutineHandle RunCoroutineSingleton(IEnumerator<float> coroutine, string tag, bool overwrite = false)
        {
            return Singleton(coroutine, h => h.tag == tag, tag, null, overwrite);
        }

        public static CoroutineHandle RunCoroutineSingleton(IEnumerator<float> coroutine, int layer, bool overwrite = false)
        {
            return Singleton(coroutine, h => h.layer == layer, null, layer, overwrite);
        }

        /// <summary>
        /// The segment is ignored here as well, and the coroutine runs in the Update pass, unlike
        /// the library.
        /// </summary>
        public static CoroutineHandle RunCoroutineSingleton(IEnumerator<float> coroutine, Segment segment, string tag, bool externalChecker = false)
        {
            return Singleton(coroutine, h => h.tag == tag, tag, null, externalChecker);
        }

        static CoroutineHandle Singleton(IEnumerator<float> coroutine, Predicate<CoroutineHandle> same, string tag, int? layer, bool overwrite)
        {
            var existing = running.Find(h => !h.done && same(h));
            if (existing != null)
            {
                if (!overwrite) return existing;
                foreach (var h in running.FindAll(h => same(h))) h.done = true;
            }
            return Start(coroutine, tag, layer);
        }

        static CoroutineHandle Start(IEnumerator<float> coroutine, string tag, int? layer)
        {
            var handle = new CoroutineHandle(coroutine, tag, layer);
            if (coroutine == null) { handle.done = true; return handle; }
            running.Add(handle);
            Step(handle);
            return handle;
        }

        static void Step(CoroutineHandle handle)
        {
            var previous = current;
            current = handle;
            handle.waitCondition = null;
            try
            {
                if (!handle.routine.MoveNext()) handle.done = true;
                else handle.resumeAt = handle.routine.Current;
            }
            catch (Exception e)
            {
                handle.done = true;
                Debug.LogException(e);
                if (EngineLoop.RethrowExceptions) throw;
            }
            finally { current = previous; }
        }

        static void Update()
        {
            foreach (var handle in running.ToArray())
            {
                if (handle.done) continue;
                if (handle.waitCondition != null) { if (!handle.waitCondition()) continue; }
                else if (!float.IsNaN(handle.resumeAt) && handle.resumeAt > LocalTime) continue;
                Step(handle);
            }
            running.RemoveAll(h => h.done);
        }

        public static void KillCoroutines()
        {
            foreach (var h in running) h.done = true;
            running.Clear();
        }

        public static void KillCoroutines(string tag)
        {
            foreach (var h in running) if (h.tag == tag) h.done = true;
            running.RemoveAll(h => h.done);
        }

        public static CoroutineHandle CallDelayed(float delay, Action action)
        {
            return RunCoroutine(Delayed(delay, action));
        }

        static IEnumerator<float> Delayed(float delay, Action action)
        {
            yield return WaitForSeconds(delay);
            action();
        }
    }
}

/// <summary>The library's extension methods on coroutines (global, as the library declares them).</summary>
public static class MECExtensionMethods
{
    /// <summary>Ends the coroutine once the object is destroyed or inactive.</summary>
    public static IEnumerator<float> CancelWith(this IEnumerator<float> coroutine, GameObject gameObject)
    {
        while (gameObject != null && gameObject.activeInHierarchy && coroutine.MoveNext())
            yield return coroutine.Current;
    }

    public static IEnumerator<float> Append(this IEnumerator<float> coroutine, IEnumerator<float> nextCoroutine)
    {
        while (coroutine.MoveNext()) yield return coroutine.Current;
        if (nextCoroutine == null) yield break;
        while (nextCoroutine.MoveNext()) yield return nextCoroutine.Current;
    }

    public static IEnumerator<float> Append(this IEnumerator<float> coroutine, Action onDone)
    {
        while (coroutine.MoveNext()) yield return coroutine.Current;
        if (onDone != null) onDone();
    }

    public static IEnumerator<float> Delay(this IEnumerator<float> coroutine, float timeToDelay)
    {
        yield return MovementEffects.Timing.WaitForSeconds(timeToDelay);
        while (coroutine.MoveNext()) yield return coroutine.Current;
    }

    public static IEnumerator<float> Delay(this IEnumerator<float> coroutine, Func<bool> condition)
    {
        while (!condition()) yield return MovementEffects.Timing.WaitForOneFrame;
        while (coroutine.MoveNext()) yield return coroutine.Current;
    }
}
