/*
 * Serves the game's store catalogue and routes purchases. On Awake it registers itself as the
 * single instance, moves each starter pack's sale window to begin at the user's creation time, and
 * loads currency conversion rates from config. The listing methods filter the shared store data by
 * time window, purchase limit and discount replacement. TryPurchase sends in-app items to
 * IAPManager and everything else as a Transaction to UserManager, optionally behind a confirmation
 * popup for cash and key conversions.
 */
using System.Collections.Generic;
using System.Linq;
using System;

using UnityEngine.UI;
using UnityEngine;
using com.dalvalin.space;


public class StoreManager : MonoBehaviour {
	public static StoreManager Instance;

  public static readonly string kToasterIconPath = "images/storedata/2016/";

	/// <summary>
	/// Read from config on first access and cached for the life of the process, so later config
	/// changes are not picked up.
	/// </summary>
	static bool? _usingDiamondConfirmConv;
	public static bool usingDiamondConfirmConv {
		get {
			if(_usingDiamondConfirmConv == null) {
				_usingDiamondConfirmConv = Util.GetBool (Engine.GameData.config, "CLIENT_DIAMOND_CONV_CONFIRM", false);
			}
			return (bool)_usingDiamondConfirmConv;
		}
	}

	void Awake () {
		// A second instance logs and returns before registering, so it never rebases starter packs
		// or loads rates.
		if (Instance != null) {
			Debug.LogError ("DUPLICATE MANAGER ERROR " + this);
			return;
		}
    Instance = this;

		var storeDatas = Engine.GameData.storeDatas;
		foreach(var data in storeDatas) {
			if(data.type == StoreData.Type.StarterPack) {
				// The window length is kept and moved: start 100 and end 400 give a length of 300,
				// so with a creation time of 1000 the pack runs from 1000 to 1300.
				long length = data.endTime - data.startTime;

        // SET  starter pack start time ||  ONE_TIME data set  from server.		
				data.startTime = Util.GetLong(Engine.GameData.userData.info, "created", 0);
        // SET end time
				data.endTime = data.startTime + length;
			}
		}

    conversionRates.Add(CurrencyCode.Keys, Util.GetInt(Engine.GameData.config, "CONERSION_COST_KEY", 5));
    conversionRates.Add(CurrencyCode.Cash, Util.GetInt(Engine.GameData.config, "CONERSION_COST_CASH", 1));
  }

  void OnDestroy() {
    if (Instance == this)
      Instance = null;
  }

  Dictionary<CurrencyCode, int> conversionRates = new Dictionary<CurrencyCode, int>();

  Texture bundleIcon;

  /// <summary>
  /// Currencies other than keys, diamonds and cash get an empty file name, so only the folder path
  /// is returned.
  /// </summary>
  public string StoreIconKey(CurrencyCode currencyCode) {
    string icon = string.Empty;
    if (currencyCode == CurrencyCode.Keys) {
      icon = "keys.png";
    } else if (currencyCode == CurrencyCode.Diamonds) {
      icon = "diamonds.png";
    } else if (currencyCode == CurrencyCode.Cash) {
      icon = "cash.png";
    }
    return kToasterIconPath + icon;
  }

  public string StoreToasterIconKey(CurrencyCode currencyCode) {
    string icon = string.Empty;
    if (currencyCode == CurrencyCode.Keys) {
      icon = "key_toaster.png";
    } else if (currencyCode == CurrencyCode.Diamonds) {
      icon = "diamond_toaster.png";
    } else if (currencyCode == CurrencyCode.Cash) {
      icon = "cash_toaster.png";
    }
    return kToasterIconPath + icon;
  }

  public List<StoreData> GetAvailable(Predicate<StoreData> filter = null) {
		List<StoreData> result = Engine.GameData.storeDatas.FindAll(AvailableFilter);
		// Discount replacement runs on the available set before the caller's filter, so a filter
		// cannot bring back a hidden original.
		FilterDiscountedItems(result);
		if(filter != null){
			result = result.FindAll(filter);
		}
    return result;
  }

