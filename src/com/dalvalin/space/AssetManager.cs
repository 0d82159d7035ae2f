/*
 * Loads and caches assets: bundle objects through AssetBundleManager, and textures kept in a
 * static key-to-TextureWrapper dictionary. GetTexture registers a wrapper, CheckCacheAndLoad or
 * LoadTexture starts a load chosen by its source, and each supported loader ends in
 * OnDownloadFinished. That method stores the texture, fires the wrapper callback and adds its size
 * to a running total, which CheckTextureMemory trims by evicting unreferenced entries. Most state
 * is static, but coroutines and the memory cap go through Instance, so Awake must have run first.
 * FixMaterial rebuilds mesh materials from four templates loaded in Awake.
 */
using System;
using UnityEngine;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using Random = UnityEngine.Random;

namespace com.dalvalin.space
{
    public class AssetManager : MonoBehaviour
    {
        public static string kWebCache = "webCache/";
        public static AssetManager Instance;

        private const string REMOTE_URL = "https://cdn.assets.example/";

        /// <summary>
        /// URI scheme prefix put before local paths: three slashes on Android and in the macOS
        /// editor, two elsewhere.
        /// </summary>
        public static readonly string FILE = Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.OSXEditor ? "file:///" : "file://";

        private static string url;
        private static string localUrl;
        private static string remoteUrl;
        public static string URL
        {
            get { return url; }
        }

        public int downResolution;

        public static readonly string LOCAL_PATH = Application.persistentDataPath + "/";

        /// <summary>
        /// Value passed for remote texture downloads; SetWWWTextureTimeout can replace it from
        /// config.
        /// </summary>
        private static int wwwTextureTimeout = 15;
        /// <summary>
        /// Sum of wrapper.size for textures counted in OnDownloadFinished; CheckTextureMemory
        /// resets it to the sizes of the entries it keeps.
        /// </summary>
        private static int textureMemory = 0;
        private static Dictionary<string, TextureWrapper> textureDict = new Dictionary<string, TextureWrapper>();

        /// <summary>
        /// When set, LoadAssetBundle unloads a bundle and its dependencies right after delivering a
        /// non-null asset from it.
        /// </summary>
        public static bool mUnloadBundle = false;

        public int MaxTextureMemory
        {
            get
            {
                // The cap is 30 MB (31,457,280 bytes) on 32-bit builds and 60 MB otherwise. It is
                // compared against the summed wrapper sizes, not measured memory.
                if (Util.Is32BitArchitecture())
                {
                    return 30 * 1024 * 1024;
                }
                else
                {
                    return 60 * 1024 * 1024;
                }
            }
        }

        private void Awake()
        {
            // A second manager only logs an error; the first stays Instance and keeps its URLs.
            if (Instance != null)
            {
                Debug.LogError("DUPLICATE MANAGER ERROR " + ToString());
            }
            else
            {
                Instance = this;

                localUrl = string.Concat(new object[] { FILE, Application.persistentDataPath, "/", Util.GetPlatformNameForCMS(), "/" });
                remoteUrl = REMOTE_URL + Util.GetPlatformNameForCMS() + "/";
                // Engine.AssetMode picks the base exposed as URL: either the local file URI under
                // persistentDataPath or the remote base. Both end in the platform folder name.
                url = (Engine.AssetMode==AssetMode.Local) ? localUrl : remoteUrl;

                // Load order matters, because FixMaterial indexes this list by the Standard shader
                // _Mode value.
                GetCurrentMaterials();
            }
        }

        /// <summary>
        /// For the live instance, Instance is cleared and all cached textures are unloaded. The counter resets so a later
        /// instance starts from zero.
        /// </summary>
        private void OnDestroy()
        {
            // Destroying a rejected duplicate must not clear the live instance's cache.
            if (Instance != this)
            {
                return;
            }
            Instance = null;
            foreach (var kvp in textureDict)
            {
                UnloadTexture(kvp.Value);
                
            }
            
            textureDict = new Dictionary<string, TextureWrapper>();
            textureMemory = 0;
        }

        /// <summary>
        /// LoadItem and LoadChallenge share one coroutine and differ only in the LoadOperation type
        /// passed on. Only LoadItem returns the Coroutine for callers to yield on.
        /// </summary>
        public static Coroutine LoadItem<T>(int assetID, Action<T> callback = null) where T : UnityEngine.Object
        {
            return LoadAsset<T, LoadItemOperation<T>>(assetID, callback);
        }

