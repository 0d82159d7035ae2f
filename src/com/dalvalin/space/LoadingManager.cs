using System.Collections.Generic;
using System.IO;
using MovementEffects;
using UnityEngine;

namespace com.dalvalin.space
{
    /// <summary>
    /// Takes the engine from LOADING to GAME. It logs in, loads the game data into Engine.GameData
    /// with the player's data from the login, and moves the engine to PROCESSING, where the
    /// gameplay managers register their loadables. Once every loadable is loaded it moves the engine
    /// to GAME, which destroys this component: a null Instance means loading is over.
    /// </summary>
    public class LoadingManager : MonoBehaviour
    {
        public static LoadingManager Instance;

        List<ILoadable> loadables = new List<ILoadable>();
        UserData userData;

        void Awake()
        {
            Instance = this;
            CSTime.Initialize();
        }

        void OnDestroy()
        {
            EventManager.RemoveListener(GameEvent.OnLogin, HandleOnLogin);
            Instance = null;
        }

        void Update()
        {
            if (Engine.CurrentProcessingMode == Engine.ProcessingMode.PROCESSING && loadables.TrueForAll(loadable => loadable.IsLoaded))
            {
                Engine.ProgressToNextMode();
            }
        }

        /// <summary>
        /// Loads the game once the storage permission is granted. Otherwise the permission is
        /// asked for, and PermissionManager calls LoadGame when the player has answered.
        /// </summary>
        public void StartLoading()
        {
            if (Engine.device.HasEnoughPermissions())
            {
                LoadGame();
            }
            else
            {
                Engine.device.RequestPermissions(PermissionManager.permissionRequestAtLoadCode);
            }
        }

        public void LoadGame()
        {
            EventManager.AddListener(GameEvent.OnLogin, HandleOnLogin);
            WebServiceManager.Login();
        }

        void HandleOnLogin(object o)
        {
            EventManager.RemoveListener(GameEvent.OnLogin, HandleOnLogin);
            WebResponseData response = o as WebResponseData;
            if (response == null || !response.success)
            {
                RetryLoading("Could not log in. Press continue to retry.");
                return;
            }

            userData = new UserData(response.data);
            PixlogManager.Instance.SetUserID(userData.user_id.ToString());
            // This triggers lookup and merging by campaigns or additional identification
            KochavaManager.Instance.LinkEvent(PixlogManager.Instance.GetUserID(), PlayerPrefs.GetString("FacebookID"));
            GamedataManager.Instance.Load(HandleOnGamedataRecieved, RetryLoading);
        }

        void HandleOnGamedataRecieved(string json)
        {
            GameDataBlob blob = new GameDataBlob();
            // Set before parsing, because SeriesData reads Engine.GameData while the blob is parsed.
            Engine.GameData = blob;
            blob.DeserializeBlob(json);
            // Text that is not game data leaves the blob empty, and the blob's error popup restarts
            // the engine.
            if (blob.storeDatas == null)
            {
                return;
            }

            blob.userData = userData;
            Engine.ProgressToNextMode();
        }

        void RetryLoading(string message)
        {
            PopupManager.Instance.Message("CONNECTION ERROR", string.Empty, message, LoadGame);
        }

        public void RegisterLoadable(ILoadable loadable)
        {
            loadables.Add(loadable);
        }

        /// <summary>
        /// A quarter once logged in, half once the game data is loaded, and the rest in step with
        /// the loadables.
        /// </summary>
        public float CalculateProgress()
        {
            if (Engine.CurrentProcessingMode == Engine.ProcessingMode.LOADING)
            {
                return userData == null ? 0f : 0.25f;
            }
            int loaded = loadables.FindAll(loadable => loadable.IsLoaded).Count;
            return 0.5f + 0.5f * loaded / Mathf.Max(1, loadables.Count);
        }

        public string GetLoadingProgressInfo()
        {
            if (Engine.CurrentProcessingMode != Engine.ProcessingMode.LOADING)
            {
                return "Loading your designs...";
            }
            return userData == null ? "Connecting..." : "Loading game data...";
        }

        #region Demo data

        public IEnumerator<float> DownloadData(string file, string folder)
        {
            return Download(file, folder, false);
        }

        public IEnumerator<float> DownloadBinaryData(string file, string folder)
        {
            return Download(file, folder, true);
        }

        /// <summary>
        /// Fetches folder/file from the asset host into persistentDataPath/Data/file.
        /// </summary>
        IEnumerator<float> Download(string file, string folder, bool binary)
        {
            WWW www = new WWW(Constants.ASSET_URL + folder + "/" + file);
            yield return Timing.WaitUntilTrue(() => www.isDone);
            if (!string.IsNullOrEmpty(www.error))
            {
                Debug.LogError("[LoadingManager] Download of " + www.url + " failed: " + www.error);
                yield break;
            }

            string path = Application.persistentDataPath + "/Data/" + file;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            if (binary)
            {
                File.WriteAllBytes(path, www.bytes);
            }
            else
            {
                File.WriteAllText(path, www.text);
            }
            Debug.Log("[LoadingManager] Downloaded " + path);
        }

        #endregion
    }
}
