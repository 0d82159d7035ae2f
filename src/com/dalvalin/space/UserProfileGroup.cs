using UnityEngine;
using UnityEngine.UI;

namespace com.dalvalin.space
{
	/// <summary>
	/// Shows a user's name, design value, level, star score and profile picture, and fetches that
	/// user's entries through UserManager.
	/// </summary>
	public class UserProfileGroup : MonoBehaviour
	{
		private string m_userId;

		public Text userName;
		public Text designValueLabel;
		public Text userLevelLabel;
		public Text starScoreLabel;
		public ImageLoader profileImage;

		private UserData mUserData;
		public UserData UserData
		{
			get
			{
				return mUserData;
			}
		}

		/// <summary>
		/// userData must not be null, because its profile is read right away.
		/// </summary>
		public void SetUserData(UserData userData)
		{
			mUserData = userData;
			SetProfileData(mUserData.profile);
		}

		public void SetProfileData(ProfileData profileData)
		{
			// A null profile clears only the name and image and leaves the other labels as they
			// were.
			if(profileData == null)
			{
				Debug.LogError("profileData is null");
				SafeSet.SetText(userName, string.Empty);
				profileImage.Clear();
				return;
			}
			// Makes sure the profile has a UserData object to be stored in.
			if(mUserData == null)
				mUserData = new UserData();
			
			mUserData.profile = profileData;

			SafeSet.SetText(userName, profileData.name);
			SafeSet.SetText(designValueLabel, TextFormat.DesignValue(profileData.designValue));
			SetProfileImage(profileData.image);
			SafeSet.SetText(userLevelLabel, profileData.userLevel);
			// A level of 0 is replaced with the level derived from the design value.
			if(profileData.userLevel == 0)
				SafeSet.SetText(userLevelLabel, 
					UserLevelManager.Instance.GetLevelFromDesignValue(profileData.designValue).level);	
			SafeSet.SetText(starScoreLabel, TextFormat.Stars(profileData.score));
		}

		//profile image
		void SetProfileImage(string url)
		{
			// Without an ImageLoader nothing is loaded.
			if (profileImage == null) 
				return;
			
			profileImage.Clear();
			
			if(string.IsNullOrEmpty(url))
			{
				// An empty URL falls back to the bundled default picture.
				SetDefaultImage();
				return;
			}
			
			profileImage.SetData(url, DownloadType.ServerRender);
		}
		
		void SetDefaultImage()
		{
			profileImage.SetData("UI/Textures/Default/DefaultProfileImage", DownloadType.Resources);
		}

		public EntryData GetEntryData(int id)
		{
			EntryData entryData;
			// TryGetValue leaves entryData at its default value, so a missing id returns null.
			mUserData.entryDict.TryGetValue(id, out entryData);
			return entryData;
		}

		public void FetchEntry(int i)
		{
			// Requests a window around i: for i = 15 that is entries 5 to 35.
			UserManager.FetchEntries(mUserData, i - 10, i + 20);
		}
		
		public void FetchEntries(int start, int end)
		{
			UserManager.FetchEntries(mUserData, start, end);
		}

	}
}
