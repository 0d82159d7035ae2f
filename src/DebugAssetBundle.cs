/*
 * Waits one end of frame at a time until AssetBundleManager reports it is initialized, then loads
 * the asset with id optionID through AssetManager.LoadItem and instantiates a copy when the load
 * callback fires.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class DebugAssetBundle : MonoBehaviour
{
    public const string AssetBundlesOutputPath = "/AssetBundles/";

    public int optionID;
 
    // Use this for initialization
    System.Collections.IEnumerator Start()
    {
        while (!com.dalvalin.space.AssetBundleManager.Instance.IsInitialized())
        {
            yield return new WaitForEndOfFrame();
        }
        InstantiateGameObjectAsync(optionID);
    }

    void InstantiateGameObjectAsync(int id)
    {
        Action<GameObject> handle = delegate(GameObject obj) {
            Instantiate(obj);
        };
        com.dalvalin.space.AssetManager.LoadItem<GameObject>(id, handle);
    }

}
