/*
 * Builds a scrolling feed of enabled challenges split into three sections: live, voting and
 * results. Enabling the component only marks the feed dirty, and the next Update rebuilds it; init
 * rebuilds it at once after initialising the scroll. Each rebuild saves the scroll offset, clears
 * the scroll and sorts the challenges into sections by the current time. It then adds a header and
 * a list for each section and restores the offset, so a refresh does not make the view jump.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace com.dalvalin.space
{
    public class ChallengeFeedScreen : UIScreen
    {
        public UIScrollHeader feedFirstHeader;
        public Color[] headerColors;
        public string[] headerStrings;
        public UIScroll challengeScroll;

        private Vector2 scrollPosition;
        private bool isDirty;

        /// <summary>
        /// The rebuild is deferred to the next Update through the dirty flag instead of being done
        /// here.
        /// </summary>
        private void OnEnable()
        {
            CrashManager.Log("[ChallengeFeedScreen] - onEnable() Uptime:" + Time.realtimeSinceStartup + " seconds");
            PixlogManager.Instance.LogActionItem("GetUserEventStories");
            SetDirty();
        }

        public override void init ()
        {
            base.init();
            challengeScroll.Init();
            Refresh();
        }

        private void Update()
        {
            if (isDirty)
            {
                Refresh();
            }
        }

        private void SetDirty()
        {
            isDirty = true;
        }

        private void Refresh ()
        {
            // The offset is read before Clear so that SetScrollPosition at the end can put the
            // user back where they were.
            scrollPosition = challengeScroll.Scroll.content.anchoredPosition;
            isDirty = false;
            ChallengeManager.Instance.ViewChallenge();
            challengeScroll.Clear(true);

            List<ChallengeData> live = new List<ChallengeData>();
            List<ChallengeData> voting = new List<ChallengeData>();
            List<ChallengeData> results = new List<ChallengeData>();
            
            long now = CSTime.Now;
            GameConstants.Backend backend = WebServiceManager.Backend;
            
            // create challenge lists
            foreach (ChallengeData challenge in ChallengeManager.Instance.challengeList)
            {
                if(!challenge.Enabled)
                    continue;
                
                // A challenge that has not started yet but passes IsChallengeAvailable is listed
                // as live only on the Dev backend. On any other backend it lands in no section,
                // because this branch still matches and the else branches are skipped.
                if(challenge.StartTime > now && ChallengeManager.IsChallengeAvailable(challenge, now))
                {
                    if(backend == GameConstants.Backend.Dev)
                        live.Add(challenge);
                }
                else if(ChallengeManager.IsChallengeAvailable(challenge, now))
                {
                    live.Add(challenge);
                }
                else if(challenge.VoteEndTime > now)
                {
                    voting.Add(challenge);
                }
                else if(challenge.VoteEndTime < now && challenge.VoteEndTime > 0)
                {
                    results.Add(challenge);
                }
            }
            live.Sort(LiveChallengesSort);
            voting.Sort((a,b) => a.VoteEndTime.CompareTo(b.VoteEndTime));
            
            List<List<ChallengeData>> challengeLists = 
                new List<List<ChallengeData>> { live, voting, results };
            
            // Assumes headerStrings and headerColors hold at least three entries each, in the
            // order live, voting, results, which matches challengeLists. Only the first section
            // gets the feedFirstHeader prefab; the other two pass null.
            for(int i = 0; i < 3; i++)
            {
                var data = new ChallengeFeedHeader.FeedHeaderData(headerStrings[i], headerColors[i]);
                if( i == 0)
                {
                    challengeScroll.AddHeader(data, feedFirstHeader);
                }
                else
                {
                    challengeScroll.AddHeader(data, null);
                }
                challengeScroll.AddList(challengeLists[i]);
            }

            challengeScroll.SetScrollPosition(scrollPosition);
            challengeScroll.Refresh();
        }

        public override void TransitionToSelf(object o)
        {
            base.TransitionToSelf(o);
            challengeScroll.ScrollToPositionAnimated(Vector2.zero);
        }

        public void DebugSetScrollPosition(float value)
        {
            var vector = new Vector2(0f, value);
            challengeScroll.Scroll.normalizedPosition = vector;
            challengeScroll.Refresh();
        }

        /// <summary>
        /// Daily challenges sort ahead of every other category, and ties fall back to the earlier
        /// EndTime. For example, a Weekly ending at 100 and a Daily ending at 500 sort Daily first.
        /// Two non-Daily challenges of different categories compare by EndTime alone.
        /// </summary>
        public static int LiveChallengesSort(ChallengeData a, ChallengeData b)
        {
            if(a.Category != b.Category)
            {
                if(a.Category == ChallengeCategory.Daily)
                    return -1;
                
                if(b.Category == ChallengeCategory.Daily)
                    return 1;
            }
            
            return a.EndTime.CompareTo(b.EndTime);
        }
    }
}
