// Stand-in for the Unity engine: UnityEngine.Events. A UnityEvent calls its persistent calls (the
// listeners saved with a prefab, which Instantiate copies) and then its runtime listeners, in the
// order they were added; the runtime list is not copied by Instantiate.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public class UnityEvent
    {
        internal List<PersistentCall> persistentCalls = new List<PersistentCall>();
        [NonSerialized] readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) { listeners.Add(call); }
        public void RemoveListener(UnityAction call) { listeners.Remove(call); }
        public void RemoveAllListeners() { listeners.Clear(); }

        public void Invoke()
        {
            foreach (var call in persistentCalls.ToArray()) call.Invoke(null);
            foreach (var l in listeners.ToArray()) l();
        }
    }

    [Serializable]
    public class UnityEvent<T0>
    {
        internal List<PersistentCall> persistentCalls = new List<PersistentCall>();
        [NonSerialized] readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { listeners.Remove(call); }
        public void RemoveAllListeners() { listeners.Clear(); }

        public void Invoke(T0 arg0)
        {
            foreach (var call in persistentCalls.ToArray()) call.Invoke(arg0);
            foreach (var l in listeners.ToArray()) l(arg0);
        }
    }
}
