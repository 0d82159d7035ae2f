/*
 * Wraps a rewarded-video SDK in one scene object that loads, shows and pays out ads.
 * CreateZenmetorAdsObject instantiates a prefab, whose Awake builds the SDK object and subscribes
 * to its placement and reward callbacks. StartLoadingAds and LoadAds choose a placement and load
 * it. A loadFinished event stores currentPlacement and raises a ready event. GetTokenThenShowAds
 * then fetches a server token before showing. The reward callback records the token as a pending
 * reward, waits for showFinished, and RewardPlayer posts it to the collect service and grants
 * diamonds. instance, currentToken, currentReward, uncollectedRewards and isLoadingAds are static
 * and shared by all these steps, and static events report progress to listeners.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using com.dalvalin.space;

/// <summary>
/// Every static entry point first checks IsAvailable, so it does nothing until an instance exists
/// and isInitialized is true.
/// </summary>
public class ZenmetorAdsManager : MonoBehaviour
{
	public static ZenmetorAdsManager Instance
	{
		get { return instance; }
	}

	/// <summary>
	/// Assigned by the first Init to run; later instances never replace it.
	/// </summary>
	private static ZenmetorAdsManager instance = null;

	private Csdk.ZenmetorAds.IAdvertising advertising;
	/// <summary>
	/// Index 0 is the phone placement and index 1 the tablet placement, as LoadAds picks them; the
	/// dev array below follows the same layout.
	/// </summary>
	private readonly string[] adNetworksProd = {"allPhoneProd", "allTabletProd"};
	private readonly string[] adNetworksDev = {"allPhoneDev", "allTabletDev"};
	private readonly string[] otherAdNetworks = {"adColony", "moPubMarketplace", "unityAds", "vungle"};


	public bool isInitialized = false;

	/// <summary>
	/// Set by the activate callback and read by OnRewardReceived, so a reward is tied to the token
	/// fetched for the most recent show.
	/// </summary>
	private static string currentToken = string.Empty;
	/// <summary>
	/// Hands the reward from OnRewardReceived to WaitThenReward; it is read when the show finishes,
	/// not when the reward arrives.
	/// </summary>
	private static ZenmetorAdsRewardInfo currentReward = null;
	/// <summary>
	/// Guards against paying the same token twice. It is emptied once it reaches 30 entries, so
	/// duplicates are caught only within that window.
	/// </summary>
	private List<string> listOfCollectedTokens = new List<string>();


	private GameConstants.Backend backend;
	/// <summary>
	/// Compared with CSTime.Now in GetAdsCountFromServer; it starts at 0 and is set only by a
	/// successful count fetch.
	/// </summary>
	private long lastAdsCountCallTime;
	private bool showFinished;


	/// <summary>
	/// Written by StartLoadingAds; it is consulted only when a placement is already loaded.
	/// </summary>
	public bool canShowAds = true;
	/// <summary>
	/// In non-prod backends, LoadAds uses the first key whose value is true, as the dictionary
	/// enumerates them.
	/// </summary>
	public static Dictionary<string, bool> debugAdNetworksDict = new Dictionary<string, bool>();

	public static List<ZenmetorAdsRewardInfo> UncollectedRewards
	{
		get
		{
			return uncollectedRewards;
		}
	}

	public static string rewardPlayPrefsStr = "ZenmetorAdsUnclaimedRewards";


	/// <summary>
	/// Grows in OnRewardReceived and GetUnclaimedRewards. Entries are removed only after a
	/// successful collect, or on a retry that the server rejects as token_already_used.
	/// </summary>
	private static List<ZenmetorAdsRewardInfo> uncollectedRewards = new List<ZenmetorAdsRewardInfo>();

	/// <summary>
	/// Holds the last successfully loaded placement. It is cleared after a load error and once a
	/// show begins.
	/// </summary>
	public Csdk.ZenmetorAds.PlacementEvent currentPlacement = null;

	/// <summary>
	/// Set by LoadAds and cleared by the next loadFinished event, so overlapping load requests are
	/// dropped.
	/// </summary>
	private static bool isLoadingAds = false;

	public static int AdsLimit
	{
		get { return Util.GetInt(Engine.GameData.config, "ZENMETOR_ADS_MAX_VIDEOS_PER_DAY", 20); }
	}

	public static event System.Action<string> OnMaxAdsError;

	public static event System.Action OnLoadStart;

	public static event System.Action OnAdsLoadFinishedWithError;

	public static event System.Action OnVideoAdsStart;

	public static event System.Action OnRewardSuccess;

	public static event System.Action<string> OnRewardFailure;

	public static event System.Action<Csdk.ZenmetorAds.PlacementEvent> OnAdsLoadFinishedAndReady;

	public static event System.Action<string> OnGetTokenFailure;

	/// <summary>
	/// Each Raise helper checks for null first, so raising an event with no subscribers does
	/// nothing.
	/// </summary>
	private static void RaiseOnMaxAdsError(string message)
	{
		if (OnMaxAdsError != null)
		{
			OnMaxAdsError(message);
		}
	}

	private static void RaiseOnLoadStart()
	{
		if (OnLoadStart != null)
		{
			OnLoadStart();
		}
	}

	private static void RaiseOnAdsLoadFinishedWithError()
	{
		if (OnAdsLoadFinishedWithError != null)
		{
			OnAdsLoadFinishedWithError();
		}
	}


	private static void RaiseOnVideoAdsStart()
	{
		if (OnVideoAdsStart != null)
		{
			OnVideoAdsStart();
		}
	}

	private static void RaiseOnRewardSuccess()
	{
		if (OnRewardSuccess != null)
		{
			OnRewardSuccess();
		}
	}

	private static void RaiseOnRewardFailure(string message)
	{
		if (OnRewardFailure != null)
		{
			OnRewardFailure(message);
		}
	}

	private static void RaiseOnAdsLoadFinishedAndReady(Csdk.ZenmetorAds.PlacementEvent p)
	{
		if (OnAdsLoadFinishedAndReady != null)
		{
			OnAdsLoadFinishedAndReady(p);
		}
	}

	private static void RaiseOnGetTokenFailure(string message)
	{
		if (OnGetTokenFailure != null)
		{
			OnGetTokenFailure(message);
		}
	}


	private void Awake()
	{
		Init();
	}

	/// <summary>
	/// After a restart the existing object is kept and only isInitialized is re-read from the
	/// FEATURE_VIDEO_ADS flag, default false. A disabled flag therefore makes IsAvailable return
	/// false.
	/// </summary>
	public static void CreateZenmetorAdsObject()
	{
		if (instance == null)
		{
			GameObject inputObj = Resources.Load<GameObject>("World/Prefabs/ZenmetorAdsObject");
			// Instantiating the prefab runs its Awake, and through Init that sets instance.
			GameObject assetInstance = Instantiate(inputObj) as GameObject;
		}
		else
		{
			// This is for after a restart
			// We should attempt to get newest config status again
			instance.isInitialized = Util.GetBool(Engine.GameData.config, "FEATURE_VIDEO_ADS", false);

			Debug.Log("ZenmetorAds Object already existed");
		}
	}

	private void Init()
	{
		if (instance == null)
		{
			instance = this;
		}

		string configStr;

		if (Application.platform == RuntimePlatform.Android)
		{
			configStr = Resources.Load<TextAsset>("ZenmetorAdsAndroidConfig").text;
		}
		else if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			configStr = Resources.Load<TextAsset>("ZenmetorAdsIOSConfig").text;
		}
		else
		{
			// Platforms other than Android and iOS get an empty JSON config.
			configStr = "{}";
		}

		Dictionary<string, object> customParams = new Dictionary<string, object> { {"userIdentifier", PixlogManager.Instance.GetUserID()} };

		advertising = new Csdk.ZenmetorAds.ZenmetorAdsFactory().CreateAdvertising(gameObject, configStr, customParams);

		// All three handlers run on this object, and OnRewardReceived uses it to start the reward
		// coroutine.
		advertising.CustomActionReceived += OnCustomActionReceived;
		advertising.PlacementEventReceived += OnPlacementEventReceived;
		advertising.RewardReceived += OnRewardReceived;

		//Debug List
		debugAdNetworksDict["allProd"] = false;
		debugAdNetworksDict["allDev"] = true;

		foreach (string network in otherAdNetworks)
		{
			debugAdNetworksDict[network] = false;
		}


		canShowAds = true;
		// Init sets this to true without reading the config flag; only CreateZenmetorAdsObject
		// reads it.
		isInitialized = true;
	}

	public static bool IsAvailable()
	{
		if (instance == null)
		{
			return false;
		}
		else
		{
			return instance.isInitialized;
		}
	}

	/// <summary>
	/// OnLoadStart is raised even when a load is already in progress and the call returns early. A
	/// loaded placement is shown only if showAfterLoad is true. A placement that is no longer
	/// loaded, or no placement at all, starts a new load.
	/// </summary>
	public static void StartLoadingAds(bool showAfterLoad)
	{
		if (!IsAvailable()) return;

		instance.canShowAds = showAfterLoad;

		RaiseOnLoadStart();

		if (isLoadingAds)
		{
			return;
		}

		if (instance.currentPlacement != null)
		{
			if (instance.advertising.IsLoaded(instance.currentPlacement.AdvertisementType, instance.currentPlacement.Placement, null))
			{
				if (instance.canShowAds)
				{
					GetTokenThenShowAds(instance.currentPlacement);
				}
			}
			else
			{
				LoadAds();
			}
		}
		else
		{
			LoadAds();
		}
	}

	/// <summary>
	/// The same callback handles success and failure. The ad is shown only after the server grants
	/// a token. Clearing currentPlacement afterwards makes the next StartLoadingAds load again
	/// instead of reusing it.
	/// </summary>
	public static void GetTokenThenShowAds(Csdk.ZenmetorAds.PlacementEvent p)
	{
		if (!IsAvailable()) return;

        System.Action<string> activateCallback = (string s) =>
        {
            WebResponseData response = new WebResponseData(s);
            if (response.success)
            {
                currentToken = Util.GetString(response.data, "token", string.Empty);
                instance.advertising.Show(p.AdvertisementType, p.Placement, null);
                instance.currentPlacement = null;
            }
            else
            {
                string errorStr = Util.GetString(response.data, "error", string.Empty);
                // A daily-limit refusal shows the server's message, or a default text, and logs
                // MaxAdsError. Any other failure passes the raw response to OnGetTokenFailure.
                if (errorStr == "already_watched_max_ads")
                {
                    RaiseOnMaxAdsError(Util.GetString(response.data, "message", "NO VIDEOS\nAVAILABLE"));
                    Dictionary<string, string> adNetworksParams = new Dictionary<string, string>();
                    adNetworksParams["action_item"] = "OAD_offer_error";
                    adNetworksParams["ad_partner"] = "zenmetor";
                    adNetworksParams["failed_reason"] = "MaxAdsError";
                    PixlogManager.Instance.LogAction("Event", adNetworksParams);
                }
                else
                {
                    //Something bad is happening. Find out what error it is and return.
                    RaiseOnGetTokenFailure(s);
                    Dictionary<string, string> adNetworksParams = new Dictionary<string, string>();
                    adNetworksParams["action_item"] = "OAD_offer_error";
                    adNetworksParams["ad_partner"] = "zenmetor";
                    adNetworksParams["failed_reason"] = "GetTokenFailed";
                    PixlogManager.Instance.LogAction("Event", adNetworksParams);
                }

            }

        };
        WebServiceManager.CallWebService("gluads/activate", string.Empty, activateCallback, activateCallback);
	}

	/// <summary>
	/// Example: a PROD backend on a tablet loads allTabletProd. In other backends the first true
	/// debug key decides. allDev and allProd become the device-specific dev or prod placement, and
	/// any other key, such as vungle, is used as the placement name directly.
	/// </summary>
	private static void LoadAds()
	{
		if (!IsAvailable()) return;

		isLoadingAds = true;

		string adType = "rewardedInterstitial";
		string placement = string.Empty;

		instance.backend = WebServiceManager.Backend;

		if (instance.backend == GameConstants.Backend.PROD)
		{
			if (Engine.device.isTablet())
			{
				placement = instance.adNetworksProd[1];
			}
			else
			{
				placement = instance.adNetworksProd[0];
			}
		}
		else
		{
			List<string> debugFlags = new List<string>{};
			foreach (KeyValuePair<string, bool> entry in ZenmetorAdsManager.debugAdNetworksDict)
			{
				if (entry.Value)
				{
					debugFlags.Add(entry.Key);
				}
			}

			if (debugFlags.Count > 0)
			{
				placement = debugFlags[0];
			}
			else
			{
				placement = "allDev";
			}

			if (placement == "allDev")
			{
				if (Engine.device.isTablet())
				{
					placement = instance.adNetworksDev[1];
				}
				else
				{
					placement = instance.adNetworksDev[0];
				}
			}
			else if (placement == "allProd")
			{
				if (Engine.device.isTablet())
				{
					placement = instance.adNetworksProd[1];
				}
				else
				{
					placement = instance.adNetworksProd[0];
				}
			}
		}

		Debug.Log("Loading Ads: " + placement);

		// The outcome arrives later as a loadFinished placement event.
		instance.advertising.Load(adType, placement, null);
	}


	private void OnCustomActionReceived(Csdk.ZenmetorAds.CustomAction customAction)
	{
		Debug.Log("On CustomAction Received: " + customAction);
	}

	/// <summary>
	/// The three status checks are independent, and only loadFinished returns early, on error.
	/// </summary>
	private void OnPlacementEventReceived(Csdk.ZenmetorAds.PlacementEvent placementEvent)
	{
		Debug.Log("On Placement Event Received: " + placementEvent);
        StorePopup currentPopup = null;
        currentPopup = PopupManager.Instance.CurrentPopup as StorePopup;

		if (placementEvent.Status == "loadFinished")
		{
			// Cleared on both success and error so a later StartLoadingAds can load again.
			isLoadingAds = false;
			if (placementEvent.Error != null)
			{
				RaiseOnAdsLoadFinishedWithError();
				Dictionary<string, string> adNetworksParams = new Dictionary<string, string>();
				adNetworksParams["action_item"] = "OAD_offer_failed_adsNotAvailable";
				adNetworksParams["ad_partner"] = "zenmetor";
				PixlogManager.Instance.LogAction("Event", adNetworksParams);

                currentPlacement = null;
				return;
			}
			else
			{
				//Load Success
				if (advertising.IsLoaded(placementEvent.AdvertisementType, placementEvent.Placement, null))
				{
					RaiseOnAdsLoadFinishedAndReady(placementEvent);
				}
				currentPlacement = placementEvent;
			}
		}

		if (placementEvent.Status == "showStarted")
		{
			RaiseOnVideoAdsStart();
			Dictionary<string, string> adNetworksParams = new Dictionary<string, string>();
			adNetworksParams["action_item"] = "OAD_offer_triggered";
			adNetworksParams["ad_partner"] = "zenmetor";
			PixlogManager.Instance.LogAction("Event", adNetworksParams);
			// Reset when a show begins so WaitThenReward waits for this show's finish, not an
			// earlier one.
			showFinished = false;
		}

		if (placementEvent.Status == "showFinished")
		{
			showFinished = true;
		}
	}

	/// <summary>
	/// A second reward arriving while currentToken is unchanged is ignored. The first one is queued
	/// as diamonds, paid after the show ends, and its ad is discarded.
	/// </summary>
	private void OnRewardReceived(Csdk.ZenmetorAds.Reward reward)
	{
		Debug.Log("On Reward Received: " + reward);

		if (listOfCollectedTokens.Contains(currentToken))
		{
			Debug.Log("TOKEN ALREADY CLAIMED");
			return;
		}

		int rewardAmount = reward.Amount;

		listOfCollectedTokens.Add(currentToken);

		if (listOfCollectedTokens.Count >= 30)
		{
			listOfCollectedTokens.Clear();
		}

		currentReward = new ZenmetorAdsRewardInfo(currentToken, rewardAmount, "diamonds");
		uncollectedRewards.Add(currentReward);
		StartCoroutine(WaitThenReward());
		advertising.Discard(reward.AdvertisementType, reward.Identifier, null);
	}

	/// <summary>
	/// Polls once per frame until showFinished is set, then collects currentReward and resets the
	/// flag for the next show.
	/// </summary>
	private IEnumerator WaitThenReward()
	{
		while (!showFinished)
		{
			yield return null;
		}

		RewardPlayer(currentReward);
		showFinished = false;
	}

	/// <summary>
	/// Posts JSON such as
	/// {"token":"t","transaction":[{"count_i":5,"item_id":0,"type":"diamonds"}]}. On success it
	/// applies a diamond transaction for the amount, drops the reward from the pending list and
	/// stores the server's count. A first attempt that fails raises OnRewardFailure. A retry stays
	/// silent and drops the reward only if the server reports token_already_used.
	/// </summary>
	public static void RewardPlayer(ZenmetorAdsRewardInfo rewardInfo, bool isRetry = false)
	{
		if (!IsAvailable()) return;

		if (rewardInfo == null)
		{
			Debug.Log("Reward is null");
			return;
		}

        System.Action<string> collectCallback = (string s) =>
        {
            WebResponseData response = new WebResponseData(s);
            if (response.success)
            {
                Transaction t = new Transaction();
                t.response = response;

                TransactionItem item = new TransactionItem(CurrencyCode.Diamonds, 0, rewardInfo.amount);
                List<TransactionItem> itemList = new List<TransactionItem>();
                itemList.Add(item);
                t.rewards = itemList;

                UserManager.ApplyTransaction(t);

                if (uncollectedRewards.Contains(rewardInfo))
                {
                    uncollectedRewards.Remove(rewardInfo);
                    Debug.Log("Claimed Reward -- Removing it");
                }

                // A missing count in the response sets AdsCount to 0.
                UserManager.Instance.AdsCount = Util.GetInt(response.data, "count", 0);
                RaiseOnRewardSuccess();
            }
            else
            {
                if (!isRetry)
                {
                    RaiseOnRewardFailure(s);
                }
                else
                {
                    string errorStr = Util.GetString(response.data, "error", string.Empty);
                    if (errorStr == "token_already_used")
                    {
                        if (uncollectedRewards.Contains(rewardInfo))
                        {
                            uncollectedRewards.Remove(rewardInfo);
                            Debug.Log("Reward Already Claimed-- Removing it");
                        }
                    }
                }
            }
        };
        Dictionary<string, object> postDict = new Dictionary<string, object>();
        postDict.Add("token", rewardInfo.token);
        List<Dictionary<string, object>> transactionDicts = new List<Dictionary<string, object>>();
        Dictionary<string, object> itemDict = new Dictionary<string, object>();
        itemDict.Add("count_i", rewardInfo.amount);
        itemDict.Add("item_id", 0);
        itemDict.Add("type", rewardInfo.type);
        transactionDicts.Add(itemDict);
        postDict.Add("transaction", transactionDicts);
        string jsonStr = Json.Serialize(postDict);

		WebServiceManager.CallWebService("gluads/collect", jsonStr, collectCallback, collectCallback);
	}

	/// <summary>
	/// Loads rewards saved as a JSON list under rewardPlayPrefsStr and retries every pending reward
	/// with isRetry set. Any exception while parsing, including a value that is not a list, is
	/// logged and the remaining steps still run. Missing fields default to an empty string or 0.
	/// </summary>
	private void GetUnclaimedRewards()
	{
		if (!IsAvailable()) return;

		if (!PlayerPrefs.HasKey(rewardPlayPrefsStr))
		{
			return;
		}

		try
		{
			string playPrefsStr = PlayerPrefs.GetString(rewardPlayPrefsStr);

			List<System.Object> unclaimedRewards = Json.Deserialize(playPrefsStr) as List<System.Object>;

			foreach (System.Object o in unclaimedRewards)
			{
				Dictionary<string, System.Object> dict = o as Dictionary<string, System.Object>;

				ZenmetorAdsRewardInfo rewardInfo = new ZenmetorAdsRewardInfo(
					Util.GetString(dict, "token", string.Empty),
					Util.GetInt(dict, "amount", 0),
					Util.GetString(dict, "type", string.Empty)
				);

				uncollectedRewards.Add(rewardInfo);
			}
		}
		catch (System.Exception e)
		{
			Debug.Log(e.Message);
		}

		Debug.Log("REWARDS: " + uncollectedRewards.Count);
		foreach (ZenmetorAdsRewardInfo rewardInfo in uncollectedRewards)
		{
			Debug.Log("REWARD INFO");
			Debug.Log("Token: " + rewardInfo.token);
			Debug.Log("Reward: " + rewardInfo.amount);
			RewardPlayer(rewardInfo, true);
		}


		// The saved list is deleted right after the retries are sent, whatever their outcome.
		PlayerPrefs.DeleteKey(rewardPlayPrefsStr);
	}

	/// <summary>
	/// Compared by reference, so Contains and Remove on uncollectedRewards match only the same
	/// object.
	/// </summary>
	public class ZenmetorAdsRewardInfo
	{
		public string token;
		public int amount;
		public string type;

		public ZenmetorAdsRewardInfo(string inputToken, int inputAmount, string inputType)
		{
			token = inputToken;
			amount = inputAmount;
			type = inputType;
		}
	}

	/// <summary>
	/// Uses the cached AdsCount when one is known (above -1) and the last successful fetch is under
	/// 3600 CSTime units old. Example: last fetch at 1000, now 4000, a difference of 3000, so the
	/// callback runs at once. At 4700 the difference is 3700, so the server is queried. On a failed
	/// fetch the callback is never called.
	/// </summary>
	public static void GetAdsCountFromServer(System.Action OnGetCountSuccess)
	{
		if (!IsAvailable()) return;

        System.Action<string> adsCountCallback = (string s) =>
        {
            WebResponseData response = new WebResponseData(s);
            if (response.success)
            {
                UserManager.Instance.AdsCount = Util.GetInt(response.data, "count", 0);
                instance.lastAdsCountCallTime = CSTime.Now;

                if (OnGetCountSuccess != null)
                {
                    OnGetCountSuccess();
                }
            }
            else
            {
                Debug.Log("FAILED TO GET ADS COUNT");
            }

            Debug.Log("ADS COUNT: " + UserManager.Instance.AdsCount);            
        };
        if (UserManager.Instance.AdsCount > -1)
        {
            long now = CSTime.Now;
            long difference = now - instance.lastAdsCountCallTime;

            if (difference < 3600)
            {
                if (OnGetCountSuccess != null)
                {
                    OnGetCountSuccess();
                }
                return;
            }
        }       

		WebServiceManager.CallWebService("gluads/count", string.Empty, adsCountCallback, adsCountCallback);
	}

}