        public static void LoadChallenge<T>(int assetID, Action<T> callback = null) where T : UnityEngine.Object
        {
            LoadAsset<T, LoadChallengeOperation<T>>(assetID, callback);
        }

        /// <summary>
        /// Reads the file in chunks of 10,000 bytes and yields after each one. A 25,000-byte file
        /// takes three reads of 10,000, 10,000 and 5,000 bytes before the callback gets the whole
        /// array.
        /// </summary>
        public static IEnumerator LoadBytesAync(string path, Action<byte[]> callback = null)
        {
            using(FileStream fileStream = new FileStream(path, FileMode.Open))
            {
                byte[] dataArray = new byte[fileStream.Length];
                int position = 0;
                int readLength = 10000;
                fileStream.Seek(0, SeekOrigin.Begin);
                while (position < fileStream.Length)
                {
                    // The last chunk shrinks to what remains, so Read never asks for bytes past
                    // the end of the array.
                    if (position + readLength >= fileStream.Length)
                    {
                        readLength = (int)(fileStream.Length - position);
                    }
                    fileStream.Read(dataArray, position, readLength);
                    position += readLength;
                    yield return 0;
                }
                if (callback != null)
                {
                    callback(dataArray);
                }
            }
        }

		
        public static void CheckCacheAndLoad(TextureWrapper textureWrapper)
        {
            // Skips wrappers that already hold a texture or have a load in flight, so repeated
            // calls never queue a second load for the same key.
            if(textureWrapper.texture == null && !textureWrapper.isPending )
            {
                LoadTexture(textureWrapper);
            }

        }
        
        public static void LoadTexture(TextureWrapper textureWrapper, bool leaveReadable = false)
        {
            // Set before dispatch and cleared in OnDownloadFinished; CheckCacheAndLoad and
            // IsTextureLoaded read this flag.
            textureWrapper.isPending = true;

            if(textureWrapper.source == DownloadType.File)
            {
                LoadTextureFromWWW(textureWrapper, leaveReadable);
            }
            else if (textureWrapper.source == DownloadType.Resources)
            {
                Instance.StartCoroutine(LoadResourceTextureAsync(textureWrapper));
            }
            else if (textureWrapper.source == DownloadType.ServerRender)
            {
                LoadServerTexture(textureWrapper, leaveReadable);
            }
            else
            {
                Debug.LogError("unsupported download type: " + textureWrapper.source);
            }
        }

        private static IEnumerator LoadResourceTextureAsync(TextureWrapper textureWrapper)
        {
            // The key doubles as the Resources path. A missing or non-Texture2D asset gives null,
            // which still finishes the wrapper.
            ResourceRequest task = Resources.LoadAsync(textureWrapper.key);
            yield return task;

            Texture2D t = task.asset as Texture2D;
            OnDownloadFinished(textureWrapper, t);
        }

        public static void LoadTextureFromWWW(TextureWrapper textureWrapper, bool leaveReadable = false)
        {
            NetworkTaskManager.NetworkTaskCallback callBack = delegate (NetworkTaskManager.NetworkTask task)
            {
                Texture2D t = null;
                // Bytes are decoded only when the download succeeded and the wrapper has a
                // callback; otherwise null is reported. LoadImage's second argument makes the
                // texture non-readable unless leaveReadable is set.
                if (textureWrapper.callback != null && task.condition == NetworkTaskCondition.Succeed)
                {
                    t = new Texture2D(2, 2);
                    t.name = textureWrapper.key;
                    if (t.LoadImage(task.bytes, !leaveReadable) == false)
                    {
                        Debug.LogError("no texture" + task.text);
                        t = null;
                    }
                        
                }
                OnDownloadFinished(textureWrapper, t);
            };

            string localURL = Application.persistentDataPath + "/" + textureWrapper.key;

			// A copy at persistentDataPath/key is loaded through the file URI with 3 retries.
			// Otherwise the remote request passes that same folder and the key as later arguments,
			// matching the path this check looks at.
			if (File.Exists(localURL)) 
			{
				Engine.networkTask.addDownload (FILE + localURL, callBack, 3, "", 0f, 15f, false, "./Logs/", "downloadTask.txt");
			} 
			else {
				string url = REMOTE_URL + textureWrapper.key;
				Engine.networkTask.addDownload (url, callBack, 0, "", 0f, wwwTextureTimeout, true, Application.persistentDataPath + "/", textureWrapper.key);
			}

        }

