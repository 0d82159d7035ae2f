/*
 * Shows one furniture item with brand and shop links, status icons, a sale timer and a two-tap
 * in-game buy button. SetData fills the view from a FurnitureData: it greys links that have no
 * URL, locks the button below the required level and hides it outside the store window. The first
 * buy tap fades the button to the confirm colour and shows the price. The second tap calls
 * TryPurchaseItem, and the Transaction it returns drives the success, cancel or failure sequence.
 * Button fades run as coroutines tagged "BuyConfirm", killed on enable, on disable and before each
 * success or failure sequence so animations do not overlap.
 */
using MovementEffects;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Prime31;

namespace com.dalvalin.space
{
    public class FurnitureInfoScreen : UIScreen
    {
        public ScrollRect scrollRect;
        public RectTransform infoGroup;
        public RectTransform imageGroup;
        public VerticalLayoutGroup contentLayoutGroup;
        public RectTransform scrollTransform;
        public FurnitureGroup furnitureGroup;
        public Text likesLabel;
        public RectTransform bottomArea;
        public UIGrid topLooksGrid;
        public Text buyButtonText;
        public Image buyButtonBackground;
        public Button buyButton;
        public Color buyButtonConfirmColor;
        public Text BrandText;
        public Text WebsiteText;

        public GameObject newIcon;
        public GameObject prizeIcon;
        public GameObject limitedIcon;
        public GameObject timerIcon;
        public Text timerText;

        public GameObject brandGroup;
        public GameObject levelGroup;

        /// <summary>
        /// True between the first and second buy taps; SetData and BuyFailed reset it.
        /// </summary>
        private bool _confirmBuy = false;

        /// <summary>
        /// BuySuccessful sets this around its SetData call so the refresh leaves the button text,
        /// background and enabled state to the success animation.
        /// </summary>
        private bool _skipSettingBuyButtonText = false;

        private FurnitureData mData;

        public override void init()
        {
            base.init();
            LayoutRebuilder.ForceRebuildLayoutImmediate(infoGroup.transform as RectTransform);
        }

        public override void SetData(object o)
        {
            base.SetData(o);

            mData = o as FurnitureData;
            if(mData == null)
            {
                // Any object other than a FurnitureData returns without changing the view.
                return;
            }

            if(string.IsNullOrEmpty(mData.brandURL))
            {
                // RGB 180/255 (about 0.706) grey marks a brand with no link; the website text uses
                // the same grey.
                BrandText.color = new Color(180.0f/255.0f, 180.0f/255.0f, 180.0f/255.0f);
            }
            else
            {
                BrandText.color = Color.black;
            }

            if(string.IsNullOrEmpty(mData.buyItemURL))
            {
                WebsiteText.color = new Color(180.0f/255.0f, 180.0f/255.0f, 180.0f/255.0f);
            }
            else
            {
                WebsiteText.color = Color.black;
            }


            // A locked item shows a disabled button with the unlock level as its text. The store
            // window is not checked in this case.
            bool IsLocked = (mData.requiredLevel > UserManager.MyProfile.userLevel);

            if(IsLocked)
            {
                SafeSet.SafeSetActive(buyButton.gameObject, true);
                buyButtonBackground.color = Color.white;
                buyButtonText.color = GameConstants.Colors.ButtonGrey;
                buyButtonText.text = "ITEM UNLOCKS AT LEVEL " + mData.requiredLevel;
                buyButton.enabled = false;
                
            }
            else
            {
                if(!_skipSettingBuyButtonText)
                {
                    buyButtonBackground.color = Color.white;
                    buyButtonText.text = "BUY IN-GAME";
                    buyButton.enabled = true;
                }
                _confirmBuy = false;
                // The item is in the store window when it started at or before now and its end
                // time is 0 (no end) or has not passed. For example, start 100, end 0 and now 150
                // shows the button.
                if(mData.storeStartTime <= CSTime.Now && (mData.storeEndTime == 0 || mData.storeEndTime >= CSTime.Now))
                {
                    SafeSet.SafeSetActive(buyButton.gameObject, true);
                    buyButtonText.color = Color.black;
                }
                else
                {
                    SafeSet.SafeSetActive(buyButton.gameObject, false);
                    buyButtonText.color = Color.grey;
                }
            }

            newIcon.SetActive(mData.IsNewItem());
            prizeIcon.SetActive(mData.contentStatus == "Prize");
            limitedIcon.SetActive(mData.contentStatus == "Specialty");

            // The timer shows only for a non-zero end time still in the future; its text is a
            // glyph followed by the short remaining time.
            if (mData.storeEndTime > 0 && mData.storeEndTime > CSTime.Now)
            {
                timerIcon.SetActive(true);
                timerText.text = "\uE055 "+TextFormat.TimeRemainingShort(mData.storeEndTime, true);
            }
            else
            {
                timerIcon.SetActive(false);
            }

            furnitureGroup.SetData(mData);
            // The level group shows only for a required level from 1 up to the highest level
            // UserLevelManager defines.
            bool hasLevel = mData.requiredLevel > 0 && mData.requiredLevel <= UserLevelManager.Instance.maxDefinedLevel;
            bool hasBrand = !string.IsNullOrEmpty(mData.brandURL);
            SafeSet.SafeSetActive(brandGroup, hasBrand);
            SafeSet.SafeSetActive(furnitureGroup.brandLabel, hasBrand);
            SafeSet.SetText(furnitureGroup.brandLabel, mData.brandName);
            SafeSet.SafeSetActive(levelGroup, hasLevel);
            // The rebuild makes preferredHeight below reflect the new content, so the top-looks
            // grid is placed under the info group.
            LayoutRebuilder.ForceRebuildLayoutImmediate(scrollRect.content);
            topLooksGrid.top = infoGroup.GetComponent<VerticalLayoutGroup>().preferredHeight;
            topLooksGrid.Refresh();
        }

