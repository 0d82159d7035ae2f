/*
 * Binds a user's name, profile stats, followers and picture to labels. SetData moves the
 * OnDataChanged subscription to the new user, applies the profile stats, and then Refresh updates
 * the name, picture and followers. Later data changes call Refresh again, which reapplies profile
 * stats only for the local user. When the picture loader reports a new image, the picture's rect
 * width is adjusted to match the texture.
 */
using UnityEngine;
using UnityEngine.UI;

namespace com.dalvalin.space
{
	public class UserDataGroup : MonoBehaviour 
	{
		private string m_userId;
		private UserData mUserData;

		public bool social = false;
		public Text userName;
		public Text designValueLabel;
		public Text userLevelLabel;
		public Text starScoreLabel;
		public Text followersLabel;
		public ImageLoader profileImage;

		public UserData UserData{ get { return mUserData; }}

		void Awake()
		{
			if (profileImage != null) {
				profileImage.OnImageChanged += OnImageLoaded;
			}
		}
			
		public void SetData(UserData userData)
		{
			// Null input is ignored, so the current user and its subscription stay in place.
			if (userData == null) {
				return;
			}

			// Unsubscribing from the old user stops its later changes from redrawing this group.
			if (mUserData != null) {
				mUserData.OnDataChanged -= Refresh;
			}
			
			mUserData = userData;
			mUserData.OnDataChanged += Refresh;

			SetProfileData (mUserData.profile);
			Refresh();
		}

		void SetProfileData(ProfileData profileData)
		{
			// A missing profile blanks the name and loads the default picture, leaving the stat
			// labels as they were.
			if (profileData == null) {
				Debug.LogError("no profileData");
				SafeSet.SetText(userName, string.Empty);
        profileImage.Clear();
        SetDefaultImage();
				return;
			}

			SafeSet.SetText(designValueLabel, TextFormat.DesignValue(profileData.designValue));
			SafeSet.SetText(userLevelLabel, profileData.userLevel);
			// For old users with no userLevel data, will fall back to calculating from designValue
			if (profileData.userLevel == 0)
				SafeSet.SetText(userLevelLabel, UserLevelManager.Instance.GetLevelFromDesignValue(profileData.designValue).level);
			SafeSet.SetText(starScoreLabel, TextFormat.Stars(profileData.score));
		}

		void Refresh()
		{
			if (mUserData.user_id == UserManager.MyUserData.user_id) {
				SetProfileData (mUserData.profile);
			}

      SafeSet.SetText(userName, mUserData.GetName());
			SetProfileImage (mUserData.GetImageUrl());
			SetSocial (mUserData.social);
		}

		void SetSocial(SocialInfo socialInfo)
		{
			if (mUserData.social == null) {
				SafeSet.SetText(followersLabel, string.Empty);
				return;
			}

			SafeSet.SetText(followersLabel, TextFormat.Followers(socialInfo.followers));
		}

    void SetProfileImage(string url)
    {
			if (profileImage == null) {
				return;
			}

			// Cleared first, so a null or empty URL ends with the default picture rather than the
			// previous user's.
			profileImage.Clear ();

      if (string.IsNullOrEmpty(url)) {
        SetDefaultImage();
        return;
      }

			profileImage.SetData (url, DownloadType.ServerRender);
	  }

		void SetDefaultImage()
		{
			profileImage.SetData("UI/Textures/Default/DefaultProfileImage", DownloadType.Resources);
		}
	
		public void Clear()
		{
			profileImage.Clear();
		}

		private void OnImageLoaded()
		{
			var texture = profileImage.textureWrapper.texture;
			var rectTransform = profileImage.image.rectTransform;
			ImageUtilities.AdjustRectWidthToTexture (rectTransform, texture);
		}
	}
}
