/*
 * Presents the level-up celebration for the player's current level. OnEnable finds the level index
 * for the profile's userLevel, fills the previous and new level numbers, title, description and
 * reward image, loads the profile picture, and then counts item rewards per category to fill the
 * unlock labels. Whenever the profile ImageLoader raises OnImageChanged, SetBGImage copies its
 * texture into the background. The effects animation plays once opening finishes.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;

namespace com.dalvalin.space
{
    public class UserLevelUpPopup : PopupBase 
    {
        /// <summary>
        /// Category id compared in SetUnlockText to choose the plant wording.
        /// </summary>
        const int plantCategory = 103;
        const float maxFill = 0.75f;  // How full in the gauge will get at each step.  Make this lower to have more empty at each step.

        public Animator effectsAnimator;
        public ImageLoader profileImage;
        public ImageLoader rewardImage;
        public RawImage profileBGImage;
        public GameObject profileBGGroup;
        public Text descriptionLabel;
        public Text titleLabel;
        public Text previousLevelLabel;
        public Text levelLabel;
        public Text[] unlocksLabels;

        UserLevelData mData;
        int mLevelIndex;

        /// <summary>
        /// In both unlock formats, {0} is the count, {1} the category name and {2} the plural
        /// suffix.
        /// </summary>
        static readonly string kUnlockPlantString = "{0} New {1}{2} unlocked!";
        static readonly string kUnlockPieceString = "{0} New Piece{2} of {1} unlocked!";
        static readonly string lvlUpDescription = "You have achieved Level {0} with a Design Value of over {1}.  You have earned the following rewards:";

        public override void Awake()
        {
            base.Awake();
            profileImage.OnImageChanged += SetBGImage;
            
        }

        void OnEnable()
        {
            mLevelIndex = UserLevelManager.Instance.FindLevelIndex(UserManager.MyProfile.userLevel);
            mData = UserLevelManager.Instance.GetLevelFromIndex(mLevelIndex);
            
            profileImage.SetData(UserManager.MyProfile.image, DownloadType.ServerRender);
            int level = mData.level;
            // The previous level is shown as the level minus one, not read from data.
            previousLevelLabel.text = (level - 1).ToString();
            levelLabel.text = level.ToString();
            SafeSet.SetText(titleLabel, mData.title);

            descriptionLabel.text = string.Format(lvlUpDescription, mData.level.ToString(), TextFormat.DesignValue(mData.designValue));

            string url = TextFormat.UserLevelImage(level, mData.image_version);
            rewardImage.SetData(url, DownloadType.WWW);

            SetUnlockText();
        }

        void SetUnlockText()
        {
            Dictionary<ItemCategory, int> itemUnlockCounter = new Dictionary<ItemCategory, int>();
            
            // Only Item rewards whose furniture and category both resolve are counted; all others
            // are skipped without a message.
            for (int i = 0; i < mData.rewards.Length; i++)
            {
                if (mData.rewards[i].type != CurrencyCode.Item)
                {
                    continue; 
                }
                
                FurnitureData furnitureData = ItemManager.GetByItemID(mData.rewards[i].item_id);
                if (furnitureData == null)
                {
                    continue;
                }
                
                ItemCategory itemCategory = null;
                Engine.GameData.itemCategoryDict.TryGetValue(furnitureData.category, out itemCategory);
                if (itemCategory == null)
                {
                    continue;
                }
                int currentCount = 0;
                itemUnlockCounter.TryGetValue(itemCategory, out currentCount);
                // TryGetValue leaves currentCount at 0 for a new category, so the first hit stores
                // 1.
                itemUnlockCounter[itemCategory] = currentCount + 1;
            }
            
            // Labels follow the dictionary's enumeration order. Surplus labels are hidden, and
            // categories beyond the label count are not shown.
            List<KeyValuePair<ItemCategory, int>> list = itemUnlockCounter.ToList();

            for (int i = 0; i < unlocksLabels.Length; i++)
            {
                bool active = i < list.Count;

                unlocksLabels[i].gameObject.SetActive(active);
                if (!active)
                {
                    continue;
                }

                var kv = list[i];
                
                string categoryName = kv.Key.name;
                int count = kv.Value;
                string plural = count > 1 ? "s" : string.Empty;

                string formatString = kUnlockPieceString;
                if (kv.Key.id == plantCategory)
                {
                    formatString = kUnlockPlantString;
                    // The last character of the plant category name is trimmed, so the name must
                    // be at least one character long. Example: "Plants" with count 1 gives "1 New
                    // Plant unlocked!", and with count 2 gives "2 New Plants unlocked!".
                    categoryName = categoryName.Substring(0, categoryName.Length - 1);
                }

                // Example for other categories: 3 items in "Chairs" give "3 New Pieces of Chairs
                // unlocked!".
                unlocksLabels[i].text = string.Format(formatString, count, categoryName, plural);
            }
        }

        public override object GetData()
        {
            return base.GetData();
        }

        void SetBGImage()
        {
            profileBGImage.texture = profileImage.image.texture;
            // The background group shows only when a texture wrapper exists and its texture is not
            // the loader's defaultImage.
            profileBGGroup.SetActive(profileImage.textureWrapper != null && profileImage.textureWrapper.texture != profileImage.defaultImage);
        }

        public override void OpenFinished()
        {
            base.OpenFinished();
            effectsAnimator.Play("LevelUpProfileEffect");
        }

        public void OnInfoPressed()
        {
            PopupManager.Instance.OpenPopup("UserLevelInfoPopup");
        }
    }
}
