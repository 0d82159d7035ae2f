using UnityEngine;
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Collections;
using MiniJSON;
using MovementEffects;

namespace com.dalvalin.space
{

    public class GamedataManager : MonoBehaviour
    {
        #region Singleton

        public static GamedataManager Instance;

        #endregion

        public event Action<string> OnGamedataRecieved;
        public event Action<string> OnGamedataFailed;

        private void Awake()
        {
            if (Instance != null)
            {
                Debug.LogError("DUPLICATE GamedataManager ERROR");
                return;
            }

            Instance = this;

            Timing.RunCoroutine(CheckTime(), "GamedataCheckTime");
        }
       
        #region Check for Update

        public DateTime lastCheckTime = CSTime.DateTimeNow;
        public string serverMD5;
        public bool needUpdateData = false;

        private IEnumerator<float> CheckTime()
        {
            while(true)
            {
                CheckNewData();
                if(needUpdateData)
                {
                    ShowRestartPopup();
                }
                yield return Timing.WaitForSeconds(1f);
            }
        }

        public void CheckNewData(bool forceCheck = false)
        {
            #if UNITY_EDITOR
            if (EditorGame.IsEditorMode)
            {
                return;
            }
            #endif
            if(serverMD5 == null)
            {
                return;
            }
            bool rtn = forceCheck || lastCheckTime.DayOfYear != CSTime.DateTimeNow.DayOfYear;
            rtn = rtn || lastCheckTime.AddHours(1) <= CSTime.DateTimeNow;
            if (rtn)
            {
                lastCheckTime = CSTime.DateTimeNow;
                Debug.Log("check game data! " + lastCheckTime);
                GetServerMD5(CompareServerMD5Callback, null);
            }
        }

        #endregion


        public void Load(Action<string> OnRecieved, Action<string> OnFailed = null)
        {
            this.OnGamedataRecieved = OnRecieved;
            this.OnGamedataFailed = OnFailed;
            GetServerMD5(ServerMD5Callback, ServerMD5FailCallback);
        }

#region backup gamedata
        private void HandleOnGamedataRecieved(string gamedata)
        {
            if(OnGamedataRecieved != null)
            { 
                OnGamedataRecieved(gamedata);
            }
            OnGamedataRecieved = null;
        }

        private void HandleOnGamedataFailed(string message)
        {
            if(OnGamedataFailed != null)
            {
                OnGamedataFailed(message);
            }
            OnGamedataFailed = null;
        }

        private string GetZipFilePath(string md5)
        {
            string path = Application.persistentDataPath + "/gamedata/" + md5 + ".zip";
            return path;
        }
        
        private string GetZipDirectoryPath()
        {
            string path = Application.persistentDataPath + "/gamedata/";
            return path;
        }

        private string GetZipServerPath(string md5) {
            return "https://cdn.gamedata.example/" + md5 + ".zip";
        }

        private bool TryGetLocalGamedata(string md5, out string unzipped)
        {
            string path = GetZipFilePath(md5);
            unzipped = null;
            if (!File.Exists(path))
            {
                unzipped = string.Empty;
                return false;
            }
            byte[] file = File.ReadAllBytes(path);
            unzipped = Unzip(file, "gamedata.json");
            if(string.IsNullOrEmpty(unzipped))
            {
              return false;
            }
            string localMd5 = CalculateMD5Hash(unzipped);
            Debug.Log("server md5: " + md5 + ", calculated md5: " + localMd5);
            return md5 == localMd5;
        }

        public string CalculateMD5Hash(string input)
        {
            return CalculateMD5Hash(Encoding.UTF8.GetBytes(input));
        }

        public string CalculateMD5Hash(byte[] inputBytes)
        {
            MD5 md5 = MD5.Create();
            byte[] hash = md5.ComputeHash(inputBytes);
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                sb.Append(hash[i].ToString("X2").ToLower());
            }
            return sb.ToString();
        }

        public string Unzip(byte[] input, string file)
        {
            int zipsize = 0;
            try 
            {
                byte[] org = null;
                lzip.entry2Buffer(ref zipsize, null, file, ref org, input);
                
                if(org == null) {
                    return null;
                }
                
                StreamReader reader = new StreamReader(new MemoryStream(org));
                string output = reader.ReadToEnd();
                
                return output;
            }
            catch(Exception ex) {
                HandleOnGamedataFailed(ex.Message);
                ex.Data["Custom"] = "ZIPSIZE: " + zipsize;
                throw ex;
            }
        }
        
