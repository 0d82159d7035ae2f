/*
 * Keeps reference-counted caches of loaded furniture GameObjects and one cached ChallengeData.
 * Furniture is keyed by FurnitureData, or by its IDVersionKey string when versioning is on.
 * CacheFurniture adds a reference and RemoveFurnitureFromCache drops one. At zero the item moves
 * to a most-recent-first list of unreferenced items capped at mPreferedNoRefCacheSize, and the
 * item pushed off the end is returned so UnloadFurniture can unload its asset bundle through
 * AssetBundleManager. Static helpers delete cache folders under persistentDataPath and use a
 * PlayerPrefs flag to clean Unity's cache once at startup.
 */
using System.Collections.Generic;

using UnityEngine;

namespace com.dalvalin.space
{
    public class GameCache
    {
        /// <summary>
        /// Pairs a cached GameObject with the number of outstanding CacheFurniture calls for it.
        /// </summary>
        private class ObjectRef
        {
            public GameObject obj;
            public int refCount;
            public ObjectRef(GameObject obj)
            {
                this.obj = obj;
                // refCount starts at 0, so every new entry begins with exactly one reference.
                this.refCount++;
            }
        }

        /// <summary>
        /// PlayerPrefs key for the clear-at-startup flag read and written by the static methods at
        /// the end of the class.
        /// </summary>
        private const string clearCache = "ClearCache";

        /// <summary>
        /// Selects the dictionary that every referenced lookup uses. Entries stored before the flag
        /// changes stay in the other dictionary and are no longer found by lookups.
        /// </summary>
        private bool supportFurnitureVersion = false;

        private ChallengeData mChallengeCache;

        private Dictionary<FurnitureData, ObjectRef> mFurnitureCache
            = new Dictionary<FurnitureData, ObjectRef>();

        private Dictionary<string, ObjectRef> mFurnitureVersionCache
            = new Dictionary<string, ObjectRef>();

        //Maintain a fix quantity unused assetbundle
        private Dictionary<FurnitureData, ObjectRef> mNoRefFurnitureCache
            = new Dictionary<FurnitureData, ObjectRef>();

        /// <summary>
        /// Release order of unreferenced items, most recent first; the last node is the one evicted
        /// when the list grows past the limit.
        /// </summary>
        private LinkedList<FurnitureData> mNoRefFurnitureOrder
            = new LinkedList<FurnitureData>();

        /// <summary>
        /// Lets an item be unlinked from mNoRefFurnitureOrder without a search. This map,
        /// mNoRefFurnitureCache and the list must always hold the same keys.
        /// </summary>
        private Dictionary<FurnitureData, LinkedListNode<FurnitureData>> mNoRefFurnitureNodeMap
            = new Dictionary<FurnitureData, LinkedListNode<FurnitureData>>();

        /// <summary>
        /// Static, so the limit is shared by every GameCache; a value of 0 or less disables the
        /// unreferenced cache and items are returned for unloading at once.
        /// </summary>
        private static int mPreferedNoRefCacheSize = 10;

        /// <summary>
        /// ClearDiskCache selects entries from this array by fractional range, so the order of
        /// entries decides which folders a partial clear deletes.
        /// </summary>
        private static string[] cachePaths = {
            "/images/",
            "/serverRender/",
            "/webCache/",
            "/gamedata/"
        };

        public void SupportFurnitureVersion(bool support)
        {
            supportFurnitureVersion = support;
        }

        public void CacheFurniture(FurnitureData furnitureData, GameObject obj)
        {
            // A null object is ignored and no reference is counted.
            if (obj == null)
            {
                return;
            }

            if (supportFurnitureVersion)
            {
                var idVersionKey = furnitureData.IDVersionKey;
                if (!mFurnitureVersionCache.ContainsKey(idVersionKey))
                {
                    mFurnitureVersionCache[idVersionKey] = new ObjectRef(obj);
                }
                else
                {
                    ObjectRef objRef = null;
                    mFurnitureVersionCache.TryGetValue(idVersionKey, out objRef);
                    if (objRef != null)
                    {
                        // A different object under an existing key is logged, but the reference is
                        // still counted against the object already stored.
                        if (objRef.obj != obj)
                        {
                            Debug.LogError("Object caching error while caching furniture");
                        }
                        objRef.refCount++;
                    }

                }
            }
            else
            {
                if (!mFurnitureCache.ContainsKey(furnitureData))
                {
                    mFurnitureCache[furnitureData] = new ObjectRef(obj);
                }
                else
                {
                    ObjectRef objRef = null;
                    mFurnitureCache.TryGetValue(furnitureData, out objRef);
                    if (objRef != null)
                    {
                        if (objRef.obj != obj)
                        {
                            Debug.LogError("Object caching error while caching furniture");
                        }
                        objRef.refCount++;
                    }
                }
            }
        }

