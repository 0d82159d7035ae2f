using System;
using System.Collections.Generic;
using UnityEngine;
using Prime31;

namespace com.dalvalin.space
{
	/// <summary>
	/// Sells the store's in-app products through the Google billing plug-in. IAPManager adds it on
	/// Android; it queries the products as it wakes and is loaded once the store has listed them.
	/// </summary>
	public class PurchaserAndroid : MonoBehaviour
	{
		List<GoogleSkuInfo> products;
		Action onSuccess, onFail, onCancel;

		public bool IsLoaded {
			get { return products != null; }
		}

		void Awake () {
			GoogleIABManager.queryInventorySucceededEvent += OnInventoryQueried;
			GoogleIABManager.purchaseSucceededEvent += OnPurchaseSucceeded;
			GoogleIABManager.purchaseFailedEvent += OnPurchaseFailed;

			List<string> skus = new List<string> ();
			foreach (StoreData storeData in Engine.GameData.storeDatas) {
				if (storeData.IsIAP) {
					skus.Add (storeData.productID);
				}
			}
			GoogleIAB.queryInventory (skus.ToArray ());
		}

		void OnDestroy () {
			GoogleIABManager.queryInventorySucceededEvent -= OnInventoryQueried;
			GoogleIABManager.purchaseSucceededEvent -= OnPurchaseSucceeded;
			GoogleIABManager.purchaseFailedEvent -= OnPurchaseFailed;
		}

		/// <summary>
		/// Exactly one of the callbacks runs, when the store answers.
		/// </summary>
		public void BuyProductID (string productId, Action success, Action fail, Action cancel) {
			onSuccess = success;
			onFail = fail;
			onCancel = cancel;
			GoogleIAB.purchaseProduct (productId);
		}

		public GoogleSkuInfo GetGoogleProduct (string productId) {
			return products == null ? null : products.Find (sku => sku.productId == productId);
		}

		void OnInventoryQueried (List<GoogleSkuInfo> skus) {
			products = skus;
		}

		void OnPurchaseSucceeded (GooglePurchase purchase) {
			Finish (onSuccess);
		}

		void OnPurchaseFailed (string error, int response) {
			Debug.Log ("PurchaserAndroid purchase failed: " + error + " (" + response + ")");
			Finish (response == GoogleIAB.BILLING_RESPONSE_RESULT_USER_CANCELED ? onCancel : onFail);
		}

		void Finish (Action callback) {
			onSuccess = onFail = onCancel = null;
			if (callback != null) {
				callback ();
			}
		}
	}
}
