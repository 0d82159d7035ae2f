using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Reuses copies of prefabs. SpawnChild hands out an idle copy of the prefab, or a new one, under
/// the given parent; Remove deactivates a copy and keeps it for the next SpawnChild of its prefab.
/// The pool lives as long as this component, which the engine adds at boot.
/// </summary>
public class PoolManager : MonoBehaviour
{
    static readonly Dictionary<GameObject, Stack<GameObject>> idle = new Dictionary<GameObject, Stack<GameObject>>();
    static readonly Dictionary<GameObject, GameObject> prefabOf = new Dictionary<GameObject, GameObject>();

    void OnDestroy()
    {
        idle.Clear();
        prefabOf.Clear();
    }

    public static GameObject SpawnChild(Transform parent, GameObject prefab)
    {
        Stack<GameObject> copies;
        if (idle.TryGetValue(prefab, out copies))
        {
            // Copies destroyed along with their parent are skipped.
            while (copies.Count > 0)
            {
                GameObject copy = copies.Pop();
                if (copy != null)
                {
                    copy.transform.SetParent(parent, false);
                    copy.transform.SetAsLastSibling();
                    copy.SetActive(true);
                    return copy;
                }
            }
        }

        GameObject child = Util.AddChild(parent, prefab);
        prefabOf[child] = prefab;
        return child;
    }

    /// <summary>
    /// An object the pool did not spawn is destroyed.
    /// </summary>
    public static void Remove(GameObject go)
    {
        GameObject prefab;
        if (!prefabOf.TryGetValue(go, out prefab))
        {
            Destroy(go);
            return;
        }

        go.SetActive(false);
        if (!idle.ContainsKey(prefab))
        {
            idle[prefab] = new Stack<GameObject>();
        }
        idle[prefab].Push(go);
    }
}
