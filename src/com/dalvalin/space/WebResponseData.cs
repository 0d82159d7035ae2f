using System;
using System.Collections.Generic;

namespace com.dalvalin.space
{
    /// <summary>
    /// A server reply: {"success": bool, "data": {...}}. Text that is not a JSON object, such as
    /// a transport error, reads as unsuccessful with null data.
    /// </summary>
    public class WebResponseData
    {
        public bool success;
        public Dictionary<string, object> data;
        public string originaljson;

        public WebResponseData(string json)
        {
            originaljson = json;
            var reply = string.IsNullOrEmpty(json) ? null : MiniJSON.Json.Deserialize(json) as Dictionary<string, object>;
            if (reply == null)
            {
                return;
            }
            success = Util.GetBool(reply, "success");
            data = Util.GetDict(reply, "data");
        }

        /// <summary>
        /// Wraps a callback for the string-based web calls. A null callback gives a no-op.
        /// </summary>
        public static Action<string> WebResponseCallback(Action<WebResponseData> callback)
        {
            return delegate(string json)
            {
                if (callback != null)
                {
                    callback(new WebResponseData(json));
                }
            };
        }
    }
}