        public void GetServerMD5(Action<string> OnSuccess, Action<string> OnFail) {
            WebServiceManager.Fetch("gamedata/md5", OnSuccess, OnFail);
        }

        private void ServerMD5Callback(string response)
        {
            var jsonObject = Json.Deserialize(response) as Dictionary<string, object>;
            serverMD5 = Util.GetString(jsonObject, "gameDataHash", string.Empty);
            if (serverMD5.Length > 0)
            {
                string localJson;
                if (TryGetLocalGamedata(serverMD5,out localJson))
                {
                    Debug.Log("Using gamedata from file.");
                    CleanUpAnyGamedata(serverMD5);
                    HandleOnGamedataRecieved(localJson);
                    
                }
                else if (localJson == null) {
                    CleanUpAnyGamedata();
                    HandleOnGamedataFailed("Press continue to retry.");
                }
                else
                {
                    CleanUpAnyGamedata();
                    GetServerGameDataZip(serverMD5);
                }
                lastCheckTime = CSTime.DateTimeNow;
            }
            else
            {
                HandleOnGamedataFailed("Failed to retrieve server MD5. " + response);
            }
        }

        private void ServerMD5FailCallback(string response)
        {
            HandleOnGamedataFailed("Failed to retrieve server MD5. " + response);
        }

        private void CompareServerMD5Callback(string response) {
            var jsonObject = Json.Deserialize(response) as Dictionary<string, object>;
            var md5 = Util.GetString(jsonObject, "gameDataHash", string.Empty);
            if(md5 != serverMD5)
            {
                needUpdateData = true;
                Debug.Log("MD5 changed!");
            }

            //tries to grab the server timestamp. It also updates CSTime if succesful.
            long serverTimestamp = Util.GetLong(jsonObject, "timestamp", 0);
            if (serverTimestamp > 0) { CSTime.ServerTimeRecieved(serverTimestamp); }

        }

        private void ShowRestartPopup()
        {
            if (ScreenManager.Instance.OpenScreen.name == "ChallengeFeedScreen") {
                needUpdateData = false;
                PopupManager.Instance.QueuePopup("NewUpdatePopup", popup => ((NewUpdatePopup)popup).SetPressedEvent(Engine.Reset));
                Timing.KillCoroutines("GamedataCheckTime");
                return;  
            }
        }

        private void CleanUpAnyGamedata(string ignoreThisHash = null)
        {
          if (!Directory.Exists(GetZipDirectoryPath()))
          {
            return;
          }
          string[] files = Directory.GetFiles(GetZipDirectoryPath());

          foreach (string file in files)
          {

            if (file.EndsWith(".zip"))
            {
                string[] sections = file.Split(new[] { "/", ".zip" }, StringSplitOptions.None);
                string fileHash = sections[sections.Length - 2];
                if (fileHash != ignoreThisHash)
                {
                    File.Delete(file);
                }
              
            }
          }
        }





#endregion


        public void GetServerGameDataZip(string md5)
        {
            StartCoroutine(_GetServerGameDataZip(md5));
        }

        IEnumerator _GetServerGameDataZip(string md5)
        {
            string url = GetZipServerPath(md5);

            WWW www = new WWW(url);
            yield return www;
            if (!string.IsNullOrEmpty(www.error))
            {
                HandleOnGamedataFailed(www.error);

                yield break;
            }

            byte[] file = www.bytes;
            www.Dispose();

            string path = GetZipFilePath(md5);

            if (File.Exists(path))
            {
              File.Delete(path);
            }

            if (!Directory.Exists(GetZipDirectoryPath()))
            {
              Directory.CreateDirectory(GetZipDirectoryPath());
            }

            File.WriteAllBytes(path, file);
            Debug.Log("zip written to "+ path);

            string gamedata =  Unzip(file, "gamedata.json");
            HandleOnGamedataRecieved(gamedata);
        }

        /// <summary>
        /// DEPRECATED
        /// This is a backup, it used to not return a MD5 hash in the same endpoint
        /// </summary>
        /// <param name="GetServerGamedataCallback">Get server gamedata callback.</param>
        /// <param name="GetServerGamedataFailCallback">Get server gamedata fail callback.</param>
        public void GetServerGamedata(Action<string> GetServerGamedataCallback, Action<string> GetServerGamedataFailCallback)
        {
            WebServiceManager.Fetch("gamedata", GetServerGamedataCallback, GetServerGamedataFailCallback);
        }


        void OnApplicationPause(bool pauseStatus)
        {
            if(!pauseStatus)
            {
                CheckNewData(true);
            }
        }
    }
}
