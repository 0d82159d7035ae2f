/*
 * Static calls for social features: listing friends, following and favoriting users, reading
 * inventories, and refreshing the friend list from a Facebook token. Each method packs its
 * arguments into a dictionary and serializes it with MiniJSON. It wraps the caller's
 * WebResponseData callback with WebResponseData.WebResponseCallback and passes that one wrapper as
 * both the success and the failure handler. All methods except UpdateFriends use CallWebService
 * with true as the last argument.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using MiniJSON;
using com.dalvalin.space.WebData;

namespace com.dalvalin.space {
	public static class SocialServices
    {
		/// <summary>
		/// All four sort and paging values are always sent, including the defaults. For example,
		/// the body is {"sort":s,"order":o,"offset":0,"limit":0} when offset and limit are left
		/// out.
		/// </summary>
		public static void FetchFriends(string sort, string order, int offset = 0, int limit = 0, Action<WebResponseData> callback = null) {
			var dict = new Dictionary<string, object>();
			dict.Add("sort", sort);
			dict.Add("order", order);
			dict.Add("offset", offset);
			dict.Add("limit", limit);
			
			string json = Json.Serialize(dict);
			
			Action<string> webResponseDataCallback = WebResponseData.WebResponseCallback(callback);
			
			WebServiceManager.CallWebService("social/friends", json, webResponseDataCallback, webResponseDataCallback, true);
		}
		
		/// <summary>
		/// Follow, UnFollow, Favorite and UnFavorite send the same body shape, {"target": id], and
		/// differ only in the endpoint path.
		/// </summary>
		public static void Follow(int id, Action<WebResponseData> callback = null) {
			var dict = new Dictionary<string, object>();
			dict.Add("target", id);
			
			string json = Json.Serialize(dict);
			
			Action<string> webResponseDataCallback = WebResponseData.WebResponseCallback(callback);
			
			WebServiceManager.CallWebService("social/follow", json, webResponseDataCallback, webResponseDataCallback, true);
		}
		
		public static void UnFollow(int id, Action<WebResponseData> callback = null) {
			var dict = new Dictionary<string, object>();
			dict.Add("target", id);
			
			string json = Json.Serialize(dict);
			
			Action<string> webResponseDataCallback = WebResponseData.WebResponseCallback(callback);
			
			WebServiceManager.CallWebService("social/unfollow", json, webResponseDataCallback, webResponseDataCallback, true);
		}
		
		public static void Favorite(int id, Action<WebResponseData> callback = null) {
			var dict = new Dictionary<string, object>();
			dict.Add("target", id);
			
			string json = Json.Serialize(dict);
			
			Action<string> webResponseDataCallback = WebResponseData.WebResponseCallback(callback);
			
			WebServiceManager.CallWebService("social/favorite", json, webResponseDataCallback, webResponseDataCallback, true);
		}
		
		public static void UnFavorite(int id, Action<WebResponseData> callback = null) {
			var dict = new Dictionary<string, object>();
			dict.Add("target", id);
			
			string json = Json.Serialize(dict);
			
			Action<string> webResponseDataCallback = WebResponseData.WebResponseCallback(callback);
			
			WebServiceManager.CallWebService("social/unfavorite", json, webResponseDataCallback, webResponseDataCallback, true);
		}
		
		/// <summary>
		/// Wraps the id in a one-element list, so the server always receives userIds as an array.
		/// For example, 42 becomes {"userIds":[42]}.
		/// </summary>
		public static void FetchInventory(int userId, Action<WebResponseData> callback) {
			FetchInventory(new List<int> { userId }, callback);
		}
		
		/// <summary>
		/// Unlike the methods above, the callback here has no default and must be supplied.
		/// </summary>
		public static void FetchInventory(List<int> userIds, Action<WebResponseData> callback) {
			var dict = new Dictionary<string, object>();
			dict.Add("userIds", userIds);
			
			string json = Json.Serialize(dict);
			
			Action<string> webResponseDataCallback = WebResponseData.WebResponseCallback(callback);
			
			WebServiceManager.CallWebService("social/inventory", json, webResponseDataCallback, webResponseDataCallback, true);
		}

		public static void UpdateFriends(string token, Action<WebResponseData> callback) {
			var dict = new Dictionary<string, object>();
			
			dict.Add("facebook_token", token);

			string json = Json.Serialize(dict);
			
			Action<string> webResponseDataCallback = WebResponseData.WebResponseCallback(callback);
			// This method uses Fetch instead of CallWebService, still with the same wrapper for
			// success and failure.
			WebServiceManager.Fetch("social/update-friends", json, webResponseDataCallback, webResponseDataCallback);
		}

   }

}
