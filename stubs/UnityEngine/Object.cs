// Stand-in for the Unity engine: UnityEngine.Object, the base of every engine object.
// Holds the name, tells destroyed objects from live ones (Unity's "== null"), copies GameObjects
// with Instantiate, destroys objects at the end of the frame and keeps the loaded objects (those
// created and neither destroyed nor dropped) that Resources.FindObjectsOfTypeAll returns.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int nextInstanceId = 1;
        int instanceId = nextInstanceId++;
        string objectName = "";
        internal bool destroyed;

        static readonly List<WeakReference<Object>> loaded = new List<WeakReference<Object>>();
        static int pruneAt = 4096;

        public Object() { Load(this); }

        public virtual string name { get { return objectName; } set { objectName = value ?? ""; } }
        /// <summary>
        /// This stub only stores the flags; they change nothing about hiding, saving or unloading.
        /// In Unity they hide objects and keep them from being saved or unloaded.
        /// </summary>
        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() { return instanceId; }

        public override string ToString() { return name + " (" + GetType().Name + ")"; }
        public override bool Equals(object other) { return ReferenceEquals(this, other) || (other == null && destroyed); }
        public override int GetHashCode() { return instanceId; }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a), bNull = IsNull(b);
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }

        // ---- Instantiate --------------------------------------------------------------------

        public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, null); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return Instantiate(original, parent, false); }

        /// <summary>
        /// This stub ignores worldPositionStays, so true gives the same copy as false. Unity, given
        /// true, keeps the original's world position under the new parent and adjusts the local
        /// values to match.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Clone(original, parent);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            var copy = (T)Clone(original, null);
            var t = TransformOf(copy);
            if (t != null) { t.position = position; t.rotation = rotation; }
            return copy;
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            var copy = (T)Clone(original, parent);
            var t = TransformOf(copy);
            if (t != null) { t.position = position; t.rotation = rotation; }
            return copy;
        }

        public static Object Instantiate(Object original) { return Clone(original, null); }

        static Transform TransformOf(Object o)
        {
            if (o is GameObject go) return go.transform;
            if (o is Component c) return c.transform;
            return null;
        }

        static Object Clone(Object original, Transform parent)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject go) return CloneGameObject(go, parent);
            if (original is Component c) return CloneGameObject(c.gameObject, parent).GetComponent(c.GetType());
            var copy = (Object)original.MemberwiseClone();
            copy.instanceId = nextInstanceId++;
            Load(copy);
            copy.name = original.name + "(Clone)";
            copy.OwnCopies();
            return copy;
        }

        /// <summary>Called on a copy made by Instantiate: takes its own copies of the state it shares with the original.</summary>
        internal virtual void OwnCopies() { }

        static GameObject CloneGameObject(GameObject original, Transform parent)
        {
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var copy = CopyHierarchy(original, map);
            copy.name = original.name + "(Clone)";
            foreach (var pair in map)
                if (pair.Key is Component from) Serialization.CopyFields(from, pair.Value, map);
            if (parent != null) copy.transform.SetParentRaw(parent);
            copy.Register();
            copy.WakeHierarchy();
            return copy;
        }

        static GameObject CopyHierarchy(GameObject original, Dictionary<Object, Object> map)
        {
            var copy = GameObject.CreateBare(original.name, original.activeSelf);
            copy.tag = original.tag;
            copy.layer = original.layer;
            map[original] = copy;
            if (original.transform.GetType() != typeof(Transform)) copy.AddComponent(original.transform.GetType());
            map[original.transform] = copy.transform;
            foreach (var comp in original.ComponentList)
            {
                if (comp is Transform || comp.destroyed) continue;
                map[comp] = comp.CreateCopy(copy);
            }
            for (int i = 0; i < original.transform.childCount; i++)
            {
                var child = CopyHierarchy(original.transform.GetChild(i).gameObject, map);
                child.transform.SetParentRaw(copy.transform);
            }
            return copy;
        }

        // ---- Loaded objects -----------------------------------------------------------------

        static void Load(Object o)
        {
            lock (loaded)
            {
                if (loaded.Count >= pruneAt)
                {
                    loaded.RemoveAll(r => !r.TryGetTarget(out var t) || t.destroyed);
                    pruneAt = Math.Max(4096, 2 * loaded.Count);
                }
                loaded.Add(new WeakReference<Object>(o));
            }
        }

        /// <summary>Every object created and neither destroyed nor dropped: the scene's, the assets' and those the code made.</summary>
        internal static List<Object> Loaded()
        {
            var list = new List<Object>();
            lock (loaded)
                foreach (var r in loaded)
                    if (r.TryGetTarget(out var o) && !o.destroyed) list.Add(o);
            return list;
        }

        /// <summary>Forgets the loaded objects: a fresh player.</summary>
        internal static void UnloadAll() { lock (loaded) loaded.Clear(); }

        // ---- Destroy ------------------------------------------------------------------------

        public static void Destroy(Object obj) { Destroy(obj, 0f); }

        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            EngineLoop.QueueDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }

        /// <summary>
        /// This stub ignores allowDestroyingAssets and destroys any live object, assets included.
        /// Unity refuses to destroy an asset unless the argument is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (IsNull(obj)) return;
            obj.DestroyNow();
        }

        internal virtual void DestroyNow() { destroyed = true; }

        /// <summary>
        /// This stub leaves the body empty and does nothing. In Unity the call keeps the target's
        /// root object alive when a new scene is loaded.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        // ---- Find ---------------------------------------------------------------------------

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

        public static Object FindObjectOfType(Type type)
        {
            var all = FindObjectsOfType(type);
            return all.Length > 0 ? all[0] : null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var all = FindObjectsOfType(typeof(T));
            var result = new T[all.Length];
            for (int i = 0; i < all.Length; i++) result[i] = (T)all[i];
            return result;
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            var result = new List<Object>();
            foreach (var go in GameObject.LiveObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (type == typeof(GameObject)) { result.Add(go); continue; }
                foreach (var c in go.ComponentList)
                {
                    if (!type.IsInstanceOfType(c)) continue;
                    if (c is Behaviour b && !b.enabled) continue;
                    result.Add(c);
                }
            }
            return result.ToArray();
        }
    }

    [Flags]
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }
}
