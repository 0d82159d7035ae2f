/*
 * Shows a welcome toast with two text lines. On a first login it shows the app icon. Otherwise it
 * shows the user's profile image, with the level and level progress computed from their design
 * value.
 */
using UnityEngine;
using UnityEngine.UI;

using com.dalvalin.space;

public class WelcomeToaster : Toaster {
	public Text textLine1;
    public Text textLine2;
    public Text levelLabel;

    public GameObject appIconContainer;
    public GameObject profileImageContainer;

    public ImageLoader profileImage;

    public UIProgressBar progressBar;

	private WelcomeToasterData mData;

    public class WelcomeToasterData {
		public string textLine1;
        public string textLine2;

        public bool isFirstLogIn;
    }

	#region Toaster implementation

	/// <summary>
	/// Data that is null or not a WelcomeToasterData closes the toast at once.
	/// </summary>
	protected override void SetData(object data) {
		base.SetData(data);
		mData = data as WelcomeToasterData;

        if(mData == null) {
            Close();
            return;
        }

        // Null lines are turned into empty strings on the passed-in object itself, so the caller's
        // data is changed.
        if(mData.textLine1 == null) {
            mData.textLine1 = string.Empty;
        }

        if(mData.textLine2 == null) {
            mData.textLine2 = string.Empty;
        }

        textLine1.text = mData.textLine1;
        textLine2.text = mData.textLine2;

        if(mData.isFirstLogIn) {
            appIconContainer.SetActive(true);
            profileImageContainer.SetActive(false);
        } else {
            appIconContainer.SetActive(false);
            profileImageContainer.SetActive(true);

            SetLevel();
            SetProfileImage(Engine.GameData.userData.GetImageUrl());
        }
	}

    private void SetProfileImage(string url) {
        // A missing profileImage skips the image entirely. An empty URL loads the bundled default
        // image from Resources instead.
        if(profileImage == null) { 
            return;
        }

        profileImage.Clear();

		if (string.IsNullOrEmpty(url)) {
			SetDefaultImage ();
			return;
		}

		profileImage.SetData(url, DownloadType.ServerRender);
    }

    private void SetDefaultImage() {
        profileImage.SetData ("UI/Textures/Default/DefaultProfileImage", DownloadType.Resources);
    }

    /// <summary>
    /// The bar is set from the raw design value between the current and the next level thresholds.
    /// The level number comes from the current level entry.
    /// </summary>
    private void SetLevel() {
        int designValue = Engine.GameData.userData.profile.designValue;

        int levelIndex = UserLevelManager.Instance.GetLevelIndex(designValue);
        UserLevelData curLevel = UserLevelManager.Instance.GetLevelFromIndex(levelIndex);
        UserLevelData nextLevel = UserLevelManager.Instance.GetLevelFromIndex(levelIndex + 1);

        progressBar.Set(designValue, curLevel.designValue, nextLevel.designValue);
        levelLabel.text = curLevel.level.ToString();
    }

    #endregion
}
