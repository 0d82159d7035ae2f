/*
 * Sends analytics events as GET requests to a pixel URL, with one coroutine per event. Instance
 * builds the object on first use and keeps it across scenes. The typed Log methods hand named
 * parameters to LogAction, through LogEvent with the action "Event" or directly with "Error".
 * LogAction adds the player's ids, the app version and a timestamp, then escapes everything into
 * the query. SetUserID has to run first for events to carry a user id, and LogDesignSessionStart
 * has to run before LogDesignSessionEnd for a meaningful duration.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace com.dalvalin.space
{
    /// <summary>
    /// The game's analytics. Each event goes to a pixel URL as a GET whose query holds the event's
    /// parameters and the player's ids. Instance creates the logger's object on first use.
    /// </summary>
    public class PixlogManager : MonoBehaviour
    {
        /// <summary>
        /// Used whenever LogAction gets no pixelUrl.
        /// </summary>
        const string DEFAULT_PIXEL_URL = "https://pixel.example/0s.gif";

        static PixlogManager instance;

        public static PixlogManager Instance
        {
            get
            {
                // Unity's overloaded == is also true after the object was destroyed, so a new
                // logger object is made then.
                if (instance == null)
                {
                    GameObject go = new GameObject("PixlogManager");
                    // Keeps the logger alive across scene loads.
                    DontDestroyOnLoad(go);
                    instance = go.AddComponent<PixlogManager>();
                }
                return instance;
            }
        }

        /// <summary>
        /// Set from outside; a null value is sent as an empty string.
        /// </summary>
        public string mKochavaDeviceID;

        string userId = string.Empty;

        /// <summary>
        /// Realtime seconds at the last design session start, read by LogDesignSessionEnd; zero
        /// until a start is logged.
        /// </summary>
        float designSessionStart;

        #region Ids

        /// <summary>
        /// The logged-in player's id, set at login; empty before.
        /// </summary>
        public string GetUserID()
        {
            return userId;
        }

        public void SetUserID(string id)
        {
            userId = id;
        }

        public string GetUnityID()
        {
            // Unity's per-device identifier, sent as unity_id with every event.
            return SystemInfo.deviceUniqueIdentifier;
        }

        /// <summary>
        /// No advertising service answers on this device, so there is no advertising id.
        /// </summary>
        public string GetAdId()
        {
            return string.Empty;
        }

        #endregion

        #region Events

        public void LogAction(string action, Dictionary<string, string> parameters, string pixelUrl = null)
        {
            // Copies the caller's dictionary, so the keys added below don't reach it.
            var query = new Dictionary<string, string>(parameters);
            // The fixed keys are written after the copy, so they overwrite any caller parameter
            // with the same name.
            query["action"] = action;
            query["user_id"] = GetUserID();
            query["unity_id"] = GetUnityID();
            query["ad_id"] = GetAdId();
            query["kochava_id"] = mKochavaDeviceID ?? string.Empty;
            query["version"] = Application.version;
            query["ts"] = CSTime.Now.ToString();

            var url = new StringBuilder(pixelUrl ?? DEFAULT_PIXEL_URL);
            // The first pair follows '?' and each later one '&', so two pairs give
            // base?k1=v1&k2=v2, with keys and values URL-escaped.
            char separator = '?';
            foreach (KeyValuePair<string, string> pair in query)
            {
                url.Append(separator).Append(WWW.EscapeURL(pair.Key)).Append('=').Append(WWW.EscapeURL(pair.Value));
                separator = '&';
            }
            // The request runs as a coroutine on this object, so LogAction returns before it
            // finishes.
            StartCoroutine(Send(url.ToString()));
        }

        IEnumerator Send(string url)
        {
            WWW www = new WWW(url);
            // Yielding the WWW resumes the coroutine once the request has completed.
            yield return www;
            if (!string.IsNullOrEmpty(www.error))
            {
                // A failure is only logged as a warning; the event is not sent again.
                Debug.LogWarning("[Pixlog] " + www.error + " " + url);
            }
            // Releases the request whether it succeeded or not.
            www.Dispose();
        }

        /// <summary>
        /// keysAndValues alternates key and value, so ("a", "1", "b", "2") gives a=1 and b=2; the
        /// count must be even, because with an odd count the last key reads past the array and
        /// throws.
        /// </summary>
        void LogEvent(string actionItem, params string[] keysAndValues)
        {
            var parameters = new Dictionary<string, string>();
            parameters["action_item"] = actionItem;
            for (int i = 0; i < keysAndValues.Length; i += 2)
            {
                // A repeated key keeps its last value, and a key named action_item replaces
                // actionItem.
                parameters[keysAndValues[i]] = keysAndValues[i + 1];
            }
            LogAction("Event", parameters);
        }

        public void LogActionItem(string actionItem)
        {
            LogEvent(actionItem);
        }

        public void LogIAPEvent(string iapEvent, string productId)
        {
            LogEvent(iapEvent, "product_id", productId);
        }

        /// <summary>
        /// For example LogError("UserTimeIsOff", "seconds", clockError), or an endpoint whose
        /// answer could not be handled with the type "NetworkTask".
        /// </summary>
        public void LogError(string error, string type, int value = 0)
        {
            var parameters = new Dictionary<string, string>();
            parameters["error"] = error;
            parameters["error_type"] = type;
            // Zero when the caller passes no value.
            parameters["value"] = value.ToString();
            LogAction("Error", parameters);
        }

        public void LogBrandClicked(int brandId)
        {
            LogEvent("brand_clicked", "brand_id", brandId.ToString());
        }

        public void LogItemClicked(int itemId, int brandId)
        {
            LogEvent("item_clicked", "item_id", itemId.ToString(), "brand_id", brandId.ToString());
        }

        public void LogChallengeButtonClickEvent(int challengeId, string button)
        {
            LogEvent("challenge_button_click", "challenge_id", challengeId.ToString(), "button", button);
        }

        public void LogShowEventPanel(int challengeId, bool canSubmit)
        {
            // bool.ToString sends True or False.
            LogEvent("show_event_panel", "challenge_id", challengeId.ToString(), "can_submit", canSubmit.ToString());
        }

        public void LogChallengeEnteredEvent(int challengeId)
        {
            LogEvent("challenge_entered", "challenge_id", challengeId.ToString());
        }

        /// <summary>
        /// Sent when the invite dialog opens (opened, no recipients yet) and again when it closes
        /// with the number of friends invited.
        /// </summary>
        public void LogInviteButtonPressedEvent(string sourceScreen, int recipients, bool opened)
        {
            // opened picks the action_item, and recipients is sent in both cases.
            LogEvent(opened ? "invite_opened" : "invite_sent", "source", sourceScreen, "recipients", recipients.ToString());
        }

        public void LogDesignSessionStart(int challengeId)
        {
            // realtimeSinceStartup ignores Time.timeScale, so paused or slowed play still counts
            // towards the session.
            designSessionStart = Time.realtimeSinceStartup;
            LogEvent("design_session_start", "challenge_id", challengeId.ToString());
        }

        /// <summary>
        /// Carries the seconds since the last session start.
        /// </summary>
        public void LogDesignSessionEnd(int challengeId)
        {
            // Truncated to whole seconds, so a start at 10.2 and an end at 75.9 give 65; without a
            // start the count runs from 0, the app's startup.
            int seconds = (int)(Time.realtimeSinceStartup - designSessionStart);
            LogEvent("design_session_end", "challenge_id", challengeId.ToString(), "seconds", seconds.ToString());
        }

        public void LogNUFStep(int step, string name)
        {
            LogEvent("nuf_step", "step", step.ToString(), "name", name);
        }

        public void LogUserProfilePanel()
        {
            LogEvent("user_profile_panel");
        }

        #endregion
    }
}
