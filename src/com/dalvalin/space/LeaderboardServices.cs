/*
 * Static helpers that start leaderboard and top-design requests through WebServiceManager.Fetch.
 * Each request either has no body or has a small JSON body that MiniJSON builds from a dictionary.
 * Every method returns at once, and results reach the caller only through the optional
 * WebResponseData callback.
 */
using System;
using System.Collections.Generic;
using com.dalvalin.space.WebData;
using MiniJSON;
using UnityEngine;

namespace com.dalvalin.space
{
	public class LeaderboardServices : MonoBehaviour
	{
		/// <summary>
		/// Sends the challenge id as {"challengeId": id} to the same endpoint that the
		/// parameterless overload calls without a body.
		/// </summary>
		public static void FetchTopDesigns (int id, Action<WebResponseData> callback = null)
		{
			var dict = new Dictionary<string, object> ();
			dict.Add ("challengeId", id);

			string json = Json.Serialize (dict);
			WebServiceManager.Fetch ("TopDesigns", json, callback);
		}

		public static void FetchTopDesigns (Action<WebResponseData> callback = null)
		{
			WebServiceManager.Fetch("TopDesigns", callback);
		}

		public static void FetchTopDesignValues (Action<WebResponseData> callback = null)
		{
			WebServiceManager.Fetch("TopDesignValues", callback);
		}

		public static void FetchTopStarScores (Action<WebResponseData> callback = null)
		{
			WebServiceManager.Fetch("TopStarScores", callback);
		}

		public static void FetchLeaderboard(string  endPoint, Action<WebResponseData> callback = null)
		{
			WebServiceManager.Fetch(endPoint, callback);
		}

		public static void FetchLeaderboards(Action<WebResponseData> callback = null)
		{

			var dict = new Dictionary<string, object>();
			// The flag is always true here, and callers have no parameter to change it.
			dict.Add("include_facebook_friends", true);

			string json = Json.Serialize(dict);

			WebServiceManager.Fetch("Leaderboards", json, callback);
		}
	}
}
