/*
 * Builds and runs the store popup. Refresh returns the old buttons to the pool, asks StoreManager
 * for the available items, and spawns a pooled prefab for each item into a grid chosen by its
 * kind. It then appends reward buttons for video ads, offers and, when one exists, a survey. All
 * spawned buttons live in the buttons list, which Update polls every frame. OpenPopup refreshes,
 * settles ad rewards left over from earlier runs, requests the ad count and subscribes the ad
 * event handlers; OnDisable removes those handlers again. Purchases go through
 * OnStoreButtonPressed, where the pending flag blocks new presses until a purchase callback runs.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

namespace com.dalvalin.space
{
    public class StorePopup : PopupBase 
    {
        public Text header;
        public GameObject storeItemPrefab;
        public GameObject bundleItemPrefab;
        public GameObject rewardItemPrefab;
        public RectTransform verticalLayout;
        public RectTransform bundleGrid;
        public RectTransform diamondGrid;
        public RectTransform cashGrid;
        public RectTransform keyGrid;
        public RectTransform rewardGrid;
        public List<RectTransform> headers;
        public ScrollRect scrollRect;
        public List<string> prefabNames;
        public Selector selector;
        public ScrollTracking scrollTracking;

        List<StoreData> storeItems;
        /// <summary>
        /// True from the start of a purchase until its success, fail or cancel callback runs. While
        /// it is true, store button presses are ignored.
        /// </summary>
        bool pending;
        /// <summary>
        /// Set when any button's time check trips. Update consumes it with a single Refresh per
        /// frame, however many buttons tripped.
        /// </summary>
        bool isDirty = false;
        /// <summary>
        /// The running ScrollToKey coroutine. It is stopped before a new one starts, so only one
        /// scroll animates at a time.
        /// </summary>
        Coroutine animationCoroutine = null;
        /// <summary>
        /// Replaced on every Refresh by SetupRewardButtons, so the ad handlers always act on the
        /// newest instance.
        /// </summary>
        public RewardButton videoAdsButton;
        /// <summary>
        /// Holds both store item buttons and the RewardButton instances added by AddRewardButton. A
        /// fresh list is made on each Refresh and Clear.
        /// </summary>
        List<StoreButton> buttons = new List<StoreButton>();
        /// <summary>
        /// Caches Resources.Load results by layout name, null results included. A missing prefab is
        /// therefore loaded only once, yet logged on every Refresh.
        /// </summary>
        Dictionary<string, GameObject> prefabDict = new Dictionary<string, GameObject>();

        static readonly string kPrefabPath = "UI/Prefabs/Instances/";

        private void SetDirty()
        {
            isDirty = true;
        }

        public override void OpenPopup()
        {
            base.OpenPopup();

            // Refresh runs before the ad handlers are added below. Earlier handlers are removed
            // first, so none is added twice.
            Refresh();

            // Catch any Ads that were missed due to app restart before (completing / confirmation error).
            foreach (var reward in ZenmetorAdsManager.UncollectedRewards)
            {
                Debug.Log("REWARD INFO");
                Debug.Log("Token: " + reward.token);
                Debug.Log("Reward: " + reward.amount);
                ZenmetorAdsManager.RewardPlayer(reward, true);
            }

            if(PlayerPrefs.HasKey(ZenmetorAdsManager.rewardPlayPrefsStr))
            {
                PlayerPrefs.DeleteKey(ZenmetorAdsManager.rewardPlayPrefsStr);
            }
            
            // When the count arrives, OnGetAdsCountSuccess enables or disables the video button
            // and may start preloading an ad.
            ZenmetorAdsManager.GetAdsCountFromServer(() =>
            {
                OnGetAdsCountSuccess();
            });
            
            RemoveAdHandlers();
            ZenmetorAdsManager.OnLoadStart += OnAdsLoadStart;
            ZenmetorAdsManager.OnMaxAdsError += OnMaxAdsError;
            ZenmetorAdsManager.OnAdsLoadFinishedWithError += OnAdsLoadFinishedWithError;
            ZenmetorAdsManager.OnVideoAdsStart += OnVideoAdsStart;
            ZenmetorAdsManager.OnRewardSuccess += OnAdsRewardSuccess;
            ZenmetorAdsManager.OnRewardFailure += OnAdsRewardFailure;
            ZenmetorAdsManager.OnAdsLoadFinishedAndReady += OnAdsLoadFinishedAndReady;
            ZenmetorAdsManager.OnGetTokenFailure += OnGetAdTokenFailure;
        }

        void OnEnable()
        {
        }

        void Update()
        {
            // One timestamp is shared by all buttons in this frame's check.
            long time = CSTime.Now;
            for (int i = 0; i < buttons.Count; i++)
            {
                // The refresh is only flagged here rather than run, because Refresh replaces the
                // buttons list this loop is iterating.
                if (buttons[i].CheckTime(time))
                {
                    SetDirty();
                }
                
                buttons[i].UpdateTimeRemainingLabel();
            }

            if (isDirty)
            {
                isDirty = false;
                Refresh();
            }
        }

        public override void Refresh()
        {
            Clear();
            storeItems = StoreManager.Instance.GetAvailable();
            buttons = new List<StoreButton>();
            for (int i = 0; i < storeItems.Count; i++)
            {
                StoreData data = storeItems[i];
                // Bundle is tested before IAP, so an item that is both goes to bundleGrid. Items
                // of type Unknown are skipped, and any other item that matches no kind falls back
                // to cashGrid.
                RectTransform parent = cashGrid;
                if (data.IsBundle)
                {
                    parent = bundleGrid;

                }
                else if (data.IsIAP)
                {
                    parent = diamondGrid;
                }
                else if (data.IsCash)
                {
                    parent = cashGrid;
                }
                else if (data.IsKey)
                {
                    parent = keyGrid;
                }
                else if (data.type == StoreData.Type.Unknown)
                {
                    continue;
                }
                
                if (!prefabDict.ContainsKey(data.layout))
                {
                    prefabDict[data.layout] = Resources.Load<GameObject>(kPrefabPath + data.layout);
                }

                if (prefabDict[data.layout] == null)
                {
                    Debug.LogError("Missing prefab " + data.layout);
                    continue;
                }

                // Pooled objects can be reused, so the data and the OnPressed callback are
                // reassigned on every spawn.
                GameObject go = PoolManager.SpawnChild(parent, prefabDict[data.layout]);
                StoreButton button = go.GetComponent<StoreButton>();
                button.SetData(data);
                button.OnPressed = OnStoreButtonPressed;
                buttons.Add(button);
            }

            // Reward buttons are added after the store items, so they sit at the end of buttons.
            SetupRewardButtons();

            if (scrollTracking != null)
            {
                scrollTracking.Init();
            }
        }

        void OnDisable()
        {
            Clear();
            RemoveAdHandlers();
        }

        void Clear()
        {
            animationCoroutine = null;
            for (int i = 0; i < buttons.Count; i++)
            {
                // Entries that compare as null, such as destroyed objects, are skipped rather than
                // returned to the pool.
                if (buttons[i] != null)
                {
                    PoolManager.Remove(buttons[i].gameObject);
                }
            }
            buttons = new List<StoreButton>();
            scrollTracking.Clear();
            TapjoyManager.ResetTapjoyButton();
        }

        private void RemoveAdHandlers()
        {
            // Ads
            ZenmetorAdsManager.OnLoadStart -= OnAdsLoadStart;
            ZenmetorAdsManager.OnMaxAdsError -= OnMaxAdsError;
            ZenmetorAdsManager.OnAdsLoadFinishedWithError -= OnAdsLoadFinishedWithError;
            ZenmetorAdsManager.OnVideoAdsStart -= OnVideoAdsStart;
            ZenmetorAdsManager.OnRewardSuccess -= OnAdsRewardSuccess;
            ZenmetorAdsManager.OnRewardFailure -= OnAdsRewardFailure;
            ZenmetorAdsManager.OnAdsLoadFinishedAndReady -= OnAdsLoadFinishedAndReady;
            ZenmetorAdsManager.OnGetTokenFailure -= OnGetAdTokenFailure;
        }

        public void OnStoreButtonPressed(StoreButton button)
        {
            if (pending)
            {
                return;
            }

            StoreData data = button.GetData();
            if (data == null)
            {
                return;
            }

            Action onFail = () =>
            {
                pending = false;
                CrashManager.Log("[StorePopup] - OnFail() - ProductID: " + data.productID + " Uptime:" + Time.realtimeSinceStartup + " seconds");
                PixlogManager.Instance.LogIAPEvent("iap_event_error", data.productID);
                PopupManager.Instance.DismissPopup();

                // After a failure the popup is dismissed, and only IAP items also get an error
                // message.
                if (data.IsIAP)
                {
                    PopupManager.Instance.Message("PURCHASE ERROR", "There was an error, please try again later");
                }
            };

            Action onSuccess = () =>
            {
                pending = false;
                CrashManager.Log("[StorePopup] - OnSuccess() - ProductID: " + data.productID + " Uptime:" + Time.realtimeSinceStartup + " seconds");
                PixlogManager.Instance.LogIAPEvent("iap_event_completed", data.productID);

                // When usingDiamondConfirmConv is set, cash or key purchases reopen StorePopup
                // through the queue after 0.3 seconds instead of refreshing in place. Every other
                // item refreshes here.
                if (StoreManager.usingDiamondConfirmConv && (data.IsCash || data.IsKey))
                {
                    MovementEffects.Timing.CallDelayed(0.3f, () =>
                    {
                        PopupManager.Instance.QueuePopup("StorePopup");
                    });
                }
                else
                {
                    Refresh();
                }

                // Bundles show a toaster after purchase, except for StarterPack.
                if (data.IsBundle && data.type != StoreData.Type.StarterPack)
                {
                    ToasterManager.PushBundleToaster(data);
                }
            };

            Action onCancel = () =>
            {
                pending = false;
                CrashManager.Log("[StorePopup] - OnCancel() - ProductID: " + data.productID + " Uptime:" + Time.realtimeSinceStartup + " seconds");
                PixlogManager.Instance.LogIAPEvent("iap_event_cancel", data.productID);
                Refresh();
            };

            // pending is set before TryPurchase, so a callback that runs synchronously inside
            // TryPurchase still leaves it false afterward.
            pending = true;
            CrashManager.Log("[StorePopup] - OnStoreButtonPressed() - ProductID: " + data.productID + " Uptime:" + Time.realtimeSinceStartup + " seconds");
            PixlogManager.Instance.LogIAPEvent("iap_event_start", data.productID);
            StoreManager.Instance.TryPurchase(data, onSuccess, onFail, onCancel);
        }        

        void SetupRewardButtons()
        {
            string asset1 = "images/storedata/2017/video.png";
            // The initial enabled state comes from IsAvailable. OnGetAdsCountSuccess and the ad
            // event handlers adjust it later.
            videoAdsButton = AddRewardButton(asset1, "Watch a Video", "Earn\nfree Diamonds!", OnVideoAdsPressed, ZenmetorAdsManager.IsAvailable(), string.Empty, "NO VIDEOS\nAVAILABLE");
            
            string asset2 = "images/storedata/2017/offer.png";
            bool tapJoyEnabled = TapjoyUnity.Tapjoy.IsConnected;
            RewardButton button2 = AddRewardButton(asset2, "Complete Offers", "Claim your\nfree Diamonds!", OnTapjoyButtonPressed, tapJoyEnabled, string.Empty, "NOT\nAVAILABLE");
            
            // The survey button is added only when FindAvailableSurveys leaves a CurrentSurvey.
            SurveyManager.Instance.FindAvailableSurveys();
            string asset3 = "images/storedata/2017/survey.png";
            bool surveyAvailable = SurveyManager.Instance.CurrentSurvey != null;
            string surveyBody = string.Empty;
            if(surveyAvailable)
            {
                CurrencyCode rewardType = SurveyManager.Instance.CurrentSurvey.surveyData.MainReward.type;
                int rewardCount = SurveyManager.Instance.CurrentSurvey.surveyData.MainReward.count_i;
                // Example: a MainReward count of 50 gives "Earn\n<size=30>", the currency icon, "
                // 50</size>".
                surveyBody = "Earn\n<size=30>" + TextFormat.CurrencyIcon(rewardType) + " " + rewardCount + "</size>";
                RewardButton button3 = AddRewardButton(asset3, "Take a Survey", surveyBody,
                      OnSurveyButtonPressed, surveyAvailable, "<size=30>No Surveys available\nat this time.</size>", "NOT\nAVAILABLE");
            }
        }

        private RewardButton AddRewardButton(string imagePath, string title, string body, System.Action onPressed, bool enabled, string notAvailText = "", string overlayText = "NOT\nAVAILABLE")
        {
            // Unlike store items, this prefab is loaded on each call rather than cached in
            // prefabDict.
            GameObject go = Resources.Load<GameObject>(kPrefabPath + "RewardButton");
            RewardButton button = PoolManager.SpawnChild(rewardGrid, go).GetComponent<RewardButton>();
            button.SetData(imagePath, title, body, onPressed, enabled, notAvailText, overlayText);
            buttons.Add(button);
            return button;
        }

        public void OnTapjoyButtonPressed()
        {
            TapjoyManager.ShowContent();
        }

        public void OnSurveyButtonPressed()
        {
            SurveyManager.ShowSurvey(SurveyManager.Instance.CurrentSurvey);
        }
        
        public void OnVideoAdsPressed()
        {
            ZenmetorAdsManager.StartLoadingAds(true);
        }

        public void SnapToFree()
        {
            // headers must hold at least four entries, in the order diamond, cash, key, free,
            // matching the indices used by these four methods.
            scrollTracking.SnapTo(headers[3]);
        }

        public void SnapToDiamond()
        {
            scrollTracking.SnapTo(headers[0]);
        }

        public void SnapToCash()
        {
            scrollTracking.SnapTo(headers[1]);
        }
        
        public void SnapToKey()
        {
            scrollTracking.SnapTo(headers[2]);
        }

        public void ScrollToKey(string key)
        {
            if (animationCoroutine != null)
            {
                StopCoroutine(animationCoroutine);
            }
            animationCoroutine = StartCoroutine(ScrollToKeyCoroutine(key));
        }

        private IEnumerator ScrollToKeyCoroutine(string key)
        {
            StoreButton button = null;
            while(button == null)
            {
                // The lookup is retried once per frame until a button with a matching key exists,
                // then the scroll snaps smoothly to it.
                button = buttons.Find(b => { return b.GetData() != null && b.GetData().key == key; });
                yield return 0;
            }
            
            if (button != null)
            {
                yield return StartCoroutine(scrollTracking.SmoothSnap(scrollTracking.GetPosition(button.transform as RectTransform)));
            }

            animationCoroutine = null;
        }

        private void OnGetAdsCountSuccess()
        {
            // Check if we can try and load a video ad.
            bool eligible = UserManager.Instance.AdsCount >= 0 && UserManager.Instance.AdsCount < ZenmetorAdsManager.AdsLimit;
            // The button is eligible only when AdsCount is in the range 0 to AdsLimit minus one.
            // For example, with AdsLimit 5, counts 0 to 4 qualify, while 5 or -1 do not.
            videoAdsButton.EnableDisableButton(eligible);
            
            if(eligible)
            {
                // Preloading here passes false, while a user press in OnVideoAdsPressed passes
                // true.
                ZenmetorAdsManager.StartLoadingAds(false);
            }
        }

        private void OnAdsLoadStart()
        {
            if(ZenmetorAdsManager.Instance.canShowAds)
            {
                videoAdsButton.EnableDisableOverlayText("LOADING\nVIDEO...", true);
            }
        }

        private void OnMaxAdsError(string s)
        {
            // The message from the event becomes the not-available text, and its overlay is shown
            // for 4 seconds.
            videoAdsButton.notAvailableText.text = s;
            videoAdsButton.EnableDisableButton(false);

            videoAdsButton.OnNotAvailabledOverlayPressed(4.0f);
        }

        private void OnGetAdTokenFailure(string s)
        {
            HandleZenmetorAdsBackendError("GET TOKEN ERROR", s);
        }

        private void OnAdsLoadFinishedWithError()
        {
            videoAdsButton.notAvailableText.text = "NO VIDEOS\nAVAILABLE";

            videoAdsButton.OnNotAvailabledOverlayPressed(4.0f);
            // The button is re-enabled after the same 4 second delay.
            videoAdsButton.WaitThenEnableDisableButton(4.0f, true);
        }
        
        private void OnVideoAdsStart()
        {
            videoAdsButton.EnableDisableOverlayText("LOADING\nVIDEO...", false);
        }

        private void OnAdsRewardSuccess()
        {
            // After each reward the button stays enabled only while AdsCount is below AdsLimit.
            videoAdsButton.EnableDisableButton(UserManager.Instance.AdsCount < ZenmetorAdsManager.AdsLimit);

            if(UserManager.Instance.AdsCount >= ZenmetorAdsManager.AdsLimit)
            {
                videoAdsButton.notAvailableText.text = "NO VIDEOS\nAVAILABLE";
            }
        }

        private void OnAdsRewardFailure(string s)
        {
            HandleZenmetorAdsBackendError("REWARD CLAIM ERROR", s);
        }

        void OnAdsLoadFinishedAndReady(Csdk.ZenmetorAds.PlacementEvent p)
        {
            if (ZenmetorAdsManager.Instance.canShowAds)
            {
                // An ad that finished loading is shown only when canShowAds still holds.
                ZenmetorAdsManager.GetTokenThenShowAds(p);
            }
        }



        void HandleZenmetorAdsBackendError(string title, string message)
        {
            // Dismiss the Store Popup and show error message.
            PopupManager.Instance.DismissPopup();
            // The same generic error text is shown whatever error is reported.
            PopupManager.Instance.Message("ERROR", "There was an error with our game server, please try again later");
        }
    }

}
