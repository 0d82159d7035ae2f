using System;
using UnityEngine;
using Prime31;

namespace com.dalvalin.space
{
	public class IAPManager : MonoBehaviour, ILoadable
	{
		public static IAPManager Instance = null;

		static PurchaserAndroid purchaserAndroid = null;
		static PurchaseriOS purchaserIOS = null;

		public bool IsLoaded {
			get {
				return Instance != null && purchaserAndroid != null && purchaserAndroid.IsLoaded;
			}
		}

		public void ForceGetProducts () {
			Debug.Log ("IAPManager::ForceGetProducts() purchaserIOS:" + (purchaserIOS != null));
		}

		
		void Awake () {
			if (Instance != null) {
				Debug.LogError ("DUPLICATE MANAGER ERROR " + this);
			} else {
				Instance = this;

		#if UNITY_ANDROID && !UNITY_EDITOR
				if(purchaserAndroid == null)
					purchaserAndroid = gameObject.AddComponent<PurchaserAndroid>();

		#elif UNITY_IOS && !UNITY_EDITOR
				if(purchaserIOS == null)
					purchaserIOS = gameObject.AddComponent<PurchaseriOS>();

		#endif
			}
		}

		void OnDestroy () {
			if (Instance == this)
				Instance = null;
		}


		public void ClientPurchase (StoreData storeData, Action OnSuccess = null, Action OnFail = null, Action OnCancel = null)
		{
			//Track Purchase
			UserManager.IncrementPurchaseCount (storeData);
			
			//Give Item Reward
			//Multiply item amount by predefined mult locally to support limited time items.
			int itemUseMultiplier = Util.GetInt( Engine.GameData.config, "LIMITED_ITEM_USE_MULTIPLIER", 5 );
			
			foreach( TransactionItem item in storeData.rewards )
			{
				TransactionItem itemReward = item.Clone();
				
				if( itemReward.type == CurrencyCode.Item ) {
					itemReward.count_i *= itemUseMultiplier; //Multiply item amount by predefined mult locally to support limited time items.
				}
				
				UserManager.Reward( itemReward, true );
			}

			
			if (OnSuccess != null) {
				OnSuccess();
			}
		}

		public void TryPurchase(StoreData storeData, Action OnSuccess = null, Action OnFail = null, Action OnCancel = null)
		{

			Action onSuccessStoreData = delegate() {
				//Track Purchase
				UserManager.IncrementPurchaseCount (storeData);
				
				//Give Item Reward
				//Multiply item amount by predefined mult locally to support limited time items.
				int itemUseMultiplier = Util.GetInt( Engine.GameData.config, "LIMITED_ITEM_USE_MULTIPLIER", 5 );
				
				foreach( TransactionItem item in storeData.rewards )
				{
					TransactionItem itemReward = item.Clone();
					
					if( itemReward.type == CurrencyCode.Item ) {
						itemReward.count_i *= itemUseMultiplier; //Multiply item amount by predefined mult locally to support limited time items.
					}
					
					UserManager.Reward( itemReward, true );
				}
				KochavaManager.Instance.PurchaseEvent(storeData.productID, "USD", storeData.cost.count_i / 100m);
				
				if (OnSuccess != null) {
					OnSuccess();
				}
			};

			Action onFailAction = delegate() {
				if (OnFail != null) {
					OnFail();
				}
			};

			Action onCancelAction = delegate() {
				if (OnCancel != null) {
					OnCancel();
				}
			};

			Debug.Log ("IAPManager::TryPurchase(" + storeData.productID + ", " + onSuccessStoreData + ", " + onFailAction + ", " + onCancelAction);
			
	#if UNITY_ANDROID && !UNITY_EDITOR 
			purchaserAndroid.BuyProductID (storeData.productID, onSuccessStoreData, onFailAction, onCancelAction);
	#endif
		}

	    public string GetLocalizedPriceString(string productId)
	    {
	        GoogleSkuInfo sku = purchaserAndroid.GetGoogleProduct(productId);

	        if (sku == null)
	        {
	            return string.Empty;
	        }

	        return sku.price;
	    }

		public void LaunchPendingPopup () {

			PopupManager.Instance.QueuePopup ("GenericPopup", delegate (PopupBase popupBase) {
				(popupBase as GenericPopup).SetData (
					new GenericPopup.Message (){ title = "One Moment",
					text = "Transaction in Progess...",
					buttonDatas = null });
			});
		}
		public int GetDollarsPriceFromStoreData (string productId) {
			if( Engine.GameData.storeDatas == null ) { return 0; }
			for( int i = 0; i < Engine.GameData.storeDatas.Count; ++i ) {
				StoreData storeData = Engine.GameData.storeDatas[i];
				if( productId == storeData.productID ) {
					return storeData.cost.count_i;
				}
			}
			return 0;
		}
	}
}
