using System;
using System.Collections.Generic;

namespace com.dalvalin.space
{
    public static class ChallengeServices
    {
        /// <summary>
        /// Asks for a user's entries in the given challenges. The reply's data.entries holds one
        /// EntryData per entry found. The callback receives both success and failure.
        /// </summary>
        public static void GetChallengeEntryDetails(List<com.dalvalin.space.WebData.ChallengeData> challenges, int userId, Action<string> callback)
        {
            var dict = new Dictionary<string, object>();
            dict.Add("challenges", challenges);
            dict.Add("user_id", userId);

            string json = MiniJSON.Json.Serialize(dict);
            WebServiceManager.CallWebService("GetChallengeEntryDetails", json, callback, callback);
        }
    }
}
