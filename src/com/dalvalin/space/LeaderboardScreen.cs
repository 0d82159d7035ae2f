/*
 * Runs the leaderboard screen: a carousel of top designs grouped under challenge headers, above a
 * vertical list of leaderboard panels taken from a pool. open() updates a PlayerPrefs counter,
 * resets the scroll position and the panels, then calls Refresh. Refresh sends two separate server
 * requests. One callback rebuilds the carousel and the other discards and respawns the panels. The
 * leaderboards list is the shared state: the fetch callback refills it, close() clears its grids,
 * and GetLeaderScroll/GetScrollPosition search it by anchor. A refresh also happens when friends
 * change, or when the following count has changed by the time the screen is re-enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace com.dalvalin.space
{
    public class LeaderboardScreen : UIScreen
    {
        /// <summary>
        /// Config key for the limit used in open(). When the key is absent, Util.GetInt falls back
        /// to 5.
        /// </summary>
        private const string kShowFBCount = "SHOW_LB_FB_COUNT";

        public TopDesignLayout topDesignGroup;
        public ScrollRect mainScroll;
        public LayoutElement topDesignLayoutElement;
        public UICarousel topDesignsGrid;
        public GameObject scrollPrefab;
        public GameObject inviteButton;
        public LeaderboardsSelector selector;
        public GameObject topDesignSpinner;
        public GameObject leaderboardSpinner;

        /// <summary>
        /// Panels spawned by FetchLeaderboardsCallback. Each successful fetch returns them to the
        /// pool and refills the list in server order.
        /// </summary>
        private List<LeaderboardScroll> leaderboards = new List<LeaderboardScroll>();
        private List<EntryData> topDesigns;
        /// <summary>
        /// Following count seen at the last successful leaderboard fetch or re-enable. OnEnable
        /// compares it with the live count to decide whether a refetch is needed.
        /// </summary>
        private int mFollowCount;

        private void Awake()
        {
            mFollowCount = UserManager.MyUserData.social.following;
            // Removed again in OnDestroy, so friend updates stop reaching a destroyed screen.
            UserManager.OnFriendsUpdated += Refresh;
        }

        private void OnDestroy()
        {
            UserManager.OnFriendsUpdated -= Refresh;
        }

        public override void init()
        {
            base.init();
            // The carousel's minimum height is one image (canvas width times imageRatio) plus one
            // header. For example, width 1080, ratio 0.5 and a 60-unit header give 600.
            topDesignLayoutElement.minHeight = CanvasLayers.Rect.width * CanvasLayers.imageRatio + topDesignsGrid.defaultHeader.GetComponent<RectTransform>().rect.height;
            LayoutRebuilder.ForceRebuildLayoutImmediate(mainScroll.content);
            // Captured after the forced rebuild, so the stored position reflects the freshly
            // laid-out content.
            selector.scrollPosition = (selector.transform as RectTransform).anchoredPosition;
        }

        public override void open()
        {
            bool isLoggedIn = FacebookManager.Instance.IsLoggedIn;
            int showFBCount = PlayerPrefs.GetInt(GameConstants.PlayerPrefKeys.ShowLBFBCount);

            // While logged out, the stored count rises until it passes the configured limit. With
            // the default 5 it goes 0 to 6 and then stays at 6, because 6 <= 5 fails. Logging in
            // resets it to 0.
            if (!isLoggedIn)
            {
                int maxCount = Util.GetInt(Engine.GameData.config, kShowFBCount, 5);

                if (showFBCount <= maxCount)
                {
                    showFBCount++;

                    PlayerPrefs.SetInt(GameConstants.PlayerPrefKeys.ShowLBFBCount, showFBCount);
                }
            }
            else if (showFBCount > 0)
            {
                // Written only when nonzero, so an already-reset counter is not written again.
                PlayerPrefs.SetInt(GameConstants.PlayerPrefKeys.ShowLBFBCount, 0);
            }

            mainScroll.content.anchoredPosition = Vector2.zero;
            selector.Update();
            // The spinner stays visible until a successful leaderboard response hides it. Clearing
            // each panel's data keeps old rows from showing while the request is out.
            leaderboardSpinner.SetActive(true);

            foreach (LeaderboardScroll leaderboard in leaderboards)
            {
                leaderboard.SetData(null);
            }

            // Hidden until FetchLeaderboardsCallback re-enables it with the new anchor list.
            selector.gameObject.SetActive(false);
            selector.selector.MoveIndicator(0, -1, false);
            Refresh();
        }

        public override void close()
        {
            base.close();
            // Only the grid contents are cleared. The panels stay in the list until the next
            // successful fetch returns them to the pool.
            foreach (LeaderboardScroll leaderboard in leaderboards)
            {
                leaderboard.grid.Clear();
            }

            topDesignsGrid.Clear();
        }

        private void OnEnable()
        {
            // Catches follow or unfollow changes made while the screen was inactive.
            if (mFollowCount != UserManager.MyUserData.social.following)
            {
                mFollowCount = UserManager.MyUserData.social.following;
                Refresh();
            }

            selector.selector.MoveIndicator(selector.tracking.GetSelectorIndex(), -1, false);
        }

        public void Refresh()
        {
            // The two requests are independent, so their callbacks can arrive in either order.
            LeaderboardServices.FetchTopDesigns(FetchTopDesignsCallback);
            LeaderboardServices.FetchLeaderboards(FetchLeaderboardsCallback);
        }

        private void FetchTopDesignsCallback(WebResponseData webResponse)
        {
            // If the response is unusable, nothing changes: the spinner stays on and the previous
            // carousel remains.
            if (webResponse.success && webResponse.data != null && 
                Util.GetList(webResponse.data, "leaderboard") != null)
            {
                topDesignSpinner.SetActive(false);
                topDesigns = new List<EntryData>();
                List<object> leaderboard = Util.GetList(webResponse.data, "leaderboard");

                for (int i = 0; i < leaderboard.Count; i++)
                {
                    Dictionary<string, object> leaderboardDetail =
                        leaderboard[i] as Dictionary<string, object>;

                    topDesigns.Add(new EntryData(leaderboardDetail));
                }

                topDesignsGrid.Clear();
                // A header is added whenever an entry's challenge id differs from the previous
                // entry's id. Ids 3,3,7,3 therefore produce headers for 3, 7 and 3 again. An
                // unknown challenge gets no header, but its entries are still added.
                int tempChallengeId = -1;
                for (int i = 0; i < topDesigns.Count; i++)
                {
                    if (topDesigns[i].challenge.id != tempChallengeId)
                    {
                        tempChallengeId = topDesigns[i].challenge.id;
                        ChallengeData challengeData = ChallengeManager.Instance.GetChallengeByID(tempChallengeId);

                        if (challengeData != null)
                        {
                            topDesignsGrid.AddHeader(challengeData.Title.ToUpper());
                        }
                    }

                    topDesignsGrid.AddLayout(topDesigns[i]);
                }

                topDesignsGrid.Refresh();
            }
        }

        private void FetchLeaderboardsCallback(WebResponseData webResponse)
        {
            // On failure the existing panels are hidden rather than removed, and the spinner is
            // left showing.
            if (!webResponse.success || webResponse.data == null || 
                Util.GetList(webResponse.data, "leaderboards") == null)
            {
                for (var i = 0; i < leaderboards.Count; i++)
                {
                    SafeSet.SafeSetActive(leaderboards[i].gameObject, false);
                }

                return;
            }

            leaderboardSpinner.SetActive(false);

            // Old panels go back to the pool before new ones are spawned into the same content.
            foreach (LeaderboardScroll leaderboardScrollPanel in leaderboards)
            {
                leaderboardScrollPanel.grid.Clear();
                PoolManager.Remove(leaderboardScrollPanel.gameObject);
            }

            leaderboards.Clear();
            List<object> leaderboardItems = Util.GetList(webResponse.data, "leaderboards");
            List<string> anchors = new List<string>();
            // anchors keeps first-seen order and anchorCache drops repeats. Panel anchors "a",
            // "b", "a", "" yield ["a", "b"].
            HashSet<string> anchorCache = new HashSet<string>();

            for (int i = 0; i < leaderboardItems.Count; i++)
            {
                Dictionary<string, object> leaderboard = leaderboardItems[i] as Dictionary<string, object>;
                LeaderboardScroll leaderboardScroll = PoolManager.SpawnChild(mainScroll.content, scrollPrefab).GetComponent<LeaderboardScroll>();
                (leaderboardScroll.transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, CanvasLayers.Rect.width);
                leaderboardScroll.screen = this;
                // Links the panel's inner scroll to the outer vertical scroll.
                leaderboardScroll.scrollRect.SetParentScroll(mainScroll);
                leaderboardScroll.SetData(leaderboard);
                leaderboards.Add(leaderboardScroll);

                string anchor = leaderboardScroll.anchor;

                if (!string.IsNullOrEmpty(anchor) && !anchorCache.Contains(anchor))
                {
                    anchors.Add(anchor);
                    anchorCache.Add(anchor);
                }
            }

            // Recorded here so the next OnEnable does not trigger a redundant refresh.
            mFollowCount = UserManager.MyUserData.social.following;
            // The layout is rebuilt before the selector receives its anchors, so panel positions
            // read through GetScrollPosition are current.
            LayoutRebuilder.ForceRebuildLayoutImmediate(mainScroll.content);
            selector.gameObject.SetActive(true);
            selector.SetData(anchors);
        }

        public LeaderboardScroll GetLeaderScroll(string anchor)
        {
            // Returns the first panel with this anchor, or null if none has it.
            return leaderboards.Find(lb => lb.anchor == anchor);
        }

        public Vector2 GetScrollPosition(string anchor)
        {
            var lb = leaderboards.Find(_lb => _lb.anchor == anchor);
            // The anchor must belong to a panel in leaderboards, because Find yields null when
            // nothing matches.
            return (lb.transform as RectTransform).anchoredPosition;
        }
    }
}