        public void OnLikePressed()
        {
            
        }

        public void OnExportPressed()
        {
            
        }

        public void OnBuyPressed()
        {
            CrashManager.Log("[FurnitureInfoScreen] OnBuyPressed() - _confirmBuy: " + _confirmBuy + " Uptime:"+Time.realtimeSinceStartup+" seconds");
            if(_confirmBuy == false)
            {
                // Fades the button over 0.3 s, then writes the confirm text with the cost
                // formatted in the item's currency.
                Timing.RunCoroutine(_FadeTextAndColor(0.3f, buyButtonBackground, buyButtonConfirmColor,
                                                      buyButtonText, Color.white).Append(delegate
                {
                    buyButtonText.text = "CONFIRM   " + TextFormat.Currency(mData.costAmount, (CurrencyCode) mData.costType);
                }),"BuyConfirm");
                // This is set at once rather than after the fade, so a second tap during the fade
                // already starts the purchase.
                _confirmBuy = true;
            }
            else
            {
                // The button is disabled to block repeat taps while the purchase is pending.
                // Cancel re-enables it at once, and success or failure re-enable it at the end of
                // their sequences.
                buyButton.enabled = false;
                ChallengeManager.Instance.TryPurchaseItem(mData, OnFinished);
            }
        }

        private void OnFinished(Transaction t)
        {
            // Checked in order: success, then cancelled; any other result counts as a failure.
            if (t.IsSuccess)
            {
                BuySuccessful();
            }
            else if (t.IsCancelled)
            {
                BuyCanceled();
            }
            else
            {
                BuyFailed();
            }
        }

        private void BuySuccessful()
        {
            _skipSettingBuyButtonText = true;
            SetData(mData);
            _skipSettingBuyButtonText = false;

            // Stops a confirm fade that may still be running before the success sequence starts.
            Timing.KillCoroutines("BuyConfirm");
            // Fades to green over 0.6 s, then shows "OWNED".
            Timing.RunCoroutine(_FadeTextAndColor(0.6f, buyButtonBackground, new Color(0.07f, 0.586f, 0.484f),
                                                  buyButtonText, Color.white).Append(delegate
            {
                buyButtonText.text = "OWNED";
            }),"BuyConfirm");
            buyButton.enabled = false;

            // Begins about four seconds later and fades back to white and black over 1.2 s, then
            // restores "BUY IN-GAME" and re-enables the button. It shares the tag, so enabling or
            // disabling the screen kills it mid-sequence.
            Timing.RunCoroutine(_FadeTextAndColor(1.2f, buyButtonBackground, Color.white,
                                                  buyButtonText, Color.black).Delay(4.0f).Append(delegate
            {
                buyButtonText.text = "BUY IN-GAME";
                buyButton.enabled = true;
            }),"BuyConfirm");

            CrashManager.Log("[FurnitureInfoScreen] BuySuccessful() Uptime:"+Time.realtimeSinceStartup+" seconds");
        }
        