		public static void LoadServerTexture(TextureWrapper textureWrapper, bool leaveReadable = false)
		{
			NetworkTaskManager.NetworkTaskCallback callBack = delegate (NetworkTaskManager.NetworkTask task)
			{
				Texture2D t = null;
				if (textureWrapper.callback != null && task.condition == NetworkTaskCondition.Succeed)
				{
					t = new Texture2D(2, 2);
					t.name = textureWrapper.key;
					if (t.LoadImage(task.bytes, !leaveReadable) == false)
					{
						Debug.LogError("no texture" + task.text);
						t = null;
					}

				}
				OnDownloadFinished(textureWrapper, t);
			};
			// ServerRender keys are full URLs, so ConvertHTTPToLocal maps them to a relative cache
			// path, used both for the existence check and as the saved name. The remote request
			// uses the key itself, with a fixed 20f where file downloads pass wwwTextureTimeout.
			string shortKey = ConvertHTTPToLocal(textureWrapper.key);
			string localURL = Application.persistentDataPath + "/" + ConvertHTTPToLocal(textureWrapper.key);

			if (File.Exists(localURL)) 
			{
				Engine.networkTask.addDownload (FILE + localURL, callBack, 3, "", 0f, 15f, false,"./Logs/","downloadTask.txt");
			} 
			else {
				Engine.networkTask.addDownload (textureWrapper.key, callBack, 0, "", 0f, 20f, true, Application.persistentDataPath + "/", shortKey);
			}

		}
		

        public static void OnDownloadFinished(TextureWrapper wrapper, Texture2D t)
        {
            // Releases any earlier texture in the wrapper first, so a reload replaces it instead
            // of leaving it alive.
            UnloadTexture(wrapper);
			wrapper.texture = t;

            // The callback runs at most once per load because it is cleared after firing. It also
            // fires with null when the load failed.
            if (wrapper.callback  != null)
            {
				wrapper.callback(t);
                wrapper.callback = null;
            }

            // count towards total texture memory
            if (t != null)
            {
                // Wrap mode and memory accounting are applied only after the callback has run.
                t.wrapMode = TextureWrapMode.Clamp;
                textureMemory += wrapper.size;
                CheckTextureMemory();
            }

            wrapper.isPending = false;
        }

        public static void CheckTextureMemory()
        {
            // Eviction happens only above the cap. It unloads and drops every wrapper whose
            // referenceCount is 0 or less, then rebuilds the total from the survivors. If 40 MB of
            // a 70 MB total belongs to unreferenced wrappers, 30 MB remain.
            if (textureMemory > Instance.MaxTextureMemory)
            {
                int totalSize = 0;
                Dictionary<string, TextureWrapper> newDictionary = new Dictionary<string, TextureWrapper>();

                foreach (KeyValuePair<string, TextureWrapper> entry in textureDict)
                {
                    if (entry.Value.referenceCount <= 0)
                    {
                        UnloadTexture(entry.Value);
                    }
                    else
                    {
                        newDictionary.Add(entry.Key, entry.Value);
                        totalSize += entry.Value.size;
                    }

                }
                
                textureDict = newDictionary;
                textureMemory = totalSize;

                // Referenced textures are never evicted, so the total can stay above the cap; that
                // case is only logged.
                if (textureMemory > Instance.MaxTextureMemory)
                {
                    Debug.LogWarning("WARNING: unable to free texture memory below MaxTextureMemory");
                }
            }
        }

        public static void DeleteLocalCache(string path)
        {
            // path is relative to persistentDataPath, like texture keys.
            path = Application.persistentDataPath + "/" + path;
            if(File.Exists(path))
            {
                File.Delete(path);
            }
            else
            {
                Debug.LogWarning("not file to delete at " + path);
            }
        }

        public static Coroutine LoadAsset<T, U>(int assetID, Action<T> callback = null) where T : UnityEngine.Object where U : LoadOperation<T>, new()
		{
			// Runs on Instance, so the load stops if that component's GameObject is deactivated or
			// destroyed.
			return Instance.StartCoroutine(Instance.LoadAssetBundle<T, U>(assetID, callback));
		}