        public GameObject GetCachedFurnitureObject(FurnitureData furnitureData)
        {
            ObjectRef objRef = null;
            if (supportFurnitureVersion)
            {
                // In versioned mode two FurnitureData with the same IDVersionKey share one entry.
                mFurnitureVersionCache.TryGetValue(furnitureData.IDVersionKey, out objRef);
            }
            else
            {
                mFurnitureCache.TryGetValue(furnitureData, out objRef);
            }

            if (objRef == null)
            {
                // Unreferenced entries are always keyed by FurnitureData, even in versioned mode.
                mNoRefFurnitureCache.TryGetValue(furnitureData, out objRef);
                if (objRef != null)
                {
                    //hit an item that is still in the no-refcount cache; take it out of that cache to simulate a cache hit
                    mNoRefFurnitureOrder.Remove(mNoRefFurnitureNodeMap[furnitureData]);
                    // The revived item is removed from all three unreferenced collections but not
                    // put back in a referenced dictionary, so a later CacheFurniture call creates
                    // a new entry with a count of 1.
                    mNoRefFurnitureNodeMap.Remove(furnitureData);
                    mNoRefFurnitureCache.Remove(furnitureData);
                }
            }

            return objRef != null ? objRef.obj : null;
        }

        // Return not null if no refcount, so caller can do action to free assetbundle resources
        public FurnitureData RemoveFurnitureFromCache(FurnitureData data, bool force = false)
        {
            // Drops one reference. Unknown data changes nothing and returns null. At zero the
            // entry leaves the referenced dictionary: with force the data itself is returned for
            // immediate unloading, otherwise it joins the unreferenced list and only an item
            // evicted from that list is returned, which may be null.
            FurnitureData unloadNoRefItemData = null;

            ObjectRef objRef = null;
            if (supportFurnitureVersion)
            {
                mFurnitureVersionCache.TryGetValue(data.IDVersionKey, out objRef);
            }
            else
            {
                mFurnitureCache.TryGetValue(data, out objRef);
            }

            if (objRef != null)
            {
                --objRef.refCount;

                // Remove key (assetbundle) from cache if there is no reference
                if (objRef.refCount == 0)
                {
                    unloadNoRefItemData = force ? data : AddToTopNoRef(data, objRef);

                    if (supportFurnitureVersion)
                    {
                        mFurnitureVersionCache.Remove(data.IDVersionKey);
                    }
                    else
                    {
                        mFurnitureCache.Remove(data);
                    }
                }
            }
            return unloadNoRefItemData;
        }

        private FurnitureData AddToTopNoRef(FurnitureData data, ObjectRef objRef)
        {
            // Stays null unless adding this item pushes the list past its limit.
            FurnitureData ret = null;
            if (mPreferedNoRefCacheSize <= 0)
            {
                return data;
            }

            LinkedListNode<FurnitureData> node = null;
            mNoRefFurnitureNodeMap.TryGetValue(data, out node);
            // An item already in the list is only moved to the front; a new one is added to
            // mNoRefFurnitureCache first.
            if (node != null)
            {
                mNoRefFurnitureOrder.Remove(node);
            }
            else
            {
                //First time add
                mNoRefFurnitureCache.Add(data, objRef);
            }
            node = mNoRefFurnitureOrder.AddFirst(data);

            // With a limit of 10, the eleventh distinct release makes Count 11, so the oldest item
            // is returned and removed from all three collections.
            if (mNoRefFurnitureOrder.Count > mPreferedNoRefCacheSize)
            {
                //cut out leftover
                ObjectRef leftoverObjectRef;
                mNoRefFurnitureCache.TryGetValue(mNoRefFurnitureOrder.Last.Value, out leftoverObjectRef);

                ret = mNoRefFurnitureOrder.Last.Value;

                // Nulls the evicted wrapper's object so the wrapper stops holding the GameObject.
                leftoverObjectRef.obj = null;
                mNoRefFurnitureCache.Remove(mNoRefFurnitureOrder.Last.Value);
                mNoRefFurnitureNodeMap.Remove(mNoRefFurnitureOrder.Last.Value);
                mNoRefFurnitureOrder.RemoveLast();
            }
            // The new front node is recorded only after any eviction. The evicted item is the
            // list's last node, which cannot be the item just added at the front.
            mNoRefFurnitureNodeMap[data] = node;
            return ret;
        }

        private void ShowNoRefOrder()
        {
            // Logs item ids from newest to oldest, as in " -> 5 -> 3".
            var pointer = mNoRefFurnitureOrder.First;

            string full = "";
            while (pointer != null)
            {
                full += " -> " + pointer.Value.id;
                pointer = pointer.Next;
            }

            Debug.Log(full);
        }

        public ChallengeData GetChallengeData()
        {
            return mChallengeCache;
        }

        public void SetChallengeData(ChallengeData challenge)
        {
            mChallengeCache = challenge;
        }

