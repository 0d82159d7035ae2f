// Stand-in for the Unity engine: Animator, AudioSource and AudioClip. Nothing moves on screen or
// is heard. An Animator plays the states its prefab holds (each state's length, the events its
// clip sends, the state after its end, and the triggers and bools that lead to another state): it
// enters the state that Play names or a transition leads to, advances it with the game's time and
// its speed, and, as the clip passes each event, sends the event's method (with its argument) to
// the object's components. An AudioSource keeps its clip, volume and whether it plays.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object { }

    public sealed class AudioSource : Behaviour
    {
        float mVolume = 1f;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float volume { get { return mVolume; } set { mVolume = Mathf.Clamp01(value); } }
        public bool isPlaying { get; private set; }

        public void Play() { isPlaying = clip != null; }
        public void Stop() { isPlaying = false; }
    }

    public sealed class Animator : Behaviour
    {
        /// <summary>A state of the controller: its clip's length in seconds and events, and the state its end leads to (or a loop).</summary>
        [Serializable]
        public class State
        {
            public string name;
            public float length;
            public bool loop;
            public string next;
            public List<Event> events = new List<Event>();
        }

        /// <summary>A clip event: the method sent at a time of the clip, with its argument if any.</summary>
        [Serializable]
        public class Event
        {
            public float time;
            public string method;
            public string arg;
        }

        /// <summary>From a state (any, if none), a trigger or a bool's value leads to another state.</summary>
        [Serializable]
        public class Transition
        {
            public string from;
            public string trigger;
            public string parameter;
            public bool value;
            public string to;
        }

        public List<State> states = new List<State>();
        public List<Transition> transitions = new List<Transition>();

        [NonSerialized] Dictionary<string, bool> bools = new Dictionary<string, bool>();
        [NonSerialized] HashSet<string> triggers = new HashSet<string>();
        [NonSerialized] State current;
        [NonSerialized] float time;

        public float speed { get; set; } = 1f;
        public bool isInitialized { get { return isActiveAndEnabled; } }

        internal override Component CreateCopy(GameObject owner)
        {
            var copy = (Animator)base.CreateCopy(owner);
            copy.bools = new Dictionary<string, bool>();
            copy.triggers = new HashSet<string>();
            return copy;
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            var state = states.Find(s => s.name == stateName);
            if (state == null) { Debug.LogWarning("Animator.GotoState: State could not be found: " + stateName + " on " + name); return; }
            Enter(state, float.IsInfinity(normalizedTime) ? 0f : normalizedTime * state.length);
        }

        public void SetBool(string name, bool value) { bools[name] = value; }
        public bool GetBool(string name) { return bools.TryGetValue(name, out var v) && v; }
        public void SetTrigger(string name) { triggers.Add(name); }

        internal override void SendDisable()
        {
            // As Unity rebinds a re-enabled animator: back to no state, parameters reset.
            current = null;
            bools.Clear();
            triggers.Clear();
        }

        void Enter(State state, float at)
        {
            current = state;
            time = at;
            SendEvents(at - 1e-4f, at);
        }

        /// <summary>Called by the player loop each frame, after Update.</summary>
        internal void Advance(float deltaTime)
        {
            foreach (var t in transitions)
            {
                if (t.from != null && t.from != current?.name) continue;
                bool fires = t.trigger != null ? triggers.Remove(t.trigger) : t.parameter != null && GetBool(t.parameter) == t.value && current?.name != t.to;
                if (fires) { Play(t.to); break; }
            }
            if (current == null || !isActiveAndEnabled) return;
            float from = time;
            time += deltaTime * speed;
            var state = current;
            SendEvents(from, Math.Min(time, state.length));
            if (time < state.length || current != state) return;
            if (state.loop && state.length > 0f) { time -= state.length; SendEvents(-1e-4f, time); }
            else if (state.next != null) Play(state.next);
            else time = state.length;
        }

        void SendEvents(float from, float to)
        {
            var state = current;
            foreach (var e in state.events.ToArray())
            {
                if (e.time <= from || e.time > to || current != state || go == null) continue;
                bool received = false;
                foreach (var c in go.ComponentList.ToArray())
                {
                    if (!(c is MonoBehaviour mb) || c.destroyed) continue;
                    var method = Messages.Find(mb.GetType(), e.method, e.arg == null ? 0 : 1);
                    if (method == null) continue;
                    received = true;
                    var args = e.arg == null ? null : new[] { Convert.ChangeType(e.arg, method.GetParameters()[0].ParameterType, System.Globalization.CultureInfo.InvariantCulture) };
                    try { method.Invoke(mb, args); }
                    catch (System.Reflection.TargetInvocationException ex)
                    {
                        Debug.LogException(ex.InnerException ?? ex);
                        if (EngineLoop.RethrowExceptions) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException ?? ex).Throw();
                    }
                }
                if (!received) Debug.LogError("AnimationEvent '" + e.method + "' on animation '" + state.name + "' has no receiver! (" + name + ")");
            }
        }
    }
}
