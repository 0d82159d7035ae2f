using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;
using MiniJSON;

namespace com.dalvalin.space
{
    /// <summary>
    /// The game's calls to its backend. Each goes through NetworkTaskManager to
    /// BackendUrl.Urls[Backend] + endpoint, with a body as a POST and without one as a GET, and
    /// carries the session token that Login received. Success hands the callback the reply text;
    /// failure hands the fail callback the error reply, or the error text when there is none.
    /// </summary>
    public class WebServiceManager : MonoBehaviour
    {
        public static WebServiceManager mInstance;
        public static string facebookLoginToken;

        const string SessionHeader = "X-Session-Token";
        /// <summary>
        /// Reads may be sent again; a call that changes the player's data is not, unless the
        /// server answers 503.
        /// </summary>
        const int FetchRetryTimes = 3;

        static string sessionToken;
        static bool connectionHandled;

        public static GameConstants.Backend Backend
        {
            get { return (GameConstants.Backend)PlayerPrefs.GetInt("backend"); }
        }

        public static int UserId
        {
            get { return PlayerPrefs.GetInt(GameConstants.PlayerPrefKeys.UserId); }
        }

        void Awake()
        {
            mInstance = this;
        }

        public void SetBackendIndex(int index)
        {
            PlayerPrefs.SetInt("backend", index);
        }

        public static void Login()
        {
            Login(null);
        }

        /// <summary>
        /// Sends the stored user id, the device id and the Facebook token when there is one. A
        /// successful reply's user id and session token are kept. OnLogin is raised with the reply
        /// either way, then the callback runs.
        /// </summary>
        public static void Login(Action callback)
        {
            var dict = new Dictionary<string, object>();
            dict.Add("user_id", UserId);
            dict.Add("device_id", SystemInfo.deviceUniqueIdentifier);
            if (!string.IsNullOrEmpty(facebookLoginToken))
            {
                dict.Add("facebook_token", facebookLoginToken);
            }

            Action<string> loginCallback = delegate(string json)
            {
                WebResponseData response = new WebResponseData(json);
                if (response.success)
                {
                    PlayerPrefs.SetInt(GameConstants.PlayerPrefKeys.UserId, Util.GetInt(response.data, "user_id"));
                    sessionToken = Util.GetString(response.data, "session_token");
                }
                EventManager.Invoke(GameEvent.OnLogin, response);
                callback.SafeInvoke();
            };
            Send("login", Json.Serialize(dict), loginCallback, loginCallback, false, FetchRetryTimes);
        }

        /// <summary>
        /// A critical call is not retried after a timeout or a 500.
        /// </summary>
        public static void CallWebService(string endpoint, string json, Action<string> callback, Action<string> failCallback, bool critical = false)
        {
            Send(endpoint, json, callback, failCallback, critical, 0);
        }

        public static void Fetch(string endpoint, Action<string> callback, Action<string> failCallback)
        {
            Fetch(endpoint, null, callback, failCallback);
        }

        public static void Fetch(string endpoint, string json, Action<string> callback, Action<string> failCallback)
        {
            Send(endpoint, json, callback, failCallback, false, FetchRetryTimes);
        }

        public static void Fetch(string endpoint, Action<WebResponseData> callback)
        {
            Fetch(endpoint, null, callback);
        }

        /// <summary>
        /// The callback receives the reply on success and on failure.
        /// </summary>
        public static void Fetch(string endpoint, string json, Action<WebResponseData> callback)
        {
            Action<string> webResponseDataCallback = WebResponseData.WebResponseCallback(callback);
            Fetch(endpoint, json, webResponseDataCallback, webResponseDataCallback);
        }

        public static void UploadImage(string endpoint, byte[] data, Action<WebResponseData> callback, bool critical)
        {
            Action<string> webResponseDataCallback = WebResponseData.WebResponseCallback(callback);
            Send(endpoint, data, "image/jpeg", webResponseDataCallback, webResponseDataCallback, critical, 0);
        }

        static void Send(string endpoint, string json, Action<string> callback, Action<string> failCallback, bool critical, int retryTimes)
        {
            byte[] body = string.IsNullOrEmpty(json) ? null : Encoding.UTF8.GetBytes(json);
            Send(endpoint, body, "application/json", callback, failCallback, critical, retryTimes);
        }

        static void Send(string endpoint, byte[] body, string contentType, Action<string> callback, Action<string> failCallback, bool critical, int retryTimes)
        {
            var headers = new Dictionary<string, string>();
            if (body != null)
            {
                headers.Add("Content-Type", contentType);
            }
            if (!string.IsNullOrEmpty(sessionToken))
            {
                headers.Add(SessionHeader, sessionToken);
            }

            NetworkTaskManager.NetworkTaskCallback taskCallback = delegate(NetworkTaskManager.NetworkTask task)
            {
                if (task.condition == NetworkTaskCondition.Succeed)
                {
                    if (callback != null)
                    {
                        callback(task.text);
                    }
                }
                else if (failCallback != null)
                {
                    // A timed-out task has neither a reply nor an error text.
                    failCallback(!string.IsNullOrEmpty(task.text) ? task.text : task.errorText ?? task.condition.ToString());
                }
            };
            string url = GameConstants.BackendUrl.Urls[(int)Backend] + endpoint;
            Engine.networkTask.addGet(url, taskCallback, body, headers, retryTimes).critical = critical;
        }

        public static bool CheckConnectionAvailable()
        {
            return Application.internetReachability != NetworkReachability.NotReachable;
        }

        /// <summary>
        /// NetworkTaskManager calls this every frame while the connection is lost; the popup opens
        /// once, until ConnectionIssuePopup sees the connection back and resets the flag.
        /// </summary>
        public static void HandleConnectionLost()
        {
            if (connectionHandled)
            {
                return;
            }
            connectionHandled = true;
            PopupManager.Instance.QueuePopup("ConnectionIssuePopup");
        }

        public static void ResetConnectionHandled()
        {
            connectionHandled = false;
        }
    }
}
