/*
 * Shows the advanced account options: unlinking Facebook and clearing caches. Start greys out and
 * disables the unlink row when Facebook is not logged in. It also disables the cache button with a
 * restart notice when GameCache.ShouldClear is true. Clearing runs as a Timing coroutine tied to
 * this GameObject. Over three half-second steps it clears the disk cache in two halves, then
 * cleans Unity's cache. Through SetClearWhenStart it records whether a clear is still pending.
 */
using UnityEngine;
using UnityEngine.UI;
using MiniJSON;
using System.Collections.Generic;
using MovementEffects;

namespace com.dalvalin.space
{

public class AdvancedSettingsPopup : PopupBase
{
    public Button breakFacebookButton;
    public Text breakFacebookText;
    
    public Text footerText;
    public Button cleanCacheButton;
    public Text cacheText;

    void Start()
    {
        if (FacebookManager.Instance.IsLoggedIn)
        {
            breakFacebookText.color = Color.black;
            footerText.color = Color.black;
            breakFacebookButton.interactable = true;
        }
        else
        { 
            breakFacebookText.color = GameConstants.Colors.Grey;
            footerText.color = GameConstants.Colors.Grey;
            breakFacebookButton.interactable = false;
        }

        // When ShouldClear is true, the panel shows the same disabled "RESTART REQUIRED" state
        // that Clearing leaves after a failed clean.
        if(GameCache.ShouldClear())
        {
            cacheText.text = "RESTART REQUIRED";
            cacheText.color = GameConstants.Colors.Grey;
            cleanCacheButton.interactable = false;
        }
    }
    
    public void OnUnlinkFacebookPressed() 
    {   
        PopupManager.Instance.DismissPopup();
        PopupManager.Instance.QueuePopup("GenericPopup", delegate(PopupBase popupBase) {
            GenericPopup genericPopup = popupBase as GenericPopup;
        
            genericPopup.SetData(new GenericPopup.Message {
                title = "ARE YOU SURE?",
                text = "This will unlink your Design Home account from this Facebook account.\n\nYou should only do this if you want to associate your Facebook account with a new Design Home account.",
                boldText = string.Empty,
                buttonDatas = new GenericButton.Data[] {
                    new GenericButton.Data("CANCEL", PopupManager.Instance.DismissPopup),
                    new GenericButton.Data("UNLINK", delegate() { 
                        PopupManager.Instance.DismissPopup(); 
                        Dictionary<string, object> dict = new Dictionary<string, object>();
                        dict.Add("facebook_id", PlayerPrefs.GetString("FacebookID"));
                        // Unlike the account popup's version, success here logs out and resets the
                        // engine without a second DismissPopup call.
                        WebServiceManager.CallWebService("RemoveMapping", Json.Serialize(dict), delegate(string data ){
                            FacebookManager.Instance.LogOut();
                            Engine.Reset();
                        }, delegate(string error) {
                            PopupManager.Instance.Message("OOPS", "We were unable to break the link between your Facebook accound and your Design Home account.");
                        }, false);
                    })
                }
            });
        });
    }  
    
    IEnumerator<float> Clearing()
    {
        // Three passes, each followed by a 0.5 s wait. Pass 0 clears disk range 0 to 0.5, pass 1
        // clears 0.5 to 1, and pass 2 unloads the challenge and cleans Unity's cache.
        int numberCalls = 3;
        int i = 0;
        bool cleared = false;
        cacheText.text = "CLEARING";
        cleanCacheButton.interactable = false;
        while(i < numberCalls)
        {
            // The label grows on each pass: " CLEARING.", then "  CLEARING..", then "
            // CLEARING...".
            cacheText.text = " " + cacheText.text + ".";
            if(i < 2)
            {
                GameCache.ClearDiskCache(i * 0.5f, (i + 1) * 0.5f);      
            }
            else
            {
                Engine.world.Cache.UnloadChallenge();
                // Only this return value decides success. The disk cache calls report nothing that
                // is checked here.
                cleared = Caching.CleanCache();   
            }
            i++;
            yield return Timing.WaitForSeconds(0.5f);
        }
            
        // On success the pending flag is cleared and the button comes back after one second. On
        // failure the flag is set and the button stays disabled.
        if(cleared)
        {
            GameCache.SetClearWhenStart(false);
            cacheText.text = "DONE";
            yield return Timing.WaitForSeconds(1f);
            cacheText.text = "CLEAR CACHE";
            cleanCacheButton.interactable = true;
        }
        else
        {
            GameCache.SetClearWhenStart(true);
            cacheText.text = "RESTART REQUIRED";
            cacheText.color = GameConstants.Colors.Grey;
        }
    }

    public void OnClearCachePressed() 
    {  
        // CancelWith stops the coroutine if this GameObject is destroyed mid-clear.
        // "ClearCacheTime" tags the coroutine in Timing.
        Timing.RunCoroutine(Clearing().CancelWith(gameObject), "ClearCacheTime");
    }
}
}