	/// <summary>
	/// Removes in place every item whose key is another item's discountedKey: if A has
	/// discountedKey "B", B is dropped and only A is listed.
	/// </summary>
	public void FilterDiscountedItems(List<StoreData> list) {
		List<string> discountedItems = new List<string>();
		for(int i = 0; i < list.Count; ++i){
			if(!string.IsNullOrEmpty(list[i].discountedKey)){
				discountedItems.Add(list[i].discountedKey);
			}
		}
		list.RemoveAll(delegate(StoreData x) {
			return discountedItems.Contains(x.key);
		});
	}

  public List<StoreData> GetAll(Predicate<StoreData> filter = null) {
		// With no filter the caller receives the game data list itself, not a new list, so changes
		// to it affect the catalogue.
		List<StoreData> result = Engine.GameData.storeDatas;
		if(filter != null){
			result = result.FindAll(filter);
		}
    return result;
  }

  public static bool AvailableFilter(StoreData storeData) {
    long time = CSTime.Now;

    long endTime = storeData.endTime;

    // Both ends of the window are inclusive, and a limit of zero or less means purchases are
    // unlimited.
    if (time < storeData.startTime || time > endTime) {
      return false;
    }

    if (storeData.limit > 0 && UserManager.GetPurchaseCount(storeData.key) >= storeData.limit) {
      return false;
    }
    return true;
  }

  public StoreData GetStoreData(string key) {
    StoreData data = null;
    Engine.GameData.storeDict.TryGetValue(key, out data);

    return data;
  }

  public void TryPurchase(StoreData storeData, Action OnSuccess = null, Action OnFail = null, Action OnCancel = null) {

    if (storeData.IsIAP) {
      TryPurchaseIAP(storeData, OnSuccess, OnFail, OnCancel);
    } else {
      TryPurchaseInGame(storeData, OnSuccess, OnFail, OnCancel);
    }

  }

  public void TryPurchaseInGame(StoreData storeData, Action OnSuccess = null, Action OnFail = null, Action OnCancel = null) {

    Transaction transactionData = TransactionUtilities.ToTransaction(storeData, OnSuccess, OnFail, OnCancel);

    transactionData.OnFinished = delegate (Transaction t) {
      if (t.IsSuccess) {
        SafeSet.SafeInvoke(OnSuccess);
      } else if (t.IsCancelled) {
        SafeSet.SafeInvoke(OnCancel);
      } else {
        SafeSet.SafeInvoke(OnFail);
      }
    };

    transactionData.ServerValidation = TransactionUtilities.Validation.BuyStoreItem(storeData, transactionData);

		// With the flag on, cash and key purchases close the store and ask for confirmation first.
		// NO reopens the store popup after 0.3 seconds, YES submits the transaction, and the
		// return keeps the purchase from being sent twice.
		if(StoreManager.usingDiamondConfirmConv) {
			if(storeData.IsCash || storeData.IsKey) {
				PopupManager.Instance.DismissPopup(); // close out the store UI

				string type = storeData.IsCash ? GameConstants.Icons.Cash : GameConstants.Icons.Keys;

				PopupManager.Instance.MessageWithTwoButtons(
					"CONFIRM",
					string.Empty,
					string.Format("Convert\n{0}{1} to {2}{3}?", GameConstants.Icons.Diamonds, storeData.cost.count_i, type, storeData.rewards.ElementAt(0).count_i),
					"NO",
					"YES",
					() => {
						MovementEffects.Timing.CallDelayed(0.3f, () => {
							PopupManager.Instance.QueuePopup("StorePopup", null);
						});
					},
					delegate {
						UserManager.TryPurchase(transactionData);
					}
					);
				return;
			}
		}
    UserManager.TryPurchase(transactionData);
  }

  public void TryPurchaseIAP(StoreData storeData, Action OnSuccess = null, Action OnFail = null, Action OnCancel = null) {

    IAPManager.Instance.TryPurchase(storeData, OnSuccess, OnFail, OnCancel);

  }

  public int GetConversionRate(CurrencyCode code) {
    if (conversionRates.ContainsKey(code)) {
      return conversionRates[code];
    }
    // Currencies with no configured rate, such as diamonds, convert at 1.
    return 1;
  }
}