        private void BuyCanceled()
        {
            buyButton.enabled = true;
        }

        private void BuyFailed()
        {
            // Reset so the next tap starts again at the confirm step.
            _confirmBuy = false;
            Timing.KillCoroutines("BuyConfirm");
            // Failure sets the same green as success instantly, then fades back to white after the
            // delay and ends with "TRY AGAIN".
            buyButtonBackground.color = new Color(0.07f, 0.586f, 0.484f);
            buyButtonText.text = "COULD NOT PURCHASE";
            
            Timing.RunCoroutine(_FadeTextAndColor(1.2f, buyButtonBackground, Color.white,
                                                  buyButtonText, Color.black).Delay(4.0f).Append(delegate
            {
                buyButtonText.text = "TRY AGAIN";
                buyButton.enabled = true;
            }),"BuyConfirm");

            CrashManager.Log("[FurnitureInfoScreen] BuyFailed() Uptime:"+Time.realtimeSinceStartup+" seconds");
        }

        public void OnBrandPressed()
        {
            // Indexes the dictionary directly, so brandID must be a key in brandDict. The brand
            // screen opens only when the brand is marked to show in the list.
            BrandData tempBrand = Engine.GameData.brandDict[mData.brandID];
            if(tempBrand.showInList == true)
            {
                ScreenManager.Instance.Transition("BrandInfoScreen", tempBrand);
            }
            CrashManager.Log("[FurnitureInfoScreen] OnBrandPressed() - BrandInfoScreen: "+tempBrand+" Uptime:"+Time.realtimeSinceStartup+" seconds");

        }

        public void OnWebsitePressed()
        {
            if(mData == null || string.IsNullOrEmpty(mData.buyItemURL))
            {
                return;
            }

            CrashManager.Log("[FurnitureInfoScreen] OnWebsitePressed() - ID: " + mData.id + "  Brand ID: " + mData.brandID  + " Uptime:"+Time.realtimeSinceStartup+" seconds");
            PixlogManager.Instance.LogItemClicked(mData.id, mData.brandID);
            
            string url = mData.buyItemURL;
            // When the brand exists and has a non-empty tracking link, that link is appended
            // directly to the buy URL.
            if(Engine.GameData.brandDict.ContainsKey(mData.brandID) == true)
            {
                 string add = Engine.GameData.brandDict[mData.brandID].trackingLink;
                if(string.IsNullOrEmpty(add) == false)
                {
                    url += add;
                } 
            }   

            EtceteraAndroid.showCustomWebView(url, true, false);
        }

        /// <summary>
        /// Each frame, both colours lerp by elapsed time over fadeTime from the colours read at the
        /// start, so a fade continues from whatever colour a previous fade left. With a fadeTime of
        /// 0.3, the colours are halfway at 0.15 s. The loop ends once the elapsed time exceeds
        /// fadeTime.
        /// </summary>
        private IEnumerator<float> _FadeTextAndColor(float fadeTime, Image fadeImage, Color imageDestColor, Text fadeText, Color textDestColor)
        {
            float fadeStart = Time.time;
            Color imageStartColor = fadeImage.color;
            Color textStartColor = fadeText.color;

            while(Time.time - fadeStart <= fadeTime)
            {
                fadeImage.color = Color.Lerp(imageStartColor, imageDestColor, (Time.time - fadeStart)/fadeTime);
                fadeText.color = Color.Lerp(textStartColor, textDestColor, (Time.time - fadeStart)/fadeTime);
                
                yield return Timing.WaitForOneFrame;
            }
        }

        public override void open()
        {
            base.open();
            // A normalized position of (1,1) scrolls the view to its top each time the screen
            // opens.
            scrollRect.normalizedPosition = Vector2.one;
        }
        
        void OnDisable()
        {
            // Killing the tagged coroutines on both disable and enable means re-showing the screen
            // does not resume an old button sequence.
            Timing.KillCoroutines("BuyConfirm");
        }
        
        void OnEnable()
        {
            Timing.KillCoroutines("BuyConfirm");
        }
    }
}
