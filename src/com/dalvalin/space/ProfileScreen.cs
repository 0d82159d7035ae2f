/*
 * Runs the player's profile screen: profile data, a level bar, an editable name with a pencil icon
 * after it, the profile picture with a background copy, and an inbox tab inside a UIScroll. init
 * adds a header cell, and its first instance becomes TabHeader, which later code checks against
 * null. Each frame, Update asks MailManager for more mail when the inbox tab is scrolled to the
 * bottom. It also shows the spinner while a fetch is pending and moves the pencil. Opening mail
 * goes through MailManager.ReadMail and then through a handler chosen by message type.
 * UserManager, MailManager and image-loader events keep the picture and inbox up to date.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UInput = UnityEngine.Input;
using UnityEngine.UI;

namespace com.dalvalin.space
{
    public class ProfileScreen : UIScreen
    {
        #region Public variables

        const float maxFill = 0.75f;

        public UIScroll uiScroll;
        public UIProgressBar lvlBar;
        public InputField userNameInput;
        public ImageLoader profileImage;
        public RawImage backgroundImage;
        public GameObject backgroundGroup;
        public RectTransform pencilIconTransform;
        public RectTransform textRect;
        public Text nameLabel;
        public Text noMessagesLabel;
        public ProfileTabHeaderLayout tabLayout;
        public DesignButton designLayout;
        public InventoryItemButton inventoryLayout;
        public InboxPanel inboxPanel;
        public UserDataGroup profileGroup;
        public GameObject spinner;
        public GameObject[] followerToggles;

        #endregion
        #region Private variables

        /// <summary>
        /// The header cell created in init. TabHeader reads its first instance, so TabHeader only
        /// works after init has run.
        /// </summary>
        ScrollCell cell;
        /// <summary>
        /// Maps mail types to their openers. Any type not listed here falls to MissingHandler.
        /// </summary>
        Dictionary<MailData.Type, Action<MailData>> messageHandler;

        bool scrolling;
        Vector3 oldPos;
        string ProfileKey
        {
            get { return UserManager.MyProfile.image; }
        }

        ProfileTabHeaderLayout mTabHeader;
        /// <summary>
        /// Caches the component once it is found. While the cell's first instance is empty it
        /// returns null and tries again on the next access.
        /// </summary>
        ProfileTabHeaderLayout TabHeader
        {
            get
            {
                if (mTabHeader != null)
                {
                    return mTabHeader;
                }

                if (cell.instances[0] != null)
                {
                    mTabHeader = cell.instances[0].GetComponent<ProfileTabHeaderLayout>();
                    return mTabHeader;
                }

                return null;
            }
        }

        #endregion

        /// <summary>
        /// Pending state from the previous frame, so the spinner is changed only when the state
        /// flips.
        /// </summary>
        bool mFetchPending;

        #region Unity event functions

        private void Awake()
        {
            messageHandler = new Dictionary<MailData.Type, Action<MailData>>();
            // event_results opens the results screen. The other four listed types open the inbox
            // panel. Dictionary.Add throws on a duplicate key, and each type is added once.
            messageHandler.Add(MailData.Type.event_results, OpenResults);
            messageHandler.Add(MailData.Type.message, OpenMessage);
            messageHandler.Add(MailData.Type.daily_allowance, OpenMessage);
            messageHandler.Add(MailData.Type.gift, OpenMessage);
            messageHandler.Add(MailData.Type.offer, OpenMessage);

            UserManager.OnProfileImageChosen += OnProfileImageChosenHandler;
            UserManager.OnProfileImageChanged += OnProfileImageChangedHandler;
            MailManager.OnMailDeleted += RefreshMail;
            MailManager.OnMailReceived += RefreshMail;
            MailManager.OnMailClaimed += RefreshMail;
            profileImage.OnImageChanged += SetBGImage;
        }

        private void Start()
        {
            Vector2 windowSize = CanvasLayers.Rect.size;
            // Sizes the inbox panel to the canvas width.
            inboxPanel.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, windowSize.x);
        }

        private void OnDestroy()
        {
            UserManager.OnProfileImageChanged -= OnProfileImageChangedHandler;
            MailManager.OnMailDeleted -= RefreshMail;
            MailManager.OnMailReceived -= RefreshMail;
            MailManager.OnMailClaimed -= RefreshMail;
            UserManager.OnProfileImageChosen -= OnProfileImageChosenHandler;
        }

        private void Update()
        {
            if (TabHeader != null && TabHeader.state == ProfileTabHeaderLayout.TabState.Inbox &&
                    MailManager.Instance != null && !MailManager.Instance.RetrievedAllMessages)
            {
                // A normalized y of 0 means the list is scrolled to the bottom. Requiring no
                // pending fetch and not all messages retrieved keeps one request out at a time.
                if (uiScroll.Scroll.normalizedPosition.y <= 0f && !mFetchPending)
                {
                    CrashManager.Log("[ProfileScreen] - Update() Uptime:" + Time.realtimeSinceStartup + " seconds");
                    MailManager.Instance.FetchMail(false);
                }
            }

            // Only the inbox tab counts as pending; see IsPending.
            bool isFetchPending = IsPending();

            if (isFetchPending != mFetchPending)
            {
                mFetchPending = isFetchPending;
                SetLoadingSpinner();
            }

            // Runs every frame so the pencil follows the current width of the name.
            SetPencilPosition();
        }

        #endregion
        #region  Public Methods

        public override void init()
        {
            base.init();
            uiScroll.Init();
            // The scroll is refreshed after adding the header and before TabHeader is read below.
            cell = uiScroll.AddHeader(null, tabLayout);
            uiScroll.Refresh();
            TabHeader.SetData(UserManager.MyUserData);
            TabHeader.Refresh();
        }

        void OnProfileImageChosenHandler()
        {
            // Shows the newly chosen texture right away, before the server render is fetched.
            Texture2D tex = UserManager.Instance.profileTexture.texture;
            profileImage.Clear();
            profileImage.SetTexture(tex);
        }
        void OnProfileImageChangedHandler()
        {
            profileImage.SetData(ProfileKey, DownloadType.ServerRender);
        }

        public override bool OnBackPressedHandler()
        {
            // The first Back press closes an open inbox panel and returns true to consume the
            // press. Otherwise it returns false and leaves the press to the caller.
            if (inboxPanel.gameObject.activeSelf && !inboxPanel.IsClosing)
            {
                inboxPanel.StartDismiss();
                return true;
            }

            return false;
        }

        public override void open()
        {
            base.open();
            PixlogManager.Instance.LogUserProfilePanel();
            UserData userData = UserManager.MyUserData;
            profileGroup.SetData(userData);
            CrashManager.Log("[ProfileScreen] - open() userData" + userData.ToString() + " Uptime:" + Time.realtimeSinceStartup + " seconds");

            // The followers toggles stay hidden unless the config flag is present and true.
            bool followersAvailable = Util.GetBool(Engine.GameData.config, "FEATURE_FOLLOWERS", false);

            for (int i = 0; i < followerToggles.Length; i++)
            {
                SafeSet.SafeSetActive(followerToggles[i], followersAvailable);
            }

            inboxPanel.gameObject.SetActive(false);
            MailManager.Instance.FetchMail(true);
            UserManager.FetchMyEntries(0, 20, null);
            uiScroll.SetScrollPosition(Vector2.zero);

            if (TabHeader != null)
            {
                // When there is unread mail, the tab group opens on toggle index 1.
                if (MailManager.Instance.UnreadCount > 0)
                {
                    TabHeader.menuTabGroup.ActiveToggle = 1;
                }

                TabHeader.Refresh();
            }

            int currentValue = UserManager.MyProfile.designValue;
            // Level bar
            int currentLevelIdx = UserLevelManager.Instance.GetLevelIndex(currentValue);
            UserLevelData currentLevel = UserLevelManager.Instance.GetLevelFromIndex(currentLevelIdx);
            UserLevelData nextLevel = UserLevelManager.Instance.GetLevelFromIndex(currentLevelIdx + 1);
            lvlBar.Set(currentValue, currentLevel.designValue, nextLevel.designValue);

            SafeSet.SetText(profileGroup.designValueLabel, TextFormat.DesignValue(userData.profile.designValue));
            userNameInput.text = UserManager.UserName;
            // Runs validation so the field shows the validated form of the stored name.
            OnInputFieldChanged(UserManager.UserName);

            // While a new picture is pending, the texture set by OnProfileImageChosenHandler is
            // kept instead of reloading the server render.
            if (!UserManager.Instance.ProfilePicPending)
            {
                profileImage.SetData(ProfileKey, DownloadType.ServerRender);
            }
        }

        private void OnEnable()
        {
            SetBGImage();
            MailManager.Instance.CloseCurrent();
        }

        public void OnSettingsPressed()
        {
            PopupManager.Instance.QueuePopup("AccountSettingsPopup", null);
        }

        public void OnSubmitName(string s)
        {
            // An empty trimmed name puts the stored name back in the field. SetUserName is still
            // called with the trimmed string either way.
            s = s.Trim();

            if (string.IsNullOrEmpty(s))
            {
                userNameInput.text = UserManager.UserName;
                OnInputFieldChanged(UserManager.UserName);
            }

            UserManager.SetUserName(userNameInput, s, true);
        }

        // Once the profile image is loaded, set the background
        private void SetBGImage()
        {
            // Set back ground image size based off the texture aspect ratio
            backgroundImage.texture = profileImage.image.texture;
            // The background shows only when a texture is loaded and it is not the loader's
            // default image.
            backgroundGroup.SetActive(backgroundImage.texture != null && backgroundImage.texture != profileImage.defaultImage);
            ImageUtilities.AdjustRectHeightToTexture(backgroundImage.rectTransform, profileImage.image.texture);
        }

        // Don't allow special characters into the string
        public void OnInputFieldChanged(string s)
        {
            // Validate the string
            string validatedString = TextFormat.ValidateName(s);

            // If the validated string is different
            if (s != validatedString)
            {
                userNameInput.text = validatedString;
            }
        }

        public void SetPencilPosition()
        {
            // The text's preferred width is measured at the canvas scale, divided back into layout
            // units, and capped at the rect width. At scale 2, 300 px becomes 150. With a 120-wide
            // rect that gives 120, so the pencil sits at 124.
            TextGenerationSettings settings = nameLabel.GetGenerationSettings(textRect.rect.size);
            float scale = CanvasLayers.Instance.canvas.scaleFactor;
            settings.scaleFactor = scale;

            float width = nameLabel.cachedTextGenerator.GetPreferredWidth(nameLabel.text, settings) / scale;
            width = Mathf.Min(width, textRect.rect.width);

            if (string.IsNullOrEmpty(nameLabel.text))
            {
                pencilIconTransform.localPosition = new Vector3(0f, 0f, 0f);
                return;
            }

            pencilIconTransform.localPosition = new Vector3(width + 4, 0f, 0f);
        }

        public void OnProfileImagePressed()
        {
            // Without permissions it only requests them and returns. The user must press again
            // once they are granted.
            if (!Engine.device.HasEnoughPermissions())
            {
                Engine.device.RequestPermissions(PermissionManager.permissionRequestAtProfileCode);
                return;
            }

            UserManager.OpenCameraRoll();
        }

        void RefreshMail()
        {
            if (TabHeader != null)
            {
                spinner.SetActive(false);
                TabHeader.RefreshMail();
            }
        }

        /// <summary>
        /// Overload matching the MailData-carrying mail events; the data itself is not used.
        /// </summary>
        void RefreshMail(MailData mailData)
        {
            RefreshMail();
        }

        public void OpenMessage(MailData mailData)
        {
            inboxPanel.gameObject.SetActive(true);
            inboxPanel.SetData(mailData);
        }

        public void OpenResults(MailData mailData)
        {
            ResultData res = mailData.result;
            ScreenManager.Instance.Transition("ResultsScreen", res, null);
        }

        public void OpenMail(InboxItem inboxItem)
        {
            MailData mailData = inboxItem.Data as MailData;

            if (mailData == null)
            {
                Debug.LogError("cannot Open null mail");

                return;
            }

            // The mail is marked read through MailManager, and OpenMailCallback then picks the
            // opener.
            MailManager.Instance.ReadMail(mailData, OpenMailCallback);
        }

        private void OpenMailCallback(MailData mailData)
        {
            // Falls back to logging an error for types that have no entry in messageHandler.
            Action<MailData> handler = MissingHandler;

            if (messageHandler.ContainsKey(mailData.MessageType))
            {
                handler = messageHandler[mailData.MessageType];
            }

            handler.Invoke(mailData);
        }

        void MissingHandler(MailData mailData)
        {
            Debug.LogError("No handler found for type " + mailData.MessageType);
        }

        public void OnInfoPressed()
        {
            PopupManager.Instance.QueuePopup("UserLevelInfoPopup", null);
        }

        private void SetLoadingSpinner()
        {
            spinner.SetActive(mFetchPending);

            if (mFetchPending)
            {
                RectTransform content = uiScroll.Scroll.content;
                // Grows the content by the spinner height plus 8 and moves the spinner last, so it
                // appears below the list.
                content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, content.rect.size.y + spinner.GetComponent<RectTransform>().sizeDelta.y + 8);
                spinner.transform.SetAsLastSibling();
            }
        }

        private bool IsPending()
        {
            if (TabHeader != null && TabHeader.state == ProfileTabHeaderLayout.TabState.Inbox)
            {
                // Outside the inbox tab, a pending mail fetch is ignored and the spinner stays
                // off.
                return MailManager.Instance.FetchPending;
            }

            return false;
        }

        #endregion
    }
}
