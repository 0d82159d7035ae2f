/*
 * Connects to the Tapjoy SDK and drives its offerwall through a fixed chain of callbacks. After a
 * connect, the user ID is set. When setting it succeeds, the offerwall placement is created and
 * its content requested. ShowContent then calls a backend activation service and only shows the
 * offerwall if that call succeeds. Dismissing the offerwall requests new content, shows a toaster
 * and fetches mail. The placement, the user-ID flag and the instance live in statics shared by the
 * static entry points and the SDK callbacks. Connect, request and user-ID failures, and shows, are
 * logged as pixel events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using com.dalvalin.space;
using TapjoyUnity;

public enum TapjoyApps
{
    ProdAllAds,
    ProdBrandOnly,
    OldProdBrandOnly,
    Staging
}

public class TapjoyManager : MonoBehaviour
{
	/// <summary>
	/// Set by the first instance that wakes. ShowContent and ResetTapjoyButton read their pending
	/// flag through it.
	/// </summary>
	private static TapjoyManager instance;

	/// <summary>
	/// Created once per user ID by RequestOfferwall. SetTapjoyUserID clears it so the next request
	/// builds a new one.
	/// </summary>
	private static TJPlacement p;
	/// <summary>
	/// Becomes true only in OnTapjoySetUserIDSuccess and is reset whenever a new user ID is sent.
	/// RequestOfferwall does nothing while it is false.
	/// </summary>
	private static bool userIDSet = false;

	/// <summary>
	/// Blocks a second ShowContent while an activation call is outstanding. It is cleared when the
	/// web callback runs, or by ResetTapjoyButton.
	/// </summary>
	private bool isPending = false;

	private static Action<string> adq;

    private static string tapjoyAndroidSDKkey = "YOUR_TAPJOY_ANDROID_SDK_KEY";
    private static string tapjoyiOSSDKKey = "YOUR_TAPJOY_IOS_SDK_KEY";
    private static string tapjoyAndroidSDKkey_Staging = "YOUR_TAPJOY_ANDROID_SDK_KEY_STAGING";
    private static string tapjoyiOSSDKKey_Staging = "YOUR_TAPJOY_IOS_SDK_KEY_STAGING";

	private static string defaultOfferwallPlacementName = "Offerwall-Prod";

    #region SPACE
    public static TapjoyManager Instance
    {
        get
        {
            return instance;
        }
    }

    /// <summary>
    /// Every instance subscribes to the static SDK events here, not only the one that becomes the
    /// instance. OnDisable removes the same handlers.
    /// </summary>
    void Awake()
    {
        // If we are the only instance, set ourselves as the instance
        if (instance == null)
        {
            instance = this;
        }

		//Global Callbacks
		Tapjoy.OnConnectSuccess += OnTapjoyConnected;
		Tapjoy.OnConnectFailure += OnTapjoyFailure;
		Tapjoy.OnAwardCurrencyResponse += OnTapjoyAwardCurrency;
		Tapjoy.OnAwardCurrencyResponseFailure += OnTapjoyAwardCurrencyFailure;
		Tapjoy.OnSetUserIDSuccess += OnTapjoySetUserIDSuccess;
		Tapjoy.OnSetUserIDFailure += OnTapjoySetUserIDFailure;

		//Placement Callbacks
		TJPlacement.OnRequestSuccess += OnTapjoyRequestSuccess;
		TJPlacement.OnRequestFailure += OnTapjoyRequestFailure;
		TJPlacement.OnContentReady += OnTapjoyContentReady;
		TJPlacement.OnContentShow += OnTapjoyContentShow;
		TJPlacement.OnContentDismiss += OnTapjoyContentDismiss;

    }

	void OnDisable()
	{
		//Global Callbacks
		Tapjoy.OnConnectSuccess -= OnTapjoyConnected;
		Tapjoy.OnConnectFailure -= OnTapjoyFailure;
		Tapjoy.OnAwardCurrencyResponse -= OnTapjoyAwardCurrency;
		Tapjoy.OnAwardCurrencyResponseFailure -= OnTapjoyAwardCurrencyFailure;
		Tapjoy.OnSetUserIDSuccess -= OnTapjoySetUserIDSuccess;
		Tapjoy.OnSetUserIDFailure -= OnTapjoySetUserIDFailure;

		//Placement Callbacks
		TJPlacement.OnRequestSuccess -= OnTapjoyRequestSuccess;
		TJPlacement.OnRequestFailure -= OnTapjoyRequestFailure;
		TJPlacement.OnContentReady -= OnTapjoyContentReady;
		TJPlacement.OnContentShow -= OnTapjoyContentShow;
		TJPlacement.OnContentDismiss -= OnTapjoyContentDismiss;
	}

    void Start()
    {

    }

	//post connect, set userID in callback
	public static void CreateTapJoyObject()
	{
		if(instance == null) 
		{
			GameObject forceReferenceToTapjoyAndroidPluginPrefab = Resources.Load<GameObject>("World/Prefabs/TapjoyUnity");
			GameObject temp = (GameObject)Instantiate(forceReferenceToTapjoyAndroidPluginPrefab);
			temp.name = forceReferenceToTapjoyAndroidPluginPrefab.name;

			GameConstants.Backend mode = WebServiceManager.Backend;

			switch (mode)
			{
				case GameConstants.Backend.Production:
					Connect(TapjoyApps.ProdBrandOnly);
					break;
				default:	
					Connect(TapjoyApps.Staging);
					break;
			}
		}
		else
		{
			if (Tapjoy.IsConnected)
			{
				SetTapjoyUserID();
			}

			Debug.Log("Tapjoy Object already existed");
		}
	}

	/// <summary>
	/// Staging selects the staging Android key. Every other value, including ProdBrandOnly through
	/// the default case, selects the production Android key. The SDK connect is skipped when it is
	/// already connected.
	/// </summary>
	public static void Connect(TapjoyApps app)
	{
		string connection = string.Empty;

		switch (app)
		{
			case TapjoyApps.ProdAllAds:
				connection = tapjoyAndroidSDKkey;
				break;
			default:
				connection = tapjoyAndroidSDKkey;
				break;
			case TapjoyApps.Staging:
				connection = tapjoyAndroidSDKkey_Staging;
				break;
		}

		if (!Tapjoy.IsConnected)
		{
			Tapjoy.Connect(connection);
		}
	}

	/// <summary>
	/// Requests content only after both a connection and a confirmed user ID. The placement name
	/// comes from the game config, falling back to the default offerwall name.
	/// </summary>
	public void RequestOfferwall() 
	{
		if (Tapjoy.IsConnected && userIDSet)
		{
			if (p == null)
			{
				p = TJPlacement.CreatePlacement(Util.GetString(Engine.GameData.config, "SDK_TAPJOY_PLACEMENT_NAME", defaultOfferwallPlacementName));
			}

			p.RequestContent();
		}
	}

	/// <summary>
	/// Returns early when there is no placement or an activation is already pending. When content
	/// is ready, it marks pending and calls the activation service, using one callback for both
	/// success and error. Otherwise it logs an ads-not-available event.
	/// </summary>
	public static void ShowContent()
	{
		if (p == null)
		{
			return;
		}

		if(Instance.isPending)
		{
			return;
		}

		if (p.IsContentReady())
		{
			Instance.isPending = true;

			// The response body is parsed to decide the outcome. Only a successful activation
			// shows the offerwall. A failure replaces any open popup with an error message. Either
			// way the pending flag is released.
			Action<string> adq = (string s) => 
			{
				
				WebResponseData wrd = new WebResponseData(s);
				
				if(wrd.success == true)
				{
					p.ShowContent();
					//New Tapjoy event
					
					Dictionary<string,string> offerFormLogData = new Dictionary<string, string>();
					offerFormLogData["action_item"] = "OAD_offer_triggered";
					offerFormLogData["ad_partner"] = "tapjoy";
					
					
					PixlogManager.Instance.LogAction("Event", offerFormLogData, "https://pixel.example/0s.gif");
				}
				else
				{
					//Popup error Message
					PopupManager.Instance.DismissPopup();
					PopupManager.Instance.Message("ERROR", "There was an error, please try again later");
				}
				
				
				Instance.isPending = false;
			};
			
			
			WebServiceManager.CallWebService("tapjoy/activate", string.Empty, adq, adq, false);
		}
		else
		{
			//New Tapjoy FAIL event
			
			Dictionary<string,string> offerFormLogData = new Dictionary<string, string>();
			offerFormLogData["action_item"] = "OAD_offer_failed_adsNotAvailable";
			offerFormLogData["ad_partner"] = "tapjoy";
			
			PixlogManager.Instance.LogAction("Event", offerFormLogData, "https://pixel.example/0s.gif");
		}
	}

	/// <summary>
	/// Drops the placement and the user-ID flag before sending the new ID. This keeps a placement
	/// made for the previous user from being reused, and keeps RequestOfferwall idle until the
	/// success callback arrives.
	/// </summary>
	public static void SetTapjoyUserID()
	{
		p = null;
		userIDSet = false;
		Tapjoy.SetUserID(PixlogManager.Instance.GetUserID());
	}
	#endregion

    private void OnTapjoyConnected()
    {
       SetTapjoyUserID();
    }

	private void OnTapjoyFailure()
	{
		Debug.Log("Tapjoy failed to connect");

		//New Tapjoy event
				
		Dictionary<string,string> offerFormLogData = new Dictionary<string, string>();
		offerFormLogData["action_item"] = "OAD_offer_error";
		offerFormLogData["ad_partner"] = "tapjoy";
		offerFormLogData["failed_reason"] = "ConnectFailed";
		
		PixlogManager.Instance.LogAction("Event", offerFormLogData, "https://pixel.example/0s.gif");
	}

	private void OnTapjoyRequestSuccess(TJPlacement placement)
	{
		Debug.Log("Tapjoy Request succeeds: ");
	}

	private void OnTapjoyRequestFailure(TJPlacement placement, string error)
	{
		Debug.Log("Request offerwall failed: " + error);
		
		//New Tapjoy event
				
		Dictionary<string,string> offerFormLogData = new Dictionary<string, string>();
		offerFormLogData["action_item"] = "OAD_offer_error";
		offerFormLogData["ad_partner"] = "tapjoy";
		offerFormLogData["failed_reason"] = "RequestFailed";
		
		PixlogManager.Instance.LogAction("Event", offerFormLogData, "https://pixel.example/0s.gif");
	}

	private void OnTapjoyContentReady(TJPlacement placement)
	{
		Debug.Log("Content Ready");
	}

	private void OnTapjoyContentShow(TJPlacement placement)
	{
	}

	/// <summary>
	/// Requests fresh content right away, so the next ShowContent can find it ready.
	/// </summary>
	private void OnTapjoyContentDismiss(TJPlacement placement)
	{
		RequestOfferwall();
		PushTapjoyToaster();

		CrashManager.Log("[TapJoyManager] - OnTapjoyContentDismiss() Uptime: " + Time.realtimeSinceStartup + " seconds");
		MailManager.Instance.FetchMail(true);
	}

	private void OnTapjoyAwardCurrency(string currencyName, int balance)
	{
		Debug.Log("Currency Name: " + currencyName + ". Award: " + balance);
		
	}

	private void OnTapjoyAwardCurrencyFailure(string error)
	{
		Debug.Log("Failed Award: " + error);
	}

	/// <summary>
	/// This is the point where the offerwall request chain continues after a connect.
	/// </summary>
	private void OnTapjoySetUserIDSuccess()
	{
		Debug.Log("Set User ID Success");
		userIDSet = true;
		RequestOfferwall();
	}

	private void OnTapjoySetUserIDFailure(string error)
	{
		Debug.Log("Set USer ID Failed: " + error);
		
		//New Tapjoy event
				
		Dictionary<string,string> offerFormLogData = new Dictionary<string, string>();
		offerFormLogData["action_item"] = "OAD_offer_error";
		offerFormLogData["ad_partner"] = "tapjoy";
		offerFormLogData["failed_reason"] = "SetUserIdFailed";
		
		PixlogManager.Instance.LogAction("Event", offerFormLogData, "https://pixel.example/0s.gif");
	}

	/// <summary>
	/// Lets other code release the pending guard, for example when the activation callback never
	/// arrives. It does nothing when no instance exists.
	/// </summary>
	public static void ResetTapjoyButton()
	{
		if(TapjoyManager.Instance == null)
		{
			return;
		}

		TapjoyManager.Instance.isPending = false;
	}
	
	public void PushTapjoyToaster()
	{
		TapjoyToaster.TapjoyToasterData data = new TapjoyToaster.TapjoyToasterData();
		data.imagePath = "UI/Textures/Store/DiamondGroup_Toaster_384";
		data.bodyText = "Diamonds for completed offers\ncan be claimed in your inbox soon.";
		data.fontSize = 34;
		
		ToasterManager.PushToaster("TapjoyToaster", data);
	}
}
