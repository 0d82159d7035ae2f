/*
 * Static calls for the user's inbox that list, claim and delete messages. Each method builds an
 * endpoint path or a JSON body and hands it to WebServiceManager.CallWebService with false as the
 * last argument. It then logs the seconds since startup to CrashManager, after the request has
 * started rather than when it completes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using MiniJSON;
using com.dalvalin.space.WebData;

namespace com.dalvalin.space
{
    public static class MailServices
    {
        /// <summary>
        /// Gives the caller the raw response string and no failure callback, unlike the paged
        /// overload, which wraps the callback for WebResponseData.
        /// </summary>
        public static void GetUserInbox(Action<string> callback = null)
        {
            WebServiceManager.CallWebService("GetUserInbox", null, callback, null, false);
            CrashManager.Log("[MailServices] - GetUserInbox() Uptime:" + Time.realtimeSinceStartup + " seconds");
        }

        public static void GetUserInbox(int offset, int limit = 101, Action<WebResponseData> callback = null)
        {
            // Paging goes in the query string. For example, offset 20 with the default limit gives
            // GetUserInbox?offset=20&limit=101.
            string url = string.Format("GetUserInbox?offset={0}&limit={1}", offset, limit);

            WebServiceManager.CallWebService(url, null, WebResponseData.WebResponseCallback(callback), null, false);
            CrashManager.Log("[MailServices] - GetUserInbox() Uptime:" + Time.realtimeSinceStartup + " seconds");
        }

        public static void ClaimUserMessage(string message_id, Action<WebResponseData> callback = null)
        {
            var dict = new Dictionary<string, object>();
            dict.Add("message_id", message_id);

            string json = Json.Serialize(dict);

            // One wrapped callback is passed as both the success and the failure handler, so the
            // caller receives a WebResponseData on either outcome.
            Action<string> webResponseDataCallback = WebResponseData.WebResponseCallback(callback);

            WebServiceManager.CallWebService("ClaimUserMessage", json, webResponseDataCallback, webResponseDataCallback, false);
            CrashManager.Log("[MailServices] - ClaimUserMessage() Uptime:" + Time.realtimeSinceStartup + " seconds");
        }
        
        public static void DeleteMessage(string message_id, Action<WebResponseData> callback = null)
        {

            // The message id is appended to the path as a segment, and no JSON body is sent.
            WebServiceManager.CallWebService("DeleteUserMessage/" + message_id,
                null, WebResponseData.WebResponseCallback(callback), null, false);
            CrashManager.Log("[MailServices] - DeleteMessage() Uptime:" + Time.realtimeSinceStartup + " seconds");
        }

      
    }
}
