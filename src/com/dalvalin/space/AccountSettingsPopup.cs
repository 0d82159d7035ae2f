/*
 * Drives the account settings popup. Start fills the version and designer ID labels, the Facebook
 * link status and the notification row, and the public handlers respond to button presses. Each
 * Facebook action first dismisses this popup, then queues a GenericPopup whose button delegates do
 * the sign-out or unlink only after the user confirms. Sign-out logs out of Facebook and logs in
 * to the web service again. Unlink asks the server to remove the mapping for the stored Facebook
 * ID and resets the engine on success. Notifications and support act directly through
 * Engine.notification and the Android email composer.
 */
using UnityEngine;
using UnityEngine.UI;
using MiniJSON;
using Prime31;
using System.Collections.Generic;

namespace com.dalvalin.space
{

public class AccountSettingsPopup : PopupBase
{
    // UI Text
    public Text versionLabel;
    public Text designerIDLabel;

    // UI Buttons
    public Button notificationButton;

    // Facebook Elements
    public Button facebookMainButton;
    public Text facebookStatusText;
    public Button facebookEditButton;
    public Text facebookEditButtonText;
    
    // Notification Elements
    public Text notificationStatusText;
    public Text notificationIcon;

    // Support
    public Button logOutButton;
    public Text logOutText;

    // Need support? Send an email by pressing this button.
    public Button contactSupportButton;

    /// <summary>
    /// Labels are filled once, when the popup starts. Only the notification row is refreshed later,
    /// by ToggleNotification, so the Facebook text shows the login state at the time the popup
    /// opened.
    /// </summary>
    void Start()
    {
        this.SetVersionLabel();
        this.SetFacebookButton();
        this.SetNotificationButton();
    }

    public void OnClearCachePressed() 
    {
        // Cleans Unity's cache, then the game's disk cache over the full 0 to 1 range.
        // AdvancedSettingsPopup covers the same range in two halves.
        Caching.CleanCache();
        GameCache.ClearDiskCache(0f, 1f);
    }

    public void OnHiddenDebugButtonPressed()
    {

    }

    public void OnLogOutFacebookPressed() 
    {   
        // This popup is dismissed before the confirmation is queued. The confirmation's buttons
        // dismiss only the GenericPopup and never reopen these settings.
        PopupManager.Instance.DismissPopup();
        PopupManager.Instance.QueuePopup("GenericPopup", delegate(PopupBase popupBase) {
            GenericPopup genericPopup = popupBase as GenericPopup;
            genericPopup.SetData(new GenericPopup.Message {
                title = "SIGN OUT OF FACEBOOK",
                text = "You will now be switching to the Design Home account on your local device.\n\nAre you sure?",
                boldText = string.Empty,
                buttonDatas = new GenericButton.Data[] {
                    new GenericButton.Data("CANCEL", PopupManager.Instance.DismissPopup),
                    new GenericButton.Data("SIGN OUT", delegate() { 
                        // Order on confirm: log out of Facebook, close the confirmation, then log
                        // in to the web service again so a server session remains.
                        FacebookManager.Instance.LogOut();
                        PopupManager.Instance.DismissPopup();
                        WebServiceManager.Login();
                        // The user is still valid and still in the same game state, change UI/app icon to signify change
                        ToasterManager.DisplayLoggedOutToaster(1);
                    })
                }
            });
        });    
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
                        // The request body is a JSON object with the single key facebook_id, read
                        // from PlayerPrefs, e.g. {"facebook_id":"123"}.
                        Dictionary<string, object> dict = new Dictionary<string, object>();
                        dict.Add("facebook_id", PlayerPrefs.GetString("FacebookID"));
                        WebServiceManager.CallWebService("RemoveMapping", MiniJSON.Json.Serialize(dict), delegate(string data ){
                            // On success the Facebook session ends, any remaining popup is
                            // dismissed and Engine.Reset resets the game.
                            FacebookManager.Instance.LogOut();
                            PopupManager.Instance.DismissPopup(); 
                            Engine.Reset();
                        }, delegate(string error) {
                            // On failure only a message is shown, and the Facebook login is left
                            // as it was.
                            PopupManager.Instance.Message("OOPS", "We were unable to break the link between your Facebook accound and your Design Home account.");
                        }, false);
                    })
                }
            });
        });
    }

    /// <summary>
    /// One button serves both states. When logged in, it opens the sign-out confirmation. When
    /// logged out, it dismisses this popup and starts the login flow.
    /// </summary>
    public void OnFacebookButtonPressed() 
    {   
        if(FacebookManager.Instance.IsLoggedIn) 
        {
            this.OnLogOutFacebookPressed();
        }
        else 
        {
            PopupManager.Instance.DismissPopup();
            // When EnsureFullyLoggedIn calls back, the web service login runs again and a login
            // toaster is shown.
            FacebookManager.Instance.EnsureFullyLoggedIn(()=>{WebServiceManager.Login(); ToasterManager.DisplayLogInToaster(1, true);});
        }        
    }    

    public void OnAdvancedSettingsButtonPressed()
    {
        PopupManager.Instance.DismissPopup();
        // Advanced settings replace this popup rather than stacking on it. The null callback means
        // no setup is done on the new popup.
        PopupManager.Instance.QueuePopup("AdvancedSettingsPopup", null);
    }

    void SetVersionLabel()
    {
        SafeSet.SetText(this.versionLabel, VersionManager.GetVersionLabel());
        // Produces text such as "Designer ID - 42".
        SafeSet.SetText(this.designerIDLabel, "Designer ID - " + UserManager.UserId);
    }

    void SetFacebookButton()
    {
        if(FacebookManager.Instance.IsLoggedIn) 
        {
            // Appends the first name stored in PlayerPrefs when present, e.g. "Linked: Alex".
            // Otherwise the label reads just "Linked".
            this.facebookStatusText.text = PlayerPrefs.HasKey("FirstName") ? "Linked: " + PlayerPrefs.GetString("FirstName") : "Linked";
            this.facebookEditButtonText.text = "SIGN OUT";
        }
        else 
        {          
            this.facebookStatusText.text = "Not Linked";
            this.facebookEditButtonText.text = "SIGN IN";
        }

    }

    void SetNotificationButton()
    {
        // The label text, icon glyph and icon colour all come from one read of the setting, so
        // they always agree.
        bool setting = Engine.notification.NotificationEnabled();
        this.notificationStatusText.text = setting ? "On" : "Off";
        this.notificationIcon.text = setting ? "\uE111" : "\uE110";
        this.notificationIcon.color = (setting ? GameConstants.Colors.ToggleSelectedGreen : GameConstants.Colors.ButtonGrey);
    }

    public void ToggleNotification()
    {
        // Flips the stored setting, then redraws the row from a fresh read.
        Engine.notification.SetNotificationEnabled(!Engine.notification.NotificationEnabled());
        SetNotificationButton();
    }


    public void OnContactSupportToggled() 
    {    
        string toAddress = GameConstants.Strings.SupportFeedbackEmail;
        string subject = "Support & Feedback";
        // The device info from UserManager is placed directly between the prompt and the thank-you
        // line. No separator is added here after it.
        string body = "Please leave the following info, as it will assist us in helping you with your specific issue:\n\n" + UserManager.CollectUserDeviceInfo() + "Thank you for contacting the Design Home team!\n\n[Briefly type your feedback here]\n";
        EtceteraAndroid.showEmailComposer (toAddress, subject, body, false);
    }  
}
}
