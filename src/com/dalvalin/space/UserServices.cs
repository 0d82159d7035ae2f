/*
 * Static calls for account, store, currency and quest requests, each serializing a dictionary with
 * MiniJSON and sending it through WebServiceManager. Purchase methods turn each reward of a
 * Transaction into a dictionary with TransactionUtilities.ToDict. They add the transaction's
 * challenge only when it is not null. Several methods pass one callback as both the success and
 * the failure handler, so it runs on either outcome with the raw response string.
 */
using System;
using UnityEngine;

namespace com.dalvalin.space {

	public static class UserServices {
		/// <summary>
		/// Passes the raw response string to the callback, and failCallback is optional.
		/// </summary>
		public static void User(Action<string> callback, Action<string> failCallback = null) {
			WebServiceManager.CallWebService("user", null, callback, failCallback);
		}

		public static void BuyStoreItem(StoreData storeData, Transaction transaction, Action<string> callback = null) {
			var rewards = new System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>>();
			foreach (var trans in transaction.rewards) {
				var reward = TransactionUtilities.ToDict(trans);
				reward["item_id"] = 0;
				rewards.Add(reward);
			}
			// The body holds only the store key and, when set, the challenge.
			var dict = new System.Collections.Generic.Dictionary<string, object>();
			dict.Add("storeKey", storeData.key);
			if (transaction.challenge != null) {
				dict.Add("challenge", transaction.challenge);
			}

			var json = MiniJSON.Json.Serialize(dict);
			WebServiceManager.CallWebService("BuyStoreItem", json, callback, callback, true);
		}

		public static void ConvertCurrency(Transaction transaction, Action<string> callback = null) {
			var rewards = new System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>>();
			foreach (var trans in transaction.rewards) {
				var reward = TransactionUtilities.ToDict(trans);
				// Item rewards keep their item_id, while every other currency type has item_id set
				// to 0.
				if(trans.type != CurrencyCode.Item) {
					reward["item_id"] = 0;
				}
				rewards.Add(reward);
			}
			var dict = new System.Collections.Generic.Dictionary<string, object>();
			dict.Add("transaction", rewards);
			if (transaction.challenge != null) {
				dict.Add("challenge", transaction.challenge);
			}

			var json = MiniJSON.Json.Serialize(dict);
			WebServiceManager.CallWebService("Convert", json, callback, callback, true);
		}

		/// <summary>
		/// Builds the same body as ConvertCurrency but posts it to the BuyItem endpoint.
		/// </summary>
		public static void TryPurchase(Transaction transaction, Action<string> callback = null) {
			var rewards = new System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>>();
			foreach (var trans in transaction.rewards) {
				var reward = TransactionUtilities.ToDict(trans);
				if(trans.type != CurrencyCode.Item) {
					reward["item_id"] = 0;
				}
				rewards.Add(reward);
			}
			var dict = new System.Collections.Generic.Dictionary<string, object>();
			dict.Add("transaction", rewards);
			if (transaction.challenge != null) {
				dict.Add("challenge", transaction.challenge);
			}
			var json = MiniJSON.Json.Serialize(dict);
			WebServiceManager.CallWebService("BuyItem", json, callback, callback, true);
		}

		/// <summary>
		/// Success goes through the WebResponseData wrapper, while failure receives the raw string.
		/// </summary>
		public static void SetProfileName(string newName, Action<WebResponseData> callback, Action<string> failCallback) {
			var dict = new System.Collections.Generic.Dictionary<string, object>();
			dict["name"] = newName;

			var json = MiniJSON.Json.Serialize(dict);
			Action<String> webResponseDataCallback = WebResponseData.WebResponseCallback(callback);
			WebServiceManager.CallWebService("SetProfileName", json, webResponseDataCallback, failCallback);
		}
		/// <summary>
		/// Single-quest form. For example, the body is {"key":"k","progress":3}.
		/// </summary>
		public static void SetQuestProgress(string key, int progress, Action<string> callback = null) {
			var dict = new System.Collections.Generic.Dictionary<string, object>();
			dict.Add("key", key);
			dict.Add("progress", progress);

			var json = MiniJSON.Json.Serialize(dict);
			WebServiceManager.CallWebService("SetQuestProgress", json, callback, callback);
		}
		/// <summary>
		/// Sends the whole QuestData list under "quests" to the same endpoint as the single-key
		/// form.
		/// </summary>
		public static void SetQuestProgress(System.Collections.Generic.List<QuestData> questList, Action<string> callback = null) {
			var dict = new System.Collections.Generic.Dictionary<string, object>();
			dict.Add("quests", questList);
			var json = MiniJSON.Json.Serialize(dict);
			WebServiceManager.CallWebService("SetQuestProgress", json, callback, callback);
		}
		public static void GetQuestProgress(Action<string> callback = null) {
			// The same callback handles both outcomes.
			WebServiceManager.Fetch("GetQuestProgress", callback, callback);
		}

		/// <summary>
		/// Sends the raw image bytes through UploadImage rather than as a JSON body.
		/// </summary>
		public static void SetUserPublicProfileImage(byte[] data, Action<WebResponseData> callback) {
			WebServiceManager.UploadImage("SetUserPublicProfileImage", data, callback, true);
		}

		/// <summary>
		/// The id becomes a path segment. For example, user 7 gives UserLookup/7.
		/// </summary>
		public static void UserLookup(int userId, Action<WebResponseData> callback)
		{
			Action<string> webResponseDataCallback = WebResponseData.WebResponseCallback(callback);
			WebServiceManager.Fetch("UserLookup/" + userId, webResponseDataCallback, webResponseDataCallback);
		}

		/// <summary>
		/// Sends {"user_id": id} through Fetch, with a JSON body, to a path ending in a slash.
		/// FlagProfilePicture does the same for the picture endpoint.
		/// </summary>
		public static void FlagUserName(int userId, Action<WebResponseData> callback = null)
		{
			var dict = new System.Collections.Generic.Dictionary<string, object>();
			dict.Add("user_id", userId);

			string json = MiniJSON.Json.Serialize(dict);
			Action<String> webResponseDataCallback = WebResponseData.WebResponseCallback(callback);
			WebServiceManager.Fetch("FlagProfileName/", json, webResponseDataCallback, webResponseDataCallback);
		}

		public static void FlagProfilePicture(int userId, Action<WebResponseData> callback = null)
		{
			var dict = new System.Collections.Generic.Dictionary<string, object>();
			dict.Add("user_id", userId);

			string json = MiniJSON.Json.Serialize(dict);
			Action<String> webResponseDataCallback = WebResponseData.WebResponseCallback(callback);
			WebServiceManager.Fetch("FlagUserPublicProfileImage/", json, webResponseDataCallback, webResponseDataCallback);
		}

	}
}
