/*
 * Shows a scrolling list of all user levels. Awake rebuilds the layout, initializes the scroll and
 * adds every entry of LevelsList. ScrollToLevel animates to the entry for a level number over 0.5
 * seconds.
 */
using UnityEngine;
using UnityEngine.UI;

namespace com.dalvalin.space
{
    public class UserLevelInfoPopup : PopupBase 
    {
        public UIScroll uiScroll;

        void Awake()
        {
            base.Awake();
            LayoutRebuilder.ForceRebuildLayoutImmediate(uiScroll.GetComponent<RectTransform>());
            uiScroll.Init();
            uiScroll.AddList(UserLevelManager.Instance.LevelsList);
        }

        public void ScrollToLevel(int level)
        {
            UserLevelData data = UserLevelManager.Instance.FindLevel(level);
            uiScroll.ScrollToDataAnimated(data, 0, 0.5f);
        }
    }
}