		private IEnumerator LoadAssetBundle<T, U>(int assetID, Action<T> callback = null) where T : UnityEngine.Object where U : LoadOperation<T>, new()
		{
            // Waits a frame at a time for Unity's cache and logs an error on every waiting frame.
            while (!Caching.ready)
            {
                Debug.LogError("Caching not ready yet! Wait to download : " + assetID);
                yield return null;
            }

            LoadOperation<T> request = AssetBundleManager.Instance.LoadAssetAsync<T, U>(assetID);

            // A null request ends the coroutine without calling the callback.
            if (request == null)
            {
                yield break;
            }

            yield return request;
            if (callback != null)
            {
                // The callback receives request.Asset even when it is null.
                T asset = request.Asset;
                callback(asset);
            }

            if(mUnloadBundle && request.Asset != null)
            {
                AssetBundleManager.Instance.UnloadAssetBundle(request.GetAssetBundleName(), request.GetAssetBundleDependencies(), false, 1);
            }
        }


        static void Download(string remoteUrl, NetworkTaskManager.NetworkTaskCallback callBack, int retryTimes = 0)
        {
            Engine.networkTask.addDownload(remoteUrl, callBack,retryTimes,"",0f, 15f, false, "./Logs/","downloadTask.txt");
        }

        private static string ToLocalPath(string oriPath)
        {
            // Project-relative Resources folder path, not the runtime persistent one.
            return "./Assets/Resources/Data/" + oriPath;
        }

        public static string ToRemotePath(string oriPath)
        {
            return REMOTE_URL + oriPath;
        }

        public static string ToSavedPath(string oriPath)
        {
            // Gives a file URI for a path under persistentDataPath; ToRemotePath gives the remote
            // URL instead.
            return FILE + LOCAL_PATH + oriPath;
        }

        /// <summary>
        /// Determines whether this texture has been loaded or is still pending.
        /// </summary>
        /// <returns><c>true</c> if this instance is texture loaded the specified key; otherwise, <c>false</c>.</returns>
        /// <param name="key">Key.</param>
        public static bool IsTextureLoaded(string key)
        {
            TextureWrapper wrapper = null;

            // True for a registered, non-pending wrapper, whether or not its texture is null.
            textureDict.TryGetValue(key, out wrapper);

            return (wrapper != null && !wrapper.isPending);
        }

        public static TextureWrapper GetTexture(string key, DownloadType downloadType)
        {
            TextureWrapper wrapper = null;

            // Registers a new wrapper without starting a load. The first caller's downloadType
            // sticks for that key, and later calls with another type get the existing wrapper.
            if (!textureDict.TryGetValue(key, out wrapper))
            {
                wrapper = new TextureWrapper(key, downloadType);
                textureDict.Add(key, wrapper);
            }

            return wrapper;
        }

        // remove dictionary entry and unload texture
        public static void RemoveTexture(string key)
        {
            TextureWrapper wrapper;
            if (textureDict.TryGetValue(key, out wrapper))
            {
                UnloadTexture(wrapper);
                textureDict.Remove(wrapper.key);
            }
        }

        private static void UnloadTexture(TextureWrapper textureWrapper)
        {
            if (textureWrapper == null)
            {
                return;
            }

            if (textureWrapper.texture != null)
            {
                // Only File and ServerRender textures are created here by LoadImage, so only they
                // are destroyed. Resources textures are just dereferenced.
                if (textureWrapper.source == DownloadType.File || textureWrapper.source == DownloadType.ServerRender)
                {
                    Destroy(textureWrapper.texture);
                }
                textureWrapper.texture = null;
            }
            
        }

	public static string ConvertHTTPToLocal(string url)
	{
		int index = url.IndexOf (".jpg?");
        if (index > -1) {
            url = url.Substring (0, index + 4);
        }
		if (url.StartsWith("https://"))
		{
			return kWebCache + url.Replace("https://", string.Empty);
		}
		return kWebCache + url.Replace("http://", string.Empty);
	}

        public void SetWWWTextureTimeout()
        {
            // Reads NETWORKTASK_WWWTEXTURE_TIMEOUT from config and keeps the current value as the
            // default.
            wwwTextureTimeout = Util.GetInt(Engine.GameData.config, "NETWORKTASK_WWWTEXTURE_TIMEOUT", wwwTextureTimeout);
        }

