/*
 * Tab bar for the leaderboard sections. SetData makes one tab per section name and links each to
 * that section's header for scroll tracking, and pressing a tab snaps the scroll to its section.
 * Each frame the header is moved into the scroll viewport once the content passes a set point, and
 * back when it returns.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

namespace com.dalvalin.space
{
    public class LeaderboardsSelector : MonoBehaviour {
    	public LeaderboardScreen screen;
        public RectTransform        tabParent;
        public GameObject           tabPrefab;
        public ScrollRect           scrollRect;
        public RectTransform        headerRect;
        public Selector             selector;
        public ScrollTracking       tracking;
        public Vector3              scrollPosition;
        public List<SelectorTab>    tabs;


        private bool mPopped;
        private List<string> mData;
        public void SetData(object o) {

            mData = o as List<string>;
            selector.tabTexts.Clear();
            tracking.headers.Clear();

            // Add new tabs if they don't exist
            for (int x = tabs.Count; x < mData.Count; x++) {
                var obj = Util.AddChild(tabParent, tabPrefab);
                SelectorTab tab = obj.GetComponent<SelectorTab>();
                tab.index = x;
                tab.SetPressedHandler(MyIntFunction);
                tabs.Add(tab);
            }

            for (int x = 0; x < tabs.Count; x++) {
              bool flag = x < mData.Count;
              var tab = tabs[x];
              tab.index = x;
              tab.gameObject.SetActive(flag);
              if (!flag) continue;
              tab.label.text = mData[x].ToUpper();
              selector.tabTexts.Add(tab.label);
              tracking.headers.Add(screen.GetLeaderScroll(mData[x]).transform as RectTransform);
            }

            tracking.Init();
            selector.Init();

        }

        public void Update() {

            float mScroll = scrollRect.content.anchoredPosition.y;
            float mPinScroll = scrollPosition.y;
            // With scrollPosition.y at -300 the header pops once content y exceeds 300. It is
            // reparented only when that state flips, keeping its world position before its
            // anchored position is zeroed.
            bool test = mScroll > -mPinScroll ;

            if(test != mPopped)
            {
                mPopped = test;
                Transform parent = mPopped? scrollRect.viewport: transform;
                headerRect.SetParent(parent, true);
                headerRect.anchoredPosition = Vector2.zero;
            }
        }
        
        public void MyIntFunction(int i){
            // Hidden sections are not snapped to.
            if(tracking.headers[i].gameObject.activeSelf)
            {
              tracking.SnapTo(tracking.headers[i]);
            }
        }
    }
}
