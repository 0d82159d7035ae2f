// Stand-in for the Unity engine: GameObject. Holds its components and its Transform, runs the
// component messages (Awake, OnEnable, OnDisable, OnDestroy) as objects are added, activated and
// destroyed, and finds objects by name, path and tag.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> ComponentList = new List<Component>();
        Transform mTransform;
        bool mActiveSelf = true;
        internal bool registered;
        string mTag = "Untagged";

        /// <summary>
        /// A plain field here, so any number is kept; Unity's layer property takes only 0 to 31 and
        /// logs an error for any other value.
        /// </summary>
        public int layer;
        public bool isStatic;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            mTransform = new Transform();
            mTransform.Attach(this);
            ComponentList.Add(mTransform);
            if (!EngineLoop.BuildingAsset) Register();
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (var t in components) AddComponent(t);
        }

        /// <summary>An object outside the scene, used while copying a hierarchy.</summary>
        internal static GameObject CreateBare(string name, bool active) { return new GameObject(name, active); }

        GameObject(string name, bool active)
        {
            this.name = name;
            mActiveSelf = active;
            mTransform = new Transform();
            mTransform.Attach(this);
            ComponentList.Add(mTransform);
        }

        /// <summary>Puts this object and its children into the scene.</summary>
        internal void Register()
        {
            if (destroyed) return;
            if (!registered) { registered = true; EngineLoop.Add(this); }
            for (int i = 0; i < mTransform.childCount; i++) mTransform.GetChild(i).gameObject.Register();
        }

        internal void Unregister()
        {
            if (registered) { registered = false; EngineLoop.Remove(this); }
            for (int i = 0; i < mTransform.childCount; i++) mTransform.GetChild(i).gameObject.Unregister();
        }

        /// <summary>Runs Awake and OnEnable on a copied hierarchy, parent first.</summary>
        internal void WakeHierarchy()
        {
            if (activeInHierarchy) PropagateActive(true);
        }

        public Transform transform { get { return mTransform; } }
        public GameObject gameObject { get { return this; } }

        /// <summary>
        /// Any string is stored as the tag, and CompareTag only compares strings; Unity throws when
        /// a tag that is not defined in the project's tag list is set.
        /// </summary>
        public string tag { get { return mTag; } set { mTag = value; } }
        public bool CompareTag(string t) { return mTag == t; }

        public bool activeSelf { get { return mActiveSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || !mActiveSelf) return false;
                var p = mTransform.parent;
                return p == null || p.gameObject.activeInHierarchy;
            }
        }

        public bool active { get { return activeInHierarchy; } set { SetActive(value); } }

        public void SetActive(bool value)
        {
            if (mActiveSelf == value || destroyed) return;
            bool was = activeInHierarchy;
            mActiveSelf = value;
            bool now = activeInHierarchy;
            if (was != now && registered) PropagateActive(now);
        }

        /// <summary>Calls Awake/OnEnable (becoming active) or OnDisable (becoming inactive) down the hierarchy.</summary>
        internal void PropagateActive(bool nowActive)
        {
            foreach (var c in ComponentList.ToArray())
            {
                if (c.destroyed) continue;
                if (nowActive) c.OnBecameActive();
                else c.OnBecameInactive();
            }
            for (int i = 0; i < mTransform.childCount; i++)
            {
                var child = mTransform.GetChild(i).gameObject;
                if (child.mActiveSelf) child.PropagateActive(nowActive);
            }
        }

        // ---- Components ---------------------------------------------------------------------

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (var t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && GetComponent(t) == null) AddComponent(t);
            }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type.IsInstanceOfType(mTransform)) return mTransform;
                var replacement = (Transform)Activator.CreateInstance(type, true);
                replacement.Attach(this);
                replacement.TakeOver(mTransform);
                ComponentList[ComponentList.IndexOf(mTransform)] = replacement;
                mTransform.destroyed = true;
                mTransform = replacement;
                return replacement;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            Serialization.FillNulls(c);
            c.Attach(this);
            ComponentList.Add(c);
            if (registered && activeInHierarchy) c.OnBecameActive();
            return c;
        }

        internal void RemoveComponent(Component c) { ComponentList.Remove(c); }

        public T GetComponent<T>()
        {
            foreach (var c in ComponentList) if (c is T t && !c.destroyed) return t;
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in ComponentList) if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            return null;
        }

        public Component GetComponent(string type)
        {
            foreach (var c in ComponentList) if (c.GetType().Name == type && !c.destroyed) return c;
            return null;
        }

        public T[] GetComponents<T>() { return ComponentList.Where(c => !c.destroyed).OfType<T>().ToArray(); }

        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }

        public Component[] GetComponents(Type type) { return ComponentList.Where(c => type.IsInstanceOfType(c) && !c.destroyed).ToArray(); }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return default(T);
            var own = GetComponent<T>();
            if (own != null) return own;
            for (int i = 0; i < mTransform.childCount; i++)
            {
                var found = mTransform.GetChild(i).gameObject.GetComponentInChildren<T>(includeInactive);
                if (found != null) return found;
            }
            return default(T);
        }

        public Component GetComponentInChildren(Type type, bool includeInactive = false)
        {
            if (!includeInactive && !activeInHierarchy) return null;
            var own = GetComponent(type);
            if (own != null) return own;
            for (int i = 0; i < mTransform.childCount; i++)
            {
                var found = mTransform.GetChild(i).gameObject.GetComponentInChildren(type, includeInactive);
                if (found != null) return found;
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            CollectInChildren(list, includeInactive);
            return list.ToArray();
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            CollectInChildren(results, includeInactive);
        }

        void CollectInChildren<T>(List<T> list, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            list.AddRange(GetComponents<T>());
            for (int i = 0; i < mTransform.childCount; i++)
                mTransform.GetChild(i).gameObject.CollectInChildren(list, includeInactive);
        }

        /// <summary>
        /// Every ancestor is searched whether it is active or not, unlike Unity's
        /// GetComponentInParent without arguments, which returns components only from active
        /// objects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (var t = mTransform; t != null; t = t.parent)
            {
                var found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default(T);
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            for (var t = mTransform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy) list.AddRange(t.gameObject.GetComponents<T>());
            return list.ToArray();
        }

        /// <summary>
        /// The options argument is ignored, so a message that no component receives passes
        /// silently, where Unity with RequireReceiver logs an error.
        /// </summary>
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            foreach (var c in ComponentList.ToArray())
                if (c is MonoBehaviour mb) Messages.Send(mb, methodName, value);
        }

        public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            SendMessage(methodName, value, options);
            for (int i = 0; i < mTransform.childCount; i++)
                mTransform.GetChild(i).gameObject.BroadcastMessage(methodName, value, options);
        }

        // ---- Destruction --------------------------------------------------------------------

        internal override void DestroyNow()
        {
            if (destroyed) return;
            if (activeInHierarchy) PropagateActive(false);
            DestroyHierarchy();
            mTransform.SetParentRaw(null);
        }

        void DestroyHierarchy()
        {
            // As Unity does, the object's own components get OnDestroy before its children's.
            foreach (var c in ComponentList.ToArray()) c.DestroyComponent(false);
            for (int i = mTransform.childCount - 1; i >= 0; i--) mTransform.GetChild(i).gameObject.DestroyHierarchy();
            Unregister();
            destroyed = true;
        }

        // ---- Finding ------------------------------------------------------------------------

        internal static IEnumerable<GameObject> LiveObjects() { return EngineLoop.Objects(); }

        public static GameObject Find(string name)
        {
            if (name == null) return null;
            if (name.Contains("/"))
            {
                var path = name.TrimStart('/');
                int slash = path.IndexOf('/');
                string rootName = slash < 0 ? path : path.Substring(0, slash);
                foreach (var go in LiveObjects())
                {
                    if (go.transform.parent != null || go.name != rootName || !go.activeInHierarchy) continue;
                    if (slash < 0) return go;
                    var t = go.transform.Find(path.Substring(slash + 1));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            foreach (var go in LiveObjects())
                if (go.name == name && go.activeInHierarchy) return go;
            return null;
        }

        public static GameObject FindGameObjectWithTag(string tag) { return FindWithTag(tag); }

        /// <summary>
        /// A tag that is not defined just finds nothing and gives null in this stub, unlike Unity,
        /// which throws for an undefined tag.
        /// </summary>
        public static GameObject FindWithTag(string tag)
        {
            foreach (var go in LiveObjects())
                if (go.mTag == tag && go.activeInHierarchy) return go;
            return null;
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return LiveObjects().Where(go => go.mTag == tag && go.activeInHierarchy).ToArray();
        }
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
}