        public bool IsFurnitureCached(FurnitureData data)
        {
            return supportFurnitureVersion
                ? mFurnitureVersionCache.ContainsKey(data.IDVersionKey)
                : mFurnitureCache.ContainsKey(data);
        }

        public void UnloadFurniture(FurnitureData data, bool force = false)
        {
            FurnitureData unloadNoRefItemData = RemoveFurnitureFromCache(data, force);
            if (unloadNoRefItemData != null)
            {
                // Only the returned item is unloaded, and only once. That may be the item just
                // released with force, or an older one evicted from the list.
                DeleteAssetBundle(unloadNoRefItemData, 1);
            }
        }

        public void UnloadChallenge()
        {
            // Calling this again after a successful unload does nothing, because the cache is null
            // by then.
            if (mChallengeCache == null)
            {
                return;
            }

            DeleteAssetBundle(mChallengeCache);
            mChallengeCache = null;
        }

        /// <summary>
        /// Unlike the furniture overload, this always passes false as the third argument and a
        /// count of 1, and it silently skips the unload when no AssetBundleManager instance exists.
        /// </summary>
        private void DeleteAssetBundle(ChallengeData data)
        {
            string assetBundleName = ChallengeData.GetChallengeAssetBundleName(data);
            string[] dependencies = ChallengeData.GetDependencies(data);
            if (AssetBundleManager.Instance != null)
            {
                AssetBundleManager.Instance.UnloadAssetBundle(assetBundleName, dependencies, false, 1);
            }
        }

        /// <summary>
        /// removeCount is passed on unchanged; ClearFurnitureCache uses it to release all remaining
        /// references in one call.
        /// </summary>
        public void DeleteAssetBundle(FurnitureData data, int removeCount = 1)
        {
            if (AssetBundleManager.Instance == null)
            {
                return;
            }

            string assetBundleName = data.GetAssetBundleName();
            string[] dependencies = data.GetDependencies();
            AssetBundleManager.Instance.UnloadAssetBundle(assetBundleName, dependencies, true, removeCount);
        }

        public void ClearFurnitureCache(bool unloadAssetBundle = false)
        {
            if (unloadAssetBundle)
            {
                // Each unreferenced item is unloaded once, and each referenced item is unloaded by
                // its remaining count.
                foreach (var item in mNoRefFurnitureCache)
                {
                    DeleteAssetBundle(item.Key);
                    item.Value.obj = null;
                }

                foreach (var item in mFurnitureCache)
                {
                    DeleteAssetBundle(item.Key, item.Value.refCount);
                    item.Value.obj = null;
                }

                foreach (var item in mFurnitureVersionCache)
                {
                    // A versioned key is split on '_' into an item id and a version. For "12_3",
                    // item 12 is switched to version 3 so its versioned bundle name is unloaded,
                    // then reverted.
                    string[] split = item.Key.Split('_');
                    FurnitureData data = ItemManager.GetByItemID(System.Convert.ToInt32(split[0]));
                    data.SetAnotherVersion(System.Convert.ToInt32(split[1]));
                    DeleteAssetBundle(data, item.Value.refCount);
                    data.RevertVersion();
                    item.Value.obj = null;
                }
            }

            // All five collections are emptied whether or not bundles were unloaded, so without
            // the flag their bundles are simply forgotten.
            mFurnitureCache.Clear();
            mFurnitureVersionCache.Clear();
            mNoRefFurnitureCache.Clear();
            mNoRefFurnitureNodeMap.Clear();
            mNoRefFurnitureOrder.Clear();
        }

        public static void ClearDiskCache( float start = 0, float end = 1 )
        {
            // delete the cached folders in the given range
            int from = (int)(cachePaths.Length * start );
            int to = (int)(cachePaths.Length * end );

            for( int i = from; i < to ; ++i )
            {
                string imagePath = Application.persistentDataPath + cachePaths[i];
                if (System.IO.Directory.Exists(imagePath))
                {
                    System.IO.Directory.Delete(imagePath, true);
                    Debug.Log("images cleared in " + imagePath);
                }
            }
        }

        public static void SetClearWhenStart(bool clear)
        {
            PlayerPrefs.SetInt(clearCache, clear ? 1 : 0);
        }

        public static bool ShouldClear()
        {
            // A missing key reads as 0, so nothing is cleared unless SetClearWhenStart(true) ran
            // earlier.
            return PlayerPrefs.GetInt(clearCache) == 1;
        }

        public static void ClearWhenStart()
        {
            // The flag is reset after cleaning, so Unity's cache is cleaned only on the next start
            // after it was set.
            if (PlayerPrefs.GetInt(clearCache) == 1)
            {
                Caching.CleanCache();

                PlayerPrefs.SetInt(clearCache, 0);
            }
        }
    }
} // namespace com.dalvalin.space
