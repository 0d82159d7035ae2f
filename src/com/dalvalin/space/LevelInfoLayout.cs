/*
 * Shows the rewards for one user level, locked while the player's level is below it. When locked,
 * a lock icon and white overlay show, the image is half saturated and the title group is half
 * transparent.
 */
using UnityEngine;
using UnityEngine.UI;

namespace com.dalvalin.space {
  public class LevelInfoLayout : UIRowBase {
    public ImageLoader rewardImage;
    public Image whiteOverlay;
    public Text lockIcon;
    public Text levelLabel;
    public Text designValueLabel;
    public CanvasGroup titleGroup;

    private UserLevelData mUserLevelData;
    private string kLevelString = "LEVEL {0} REWARDS";
    protected override void SetData(object o)
    {
      mUserLevelData = o as UserLevelData;
      
      Refresh();
    }

    protected override object GetData()
    {
      return mUserLevelData;
    }

    public override void Refresh() {
      base.Refresh();

      // At player level 4, level 5 is locked and level 4 is not.
      bool locked = UserManager.MyProfile.userLevel < mUserLevelData.level;
      lockIcon.gameObject.SetActive(locked);
      whiteOverlay.gameObject.SetActive(locked);
      rewardImage.SetSaturation(locked ? 0.5f : 1f);

      SafeSet.SetText(designValueLabel, GameConstants.Icons.CollectionOutline + TextFormat.DesignValue(mUserLevelData.designValue));
      string levelTitle = mUserLevelData.levelTitle;
      // Without a custom title the heading is built from the level, as "LEVEL 5 REWARDS".
      if (string.IsNullOrEmpty(levelTitle)) {
        levelTitle = string.Format(kLevelString, mUserLevelData.level);
      }

      SafeSet.SetText(levelLabel, levelTitle.ToUpper());
      // The image file name comes from the level and its image version.
      string pageFile = TextFormat.UserLevelImage( mUserLevelData.level, mUserLevelData.image_version);
      rewardImage.SetData(pageFile, DownloadType.WWW);

      titleGroup.alpha = locked ? 0.5f : 1f;
    }
  }
}
