// Stand-in for the Unity engine: Component, Behaviour and MonoBehaviour. A component belongs to
// one GameObject; a MonoBehaviour receives the engine's messages (Awake, OnEnable, Start, Update,
// LateUpdate, FixedUpdate, OnDisable, OnDestroy, OnApplicationPause, OnApplicationQuit), found by
// name whether public or private, and runs coroutines on the player loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        [NonSerialized] internal GameObject go;
        [NonSerialized] internal bool awoken;
        [NonSerialized] internal bool started;

        internal void Attach(GameObject owner) { go = owner; }

        public GameObject gameObject { get { return go; } }
        public Transform transform { get { return go != null ? go.transform : null; } }
        public override string name { get { return go != null ? go.name : base.name; } set { if (go != null) go.name = value; else base.name = value; } }
        public string tag { get { return go.tag; } set { go.tag = value; } }
        public bool CompareTag(string t) { return go.CompareTag(t); }

        public T GetComponent<T>() { return go.GetComponent<T>(); }
        public Component GetComponent(Type type) { return go.GetComponent(type); }
        public Component GetComponent(string type) { return go.GetComponent(type); }
        public T[] GetComponents<T>() { return go.GetComponents<T>(); }
        public void GetComponents<T>(List<T> results) { go.GetComponents(results); }
        public T GetComponentInChildren<T>() { return go.GetComponentInChildren<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return go.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>() { return go.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return go.GetComponentsInChildren<T>(includeInactive); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { go.GetComponentsInChildren(includeInactive, results); }
        public T GetComponentInParent<T>() { return go.GetComponentInParent<T>(); }
        public T[] GetComponentsInParent<T>(bool includeInactive = false) { return go.GetComponentsInParent<T>(includeInactive); }
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { go.SendMessage(methodName, value, options); }
        public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { go.BroadcastMessage(methodName, value, options); }

        internal virtual void OnBecameActive() { }
        internal virtual void OnBecameInactive() { }

        /// <summary>A new component of the same type on another object, with the fields Instantiate copies.</summary>
        internal virtual Component CreateCopy(GameObject owner)
        {
            // The base copy carries over only the type and the owner, not any field values, while
            // Unity's Instantiate copies every serialized field, so any copying of fields has to
            // come from an override.
            var c = (Component)Activator.CreateInstance(GetType(), true);
            c.Attach(owner);
            owner.ComponentList.Add(c);
            return c;
        }

        internal override void DestroyNow() { DestroyComponent(true); }

        internal void DestroyComponent(bool detach)
        {
            if (destroyed) return;
            if (detach && go != null && go.activeInHierarchy) OnBecameInactive();
            OnDestroying();
            destroyed = true;
            if (detach && go != null && !(this is Transform)) go.RemoveComponent(this);
        }

        internal virtual void OnDestroying() { }
    }

    public class Behaviour : Component
    {
        [SerializeField] bool mEnabled = true;

        public bool enabled
        {
            get { return mEnabled; }
            set
            {
                if (mEnabled == value) return;
                mEnabled = value;
                if (go == null || !go.registered || !go.activeInHierarchy || destroyed) return;
                if (value) { EnsureAwake(); if (awoken) SendEnable(); }
                else SendDisable();
            }
        }

        public bool isActiveAndEnabled { get { return mEnabled && go != null && go.activeInHierarchy && !destroyed; } }

        internal override void OnBecameActive()
        {
            EnsureAwake();
            if (mEnabled && !destroyed) SendEnable();
        }

        internal override void OnBecameInactive()
        {
            if (mEnabled && awoken) SendDisable();
        }

        void EnsureAwake()
        {
            if (awoken) return;
            awoken = true;
            if (this is MonoBehaviour mb) Messages.Send(mb, "Awake", null);
        }

        internal virtual void SendEnable() { if (this is MonoBehaviour mb) Messages.Send(mb, "OnEnable", null); }
        internal virtual void SendDisable() { if (this is MonoBehaviour mb) Messages.Send(mb, "OnDisable", null); }
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal readonly List<Coroutine> coroutines = new List<Coroutine>();
        [NonSerialized] internal readonly List<PendingInvoke> invokes = new List<PendingInvoke>();

        /// <summary>
        /// Nothing in this stub reads this flag or sends OnGUI, so setting it has no effect,
        /// whereas in Unity setting it to false skips the GUILayout pass of OnGUI.
        /// </summary>
        public bool useGUILayout { get; set; }

        public static void print(object message) { Debug.Log(message); }

        internal override void OnDestroying()
        {
            if (awoken) Messages.Send(this, "OnDestroy", null);
            StopAllCoroutines();
            invokes.Clear();
        }

        internal override void OnBecameInactive()
        {
            base.OnBecameInactive();
            // As in Unity, deactivating the object stops its coroutines.
            StopAllCoroutines();
        }

        // ---- Coroutines ---------------------------------------------------------------------

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (go == null || !go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            coroutines.Add(co);
            co.Step();
            return co;
        }

        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = Messages.Find(GetType(), methodName, value == null ? 0 : 1);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            var routine = (IEnumerator)m.Invoke(this, value == null ? null : new[] { value });
            var co = StartCoroutine(routine);
            if (co != null) co.methodName = methodName;
            return co;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null) return;
            routine.Stop();
            coroutines.Remove(routine);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var co in coroutines.ToArray())
                if (co.Root == routine) StopCoroutine(co);
        }

        public void StopCoroutine(string methodName)
        {
            foreach (var co in coroutines.ToArray())
                if (co.methodName == methodName) StopCoroutine(co);
        }

        public void StopAllCoroutines()
        {
            foreach (var co in coroutines.ToArray()) co.Stop();
            coroutines.Clear();
        }

        // ---- Invoke -------------------------------------------------------------------------

        public void Invoke(string methodName, float time) { invokes.Add(new PendingInvoke(methodName, Time.time + time, -1f)); }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            invokes.Add(new PendingInvoke(methodName, Time.time + time, repeatRate));
        }

        public void CancelInvoke() { invokes.Clear(); }
        public void CancelInvoke(string methodName) { invokes.RemoveAll(i => i.method == methodName); }
        public bool IsInvoking(string methodName) { return invokes.Exists(i => i.method == methodName); }
        public bool IsInvoking() { return invokes.Count > 0; }

        internal void RunInvokes()
        {
            if (invokes.Count == 0) return;
            foreach (var inv in invokes.ToArray())
            {
                if (inv.due > Time.time || !invokes.Contains(inv)) continue;
                if (inv.repeat > 0) inv.due += inv.repeat; else invokes.Remove(inv);
                Messages.Send(this, inv.method, null);
            }
        }
    }

    internal class PendingInvoke
    {
        public readonly string method;
        public float due;
        public readonly float repeat;
        public PendingInvoke(string method, float due, float repeat) { this.method = method; this.due = due; this.repeat = repeat; }
    }

    /// <summary>Finds and calls message methods by name, public or private, as Unity does.</summary>
    internal static class Messages
    {
        static readonly Dictionary<(Type, string, int), MethodInfo> cache = new Dictionary<(Type, string, int), MethodInfo>();

        public static MethodInfo Find(Type type, string name, int argCount)
        {
            var key = (type, name, argCount);
            lock (cache)
            {
                if (cache.TryGetValue(key, out var found)) return found;
                MethodInfo result = null;
                for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name == name && m.GetParameters().Length == argCount && !m.IsGenericMethodDefinition) { result = m; break; }
                    }
                    if (result != null) break;
                }
                cache[key] = result;
                return result;
            }
        }

        public static bool Has(MonoBehaviour mb, string name) { return Find(mb.GetType(), name, 0) != null; }

        /// <summary>Calls the message; an exception is logged, as Unity logs it and goes on.</summary>
        public static void Send(MonoBehaviour mb, string name, object arg)
        {
            var m = Find(mb.GetType(), name, arg == null ? 0 : 1) ?? (arg == null ? null : Find(mb.GetType(), name, 0));
            if (m == null) return;
            try
            {
                var args = m.GetParameters().Length == 1 ? new[] { arg } : null;
                var ret = m.Invoke(mb, args);
                // Here any message method that returns an IEnumerator is started as a coroutine,
                // Awake and Update included. Unity runs only some messages as coroutines, Start
                // among them, and reports an error for an Awake or Update that is one.
                if (ret is IEnumerator routine && mb.go != null && mb.go.activeInHierarchy) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                if (EngineLoop.RethrowExceptions) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException ?? e).Throw();
            }
        }
    }
}