        static List<Material> currentStandardMaterials = new List<Material>();
        /// <summary>
        /// Standard shader properties copied by name from an old material to its replacement.
        /// </summary>
        static string[] currentTextureKeywords = new[] { "_MainTex",
             "_SpecGlossMap",
             "_BumpMap",
         "_ParallaxMap",
             "_OcclusionMap",
             "_EmissionMap",
             "_DetailMask",
             "_DetailAlbedoMap",
         "_DetailNormalMap"  };
        static string[] currentFloatKeywords = new[] {"_Cutoff",
             "_Glossiness",
             "_BumpScale",
         "_Parallax",
             "_OcclusionStrength",
             "_DetailNormalMapScale",
             "_Mode",
             "_UVSec",
             "_SrcBlend",
             "_DstBlend",
             "_ZWrite"};
        static string[] currentColorKeywords = new[] { "_Color",
             "_SpecColor",
             "_EmissionColor"};

        /// <summary>
        /// Makes FixMaterial rebuild every renderer's material regardless of the property check.
        /// </summary>
        public static bool forceFixMaterial = false;

        private void GetCurrentMaterials()
        {
            currentStandardMaterials.Add(Resources.Load<Material>("World/Materials/opaque"));
            currentStandardMaterials.Add(Resources.Load<Material>("World/Materials/cutout"));
            currentStandardMaterials.Add(Resources.Load<Material>("World/Materials/fade"));
            currentStandardMaterials.Add(Resources.Load<Material>("World/Materials/transparent"));

        }

        public static void FixMaterial(GameObject obj)
        {
            MeshRenderer[] renderers = obj.GetComponentsInChildren<MeshRenderer>();
            if (renderers != null && renderers.Length > 0)
            {
                foreach (MeshRenderer mr in renderers)
                {
                    // Renderer.material returns the renderer's own instance, so the edits below do
                    // not touch a shared material asset.
                    Material tmpMaterial = mr.material;

                    //If it's a Standard Shader, we can return because we assume it's fine

					if (currentStandardMaterials[0].HasProperty("_GlossyReflections") && !tmpMaterial.HasProperty("_GlossyReflections") || forceFixMaterial)
					{
						// Reached when the template has _GlossyReflections and this material lacks
						// it, or whenever forceFixMaterial is set, since && binds before ||. The
						// shader is switched before _Mode is read.
						tmpMaterial.shader = currentStandardMaterials[0].shader;

						int materialStandardMode = (int)tmpMaterial.GetFloat("_Mode");

						// _Mode picks the template: 0 opaque, 1 cutout, 2 fade, 3 transparent,
						// following the load order in GetCurrentMaterials. A larger value or a
						// template that failed to load only logs a warning.
						if (materialStandardMode >= currentStandardMaterials.Count || currentStandardMaterials[materialStandardMode] == null)
						{
							Debug.LogWarning("Missing material for standard shader mode : " + materialStandardMode);
						}
						else
						{
							Material newMaterial = new Material(currentStandardMaterials[materialStandardMode]);
							tmpMaterial.shader = newMaterial.shader;

							//This is a weird issue, but Copy Properties from Material does not grab the floats and colors correctly
							//So we grab them individually here
							if (materialStandardMode != 3 && materialStandardMode != 2)
							{
								newMaterial.CopyPropertiesFromMaterial(tmpMaterial);
							}
							else
							{

								// Fade and transparent templates get floats and colors copied one
								// by one, and _Glossiness is also written to _GlossMapScale.
								foreach (string str in currentFloatKeywords)
								{
									if (str == "_Glossiness")
									{
										newMaterial.SetFloat("_GlossMapScale", tmpMaterial.GetFloat(str));
									}

									newMaterial.SetFloat(str, tmpMaterial.GetFloat(str));
								}

								foreach (string str in currentColorKeywords)
								{
									newMaterial.SetColor(str, tmpMaterial.GetColor(str));
								}
							}
							//Copy textures, we do this manually because for some reason CopyPropertiesFromMaterial wont copy textures over
							foreach (string str in currentTextureKeywords)
							{
								// For every mode, each texture slot's keyword is enabled and its
								// texture copied, null included.
								newMaterial.EnableKeyword(str);
								newMaterial.SetTexture(str, tmpMaterial.GetTexture(str));
							}

							Debug.Log("material: " + tmpMaterial.name + " fixed!");
							mr.material = null;

							//Set the material again, this is necessary to refresh the Editor Inspector
							mr.material = newMaterial;
						}
                    }


                }
            }
        }

    }
}
