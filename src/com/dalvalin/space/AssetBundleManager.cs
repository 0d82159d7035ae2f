using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace com.dalvalin.space
{
    /// <summary>
    /// Downloads asset bundles and their dependencies from AssetManager.URL, keeps each loaded
    /// while loads still reference it, and updates the load operations every frame.
    /// </summary>
    public class AssetBundleManager : MonoBehaviour
    {
        public static AssetBundleManager Instance;

        /// <summary>
        /// The id that loads the platform's manifest bundle instead of an item.
        /// </summary>
        public readonly int MANIFEST_ID = -1;

        private readonly Dictionary<string, LoadedAssetBundle> mLoadedBundles = new Dictionary<string, LoadedAssetBundle>();
        private readonly HashSet<string> mDownloading = new HashSet<string>();
        private readonly Dictionary<string, string> mDownloadingErrors = new Dictionary<string, string>();
        private readonly List<Func<bool>> mInProgressOperations = new List<Func<bool>>();
        private bool mInitialized;

        private void Awake()
        {
            Instance = this;
        }

        private IEnumerator Start()
        {
            LoadOperation<UnityEngine.Object> manifest = LoadAssetAsync<UnityEngine.Object, LoadFromManifestOperation<UnityEngine.Object>>(MANIFEST_ID);
            yield return manifest;
            mInitialized = manifest.Asset != null;
        }

        private void Update()
        {
            // An operation is dropped once its Update returns false.
            for (int i = mInProgressOperations.Count - 1; i >= 0; i--)
            {
                if (!mInProgressOperations[i]())
                {
                    mInProgressOperations.RemoveAt(i);
                }
            }
        }

        private void OnDestroy()
        {
            foreach (LoadedAssetBundle bundle in mLoadedBundles.Values)
            {
                bundle.m_AssetBundle.Unload(false);
            }
            mLoadedBundles.Clear();
            Instance = null;
        }

        /// <summary>
        /// True once the manifest bundle has loaded.
        /// </summary>
        public bool IsInitialized()
        {
            return mInitialized;
        }

        public LoadOperation<T> LoadAssetAsync<T, U>(int id) where T : UnityEngine.Object where U : LoadOperation<T>, new()
        {
            U operation = new U();
            operation.SetID(id);

            LoadAssetBundle(operation.GetAssetBundleName());
            string[] dependencies = operation.GetAssetBundleDependencies();
            if (dependencies != null)
            {
                foreach (string dependency in dependencies)
                {
                    LoadAssetBundle(dependency);
                }
            }

            mInProgressOperations.Add(operation.Update);
            return operation;
        }

        /// <summary>
        /// A bundle counts as loaded only once all of its dependencies are loaded too. error is
        /// null while the downloads are still running, and names the failure if one of them failed.
        /// </summary>
        public LoadedAssetBundle GetLoadedAssetBundle(string assetBundleName, string[] dependencies, out string error)
        {
            if (mDownloadingErrors.TryGetValue(assetBundleName, out error))
            {
                return null;
            }

            LoadedAssetBundle bundle;
            mLoadedBundles.TryGetValue(assetBundleName, out bundle);
            if (dependencies != null)
            {
                foreach (string dependency in dependencies)
                {
                    if (mDownloadingErrors.TryGetValue(dependency, out error))
                    {
                        return null;
                    }
                    if (!mLoadedBundles.ContainsKey(dependency))
                    {
                        bundle = null;
                    }
                }
            }
            return bundle;
        }

        public void AddDependenciesCount(string assetBundleName, string[] dependencies)
        {
            if (dependencies == null)
            {
                return;
            }

            foreach (string dependency in dependencies)
            {
                mLoadedBundles[dependency].m_ReferencedCount++;
            }
        }

        /// <summary>
        /// Releases removeCount references from the bundle and from each dependency. A bundle left
        /// without references is unloaded.
        /// </summary>
        public void UnloadAssetBundle(string assetBundleName, string[] dependencies, bool unloadAllLoadedObjects, int removeCount)
        {
            UnloadBundle(assetBundleName, unloadAllLoadedObjects, removeCount);
            if (dependencies != null)
            {
                foreach (string dependency in dependencies)
                {
                    UnloadBundle(dependency, unloadAllLoadedObjects, removeCount);
                }
            }
        }

        private void UnloadBundle(string assetBundleName, bool unloadAllLoadedObjects, int removeCount)
        {
            LoadedAssetBundle bundle;
            if (!mLoadedBundles.TryGetValue(assetBundleName, out bundle))
            {
                return;
            }

            bundle.m_ReferencedCount -= removeCount;
            if (bundle.m_ReferencedCount <= 0)
            {
                bundle.m_AssetBundle.Unload(unloadAllLoadedObjects);
                mLoadedBundles.Remove(assetBundleName);
            }
        }

        /// <summary>
        /// Starts the download unless the bundle is loaded or already downloading. A bundle whose
        /// download failed before is tried again.
        /// </summary>
        private void LoadAssetBundle(string assetBundleName)
        {
            if (mLoadedBundles.ContainsKey(assetBundleName) || mDownloading.Contains(assetBundleName))
            {
                return;
            }

            mDownloadingErrors.Remove(assetBundleName);
            mDownloading.Add(assetBundleName);
            Engine.networkTask.addDownload(AssetManager.URL + assetBundleName, (task) =>
            {
                mDownloading.Remove(assetBundleName);
                AssetBundle assetBundle = task.condition == NetworkTaskCondition.Succeed ? task.AssetBundle : null;
                if (assetBundle != null)
                {
                    mLoadedBundles[assetBundleName] = new LoadedAssetBundle(assetBundle);
                }
                else
                {
                    mDownloadingErrors[assetBundleName] = "Failed to download asset bundle " + assetBundleName + " : " + task.errorText;
                }
            });
        }
    }
}
