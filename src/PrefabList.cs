using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// A list of prefabs set on the canvas, which LoadListToDictionary also indexes by name.
/// </summary>
[Serializable]
public class PrefabList
{
    public List<GameObject> list = new List<GameObject>();

    [NonSerialized]
    public Dictionary<string, GameObject> dictionary;

    public void LoadListToDictionary()
    {
        dictionary = list.ToDictionary(prefab => prefab.name);
    }
}
