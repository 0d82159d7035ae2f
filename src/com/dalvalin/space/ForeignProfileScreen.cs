/*
 * Shows another user's profile: header data, a tab header inside the scroll, a background taken
 * from the profile picture, a follow button and a loading spinner. SetData switches the screen to
 * a new UserData, requests its details and resets the scroll. It also moves OnDataChanged
 * subscriptions from the previous user to the new one, so the follow state and tabs refresh when
 * details arrive. Update polls the user's LookupPending flag each frame and shows or hides the
 * spinner when it changes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace com.dalvalin.space
{
    public class ForeignProfileScreen : UIScreen
    {
        public UIScroll uiScroll;
        public ImageLoader profileImage;
        public RawImage backgroundImage;
        public GameObject backgroundGroup;
        public GameObject spinner;
        public ProfileTabHeaderLayout tabLayout;
        public DesignButton designLayout;
        public InventoryItemButton inventoryLayout;
        public UserDataGroup profileGroup;
        public Text followButtonLabel;
        public Image followButtonBG;
        public Sprite followButtonSprite;
        public Sprite unfollowButtonSprite;
        public GameObject[] followerToggles;
        
        /// <summary>
        /// Returns the signed-in user's image key, not the displayed user's.
        /// </summary>
        private string ProfileKey
        {
            get { return UserManager.MyProfile.image; }
        }

        private UserData mUserData;
        private ProfileTabHeaderLayout mTabHeader;

        /// <summary>
        /// Lazily caches the ProfileTabHeaderLayout from the first instance of the scroll's first
        /// entry, which is the header added in init. It returns null, and retries on the next call,
        /// until that instance exists.
        /// </summary>
        private ProfileTabHeaderLayout TabHeader
        {
            get
            {
                if (mTabHeader != null)
                {
                    return mTabHeader;
                }
                if (uiScroll[0] != null && uiScroll[0].instances[0] != null)
                {
                    mTabHeader = uiScroll[0].instances[0].GetComponent<ProfileTabHeaderLayout>();
                    return mTabHeader;
                }
                return null;
            }
        }
        private bool mFetchPending;

        private void Awake()
        {
            profileImage.OnImageChanged += SetBGImage;
        }

        private void Update()
        {
            // Nothing happens until the tab header instance exists.
            if (TabHeader == null) return;

            // Acts only when the pending state changes, so the spinner setup and content resize
            // run once per transition rather than every frame.
            if (IsPending() != mFetchPending)
            {
                mFetchPending = IsPending();
                SetLoadSpinner();
            }
        }

        public override void init ()
        {
            base.init();
            uiScroll.Init();
            uiScroll.AddHeader(null, tabLayout);
            uiScroll.Refresh();
        }

        private void SetLoadSpinner()
        {
            spinner.SetActive(mFetchPending);
            if (mFetchPending)
            {
                var rt = uiScroll.Scroll.content;
                // Content height grows by the spinner's height plus 8, and the spinner is moved to
                // the last sibling so it sits below the existing content.
                rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical,
                    rt.rect.size.y + (spinner.GetComponent<RectTransform>().sizeDelta.y + 8));
                spinner.transform.SetAsLastSibling();
            }
        }

        public override void SetData(object o)
        {
            base.open();
            //Check to see if we are already setup for this user. 
            if (o == mUserData) return;

            var userData = o as UserData;
            if (userData == null)
            {
                Engine.log.LogInvalidArgument(GetType(), o, typeof (UserData));
                return;
            }

            // The previous user is kept so SetListeners can unsubscribe from it after mUserData is
            // overwritten.
            UserData oldUserData = mUserData;
            mUserData = userData;

            profileGroup.SetData(mUserData);
            UserManager.Instance.FetchUserDetails(mUserData);

            uiScroll.SetScrollPosition(Vector2.zero);
            uiScroll.Refresh();
            // Relies on the header instance built in init already existing at this point.
            TabHeader.SetData(mUserData);
            TabHeader.Refresh();

            SetFollowButton();

            SetListeners(oldUserData, userData);
        }

        private void SetListeners(UserData oldUser, UserData newUser)
        {
            if (oldUser != null)
            {
                // Removing method-group delegates matches on target and method, so unsubscribing
                // works as long as TabHeader is still the same cached instance that was
                // subscribed.
                oldUser.OnDataChanged -= TabHeader.Refresh;
                oldUser.OnDataChanged -= Refresh;
            }
            newUser.OnDataChanged += TabHeader.Refresh;
            newUser.OnDataChanged += Refresh;
        }

        private void Refresh()
        {
            SetFollowButton();
        }
        
        private void SetBGImage()
        {
            backgroundImage.texture = profileImage.image.texture;
            // The background group is shown only when a texture other than the loader's default
            // image has loaded.
            backgroundGroup.SetActive(profileImage.textureWrapper != null && profileImage.textureWrapper.texture != profileImage.defaultImage);
            ImageUtilities.AdjustRectHeightToTexture(backgroundImage.rectTransform, profileImage.image.texture);
        }

        private bool IsPending()
        {
            if (mUserData == null) return false;
            return mUserData.LookupPending;
        }
        
        private void SetFollowButton()
        {
            // The FEATURE_FOLLOWERS config flag defaults to false and drives only the follower
            // toggles. The follow button's visibility depends on whether the user has social data.
            bool feature_followers = Util.GetBool(Engine.GameData.config, "FEATURE_FOLLOWERS", false);
            bool show_button = mUserData.social != null;
            for(int i = 0; i < followerToggles.Length; i++)
            {
                SafeSet.SafeSetActive(followerToggles[i], feature_followers);
            }
            SafeSet.SafeSetActive(followButtonBG, show_button);
            if(!show_button) return;

            // Followed users get the unfollow sprite, white and "FOLLOWING"; others get the follow
            // sprite, FollowBlue and "FOLLOW".
            bool is_followed = mUserData.social.followed;
            SafeSet.SetSprite(followButtonBG, is_followed ? unfollowButtonSprite : followButtonSprite);
            SafeSet.SetColor(followButtonBG, is_followed ? Color.white : GameConstants.Colors.FollowBlue);
            SafeSet.SetText(followButtonLabel, is_followed ? "FOLLOWING" : "FOLLOW");
        }

        public void OnFollowPressed()
        {
            UserManager.ToggleFollow(mUserData);
        }
        
        public void OnReportPressed()
        {
            // The popup receives the displayed user once it is created from the queue.
            PopupManager.Instance.QueuePopup("ReportUserPopup", (popup) => {
                popup.SetData(mUserData);
            });
        }
    }
}
