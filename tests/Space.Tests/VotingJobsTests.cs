/*
 * Plays the voting, results, design info and leaderboard flows on the asset data loaded by
 * JobAssets, tapping through footer, screens and popups and running the host until each server
 * reply arrives. Helpers wait on a condition before each tap, because screens fill in their data
 * over several frames. Scores and KeysAgreeWithTheServer turn callback-based service calls into
 * values by running the host until the callback has set a local. Batch voting depends on a config
 * value plus a cached static field on VotingServices, so BatchVoting writes both and the batch
 * test turns it off again in finally.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using com.dalvalin.space;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Space.Tests
{
    /// <summary>Voting on design pairs, an entered challenge's results, the leaderboards and a design's info.</summary>
    public class VotingJobsTests
    {
        static GameHost Load()
        {
            // Each test builds its own host with the job assets loaded into it.
            return JobAssets.Load(new GameHost());
        }

        /// <summary>The config flag as the game data would set it; VotingServices reads it again at the next vote.</summary>
        static void BatchVoting(bool on)
        {
            Engine.GameData.config["CLIENT_BATCH_VOTING"] = on;
            // Setting the private cache to null by reflection is what forces that reread; a value
            // cached by an earlier test would otherwise win over the config.
            typeof(VotingServices).GetField("_usingBatchVoting", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        /// <summary>The scores of a challenge's designs as its top designs give them, best first.</summary>
        static float[] Scores(GameHost host, int challengeId)
        {
            WebResponseData top = null;
            // The callback only stores the response; the host must run for it to arrive, and top
            // staying null until then is the wait condition.
            LeaderboardServices.FetchTopDesigns(challengeId, r => top = r);
            host.RunUntil(() => top != null, "the top designs");
            // Each leaderboard entry is a raw dictionary from the JSON and is wrapped in EntryData
            // to read its score, keeping the server's order.
            return Util.GetList(top.data, "leaderboard").Select(e => new EntryData((Dictionary<string, object>)e).score).ToArray();
        }

        static bool KeysAgreeWithTheServer(GameHost host)
        {
            bool? agree = null;
            // The first callback is taken as disagreement and the second as agreement; the
            // nullable bool tells not-yet-answered apart from either outcome.
            UserManager.CheckIfKeysAreCorrect(change => agree = false, () => agree = true);
            host.RunUntil(() => agree != null, "the keys from user");
            return agree.Value;
        }

        /// <summary>Taps the vote start screen's vote button once it has pairs to judge.</summary>
        internal static void StartVoting(GameHost host)
        {
            // Both conditions are needed: the start screen can open before the voting data
            // arrives.
            host.RunUntil(() => ScreenManager.Instance.OpenScreen is VoteStartScreen && VotingManager.Instance.CurrentVotingData != null, "the pairs to judge");
            EventSystem.Tap(ScreenManager.Instance.OpenScreen.transform.Find("VoteButton").gameObject);
        }

        /// <summary>Taps the vote screen's top design once it shows the pair being judged, and waits for the vote.</summary>
        internal static void VoteTop(GameHost host)
        {
            var voting = VotingManager.Instance;
            // The first VotePanel is taken as the top design of the pair.
            var top = ScreenManager.Instance.OpenScreen.GetComponentsInChildren<VotePanel>()[0];
            // Waits until the panel shows the current pair's first design, so the tap votes on the
            // pair being judged and not a stale one; the null-conditional keeps waiting while no
            // pair is set.
            host.RunUntil(() => top.Data == voting.CurrentPair?[0], "the pair");
            EventSystem.Tap(top.transform.Find("roomImage/VoteButton").gameObject);
            // VotePending clearing marks the vote as handled, so a following VoteTop finds the
            // next pair.
            host.RunUntil(() => !voting.VotePending, "the vote");
        }

        /// <summary>The footer's vote button, tapped in the shop.</summary>
        static void OpenVoteStartFromTheShop()
        {
            // Going through the shop first means the vote start screen is reached by switching
            // from another footer screen.
            ProfilePrefabs.Tap(Footer.Instance, "Buttons/ShopButton");
            Assert.IsType<ShoppingScreen>(ScreenManager.Instance.OpenScreen);
            ProfilePrefabs.Tap(Footer.Instance, "Buttons/VoteButton");
            Assert.IsType<VoteStartScreen>(ScreenManager.Instance.OpenScreen);
        }

        [Fact]
        public void VotingOnEachPairFromTheVoteScreenEarnsAKey()
        {
            using (var host = Load())
            {
                // With batch voting off, each vote is sent on its own.
                BatchVoting(false);
                var voting = VotingManager.Instance;
                OpenVoteStartFromTheShop();
                host.RunUntil(() => voting.CurrentVotingData != null, "the pairs to judge");
                // Challenge 202 and its two pairs come from the job assets; two votes below finish
                // the round.
                Assert.Equal(202, voting.GetCurrentChallenge().Id);
                Assert.Equal(2, voting.CurrentVotingData.voting_pairs.Length);

                StartVoting(host);
                VoteTop(host);
                VoteTop(host);

                host.RunUntil(() => ScreenManager.Instance.OpenScreen is VoteStartScreen, "the vote start screen");
                // Keys after the two votes; KeysAgreeWithTheServer then checks this client count
                // against the server's.
                Assert.Equal(11, UserManager.MyUserData.Keys);
                Assert.True(KeysAgreeWithTheServer(host));
                // Two votes for the top design leave two designs at 5 and the other two at 0.
                Assert.Equal(new[] { 5f, 5f, 0f, 0f }, Scores(host, 202));
            }
        }

        [Fact]
        public void BatchVotingSendsTheRoundAtItsLastPairAndAFailedVoteRechecksTheKeys()
        {
            using (var host = Load())
            {
                try
                {
                    BatchVoting(true);
                    var voting = VotingManager.Instance;
                    ScreenManager.Instance.Transition("VoteStartScreen");
                    StartVoting(host);
                    VoteTop(host);
                    // With batching the first vote only moves the pair index; the all-zero scores
                    // show nothing reached the server yet.
                    host.RunUntil(() => voting.PairIndex == 1, "the first vote, kept here");
                    Assert.Equal(new[] { 0f, 0f, 0f, 0f }, Scores(host, 202));
                    VoteTop(host);
                    host.RunUntil(() => voting.IsCompleted, "the batch");
                    // The round is sent at its last pair, after which the scores match the
                    // unbatched test.
                    Assert.Equal(new[] { 5f, 5f, 0f, 0f }, Scores(host, 202));
                    Assert.Equal(11, UserManager.MyUserData.Keys);

                    voting.FinishVoting();
                    voting.FetchVotingData();
                    host.RunUntil(() => voting.CurrentVotingData != null, "the next batch");
                    bool again = false;
                    // A newer batch is prepared for the same player behind the one already
                    // fetched; per the test's name, the round voted below then fails.
                    VotingServices.PrepForJudging(json => again = true);
                    host.RunUntil(() => again, "a newer batch for the same player");
                    // Zeroing the local keys makes the recheck visible: only a refresh from the
                    // server brings the count back to 11.
                    UserManager.MyUserData.SetCurrency(CurrencyCode.Keys, 0);
                    StartVoting(host);
                    foreach (var _ in voting.CurrentVotingData.voting_pairs) VoteTop(host);
                    // The voting data is already cleared once the last vote is handled, even
                    // though the send did not succeed.
                    Assert.Null(voting.CurrentVotingData);
                    host.RunUntil(() => UserManager.MyUserData.Keys == 11, "the keys from user");
                }
                finally { BatchVoting(false); }
            }
        }

        [Fact]
        public void AResultsMailOpensTheEnteredChallengesResultsAndCollectsItsPrize()
        {
            using (var host = Load())
            {
                // Challenge 205's voting ends minutes after the server's start: the clock is moved on to it.
                JobAssets.SubmitDesign(host, 205);
                var challenge = ChallengeManager.Instance.GetChallengeByID(205);
                // Checks the assets still put 205's vote end within 600 of now, so moving the
                // server clock past it skips only a short span.
                Assert.InRange(challenge.VoteEndTime - CSTime.Now, 0, 600);
                int diamonds = UserManager.GetWalletValue(CurrencyCode.Diamonds);
                // With server time past the vote end, the following mail fetch brings the results
                // mail.
                JobAssets.ServerTimeAfter(challenge.VoteEndTime);
                var mail = MailManager.Instance;
                mail.FetchMail();
                host.RunUntil(() => mail.inbox.Any(m => m.MessageType == MailData.Type.event_results), "the results mail");

                var inbox = InboxJobsTests.OpenInbox(host);
                // The inbox row is looked up by the results mail's message type.
                EventSystem.Tap(InboxJobsTests.Row(inbox, mail.inbox.First(m => m.MessageType == MailData.Type.event_results).message_type).button.gameObject);
                host.RunUntil(() => ScreenManager.Instance.OpenScreen is ResultsScreen, "the results screen");
                var results = (ResultsScreen)ScreenManager.Instance.OpenScreen;
                Assert.Equal("QUICK REFRESH", results.challengeLabel.text);
                Assert.Equal("0.0", results.scoreLabel.text);
                Assert.Single(results.prizeGrid.GetComponentsInChildren<PrizeButton>(), p => p.gameObject.activeSelf);
                // Opening the results collects the prize: the wallet grows by 5 diamonds with no
                // extra tap.
                Assert.Equal(diamonds + 5, UserManager.GetWalletValue(CurrencyCode.Diamonds));
                // The grid fills asynchronously; of its nine cells the first holds the player's
                // own entry and the second has no data.
                host.RunUntil(() => results.topDesignGrid.GetComponentsInChildren<InfoDesignLayout>().Length == 9, "the top designs");
                var top = results.topDesignGrid.GetComponentsInChildren<InfoDesignLayout>();
                Assert.Equal(UserManager.UserId, ((EntryData)top[0].GetData()).user_id);
                Assert.Null(top[1].GetData());
            }
        }

        [Theory]
        [InlineData(true, 2.9f, 0)]
        [InlineData(true, 3f, 1)]
        [InlineData(true, 4.5f, 2)]
        [InlineData(false, 4.5f, -1)]
        public void TheResultsShowThePrizesTheScoreReachedOrGoBackWithoutTheChallenge(bool withChallenge, float score, int prizes)
        {
            using (var host = Load())
            {
                // The mail is built by hand; the {0} in the URL is the format slot for the render
                // size.
                var mail = new Dictionary<string, object> { { "score", score }, { "image_resize_url", "https://cdn.assets.example/renders/1_{0}.jpg" } };
                if (withChallenge) mail["challenge"] = new Dictionary<string, object> { { "id", 204 }, { "version_i", 1 } };
                ScreenManager.Instance.Transition("ResultsScreen", new ResultData(mail));

                // The screen is fetched through GetScreen rather than OpenScreen, because in the
                // no-challenge case the open screen is already the feed.
                var shown = ((ResultsScreen)ScreenManager.Instance.GetScreen("ResultsScreen").GetComponent<ResultsScreen>()).prizeGrid
                    .GetComponentsInChildren<PrizeButton>().Where(p => p.gameObject.activeSelf).ToList();
                if (prizes < 0)
                {
                    Assert.Equal("SORRY!", ((GenericPopup.Message)PopupManager.Instance.CurrentPopup.Data).title);
                    Assert.Equal("ChallengeFeedScreen", ScreenManager.Instance.OpenScreen.name);
                    return;
                }
                Assert.Equal(prizes, shown.Count);
                // Borders show only when more than one prize is reached.
                Assert.All(shown, p => Assert.Equal(prizes > 1, p.border.activeSelf));
                // Take(prizes) trims the expected labels to the number shown, so 1 keeps only the
                // 3.0 label and 0 none.
                Assert.Equal(new[] { "\uE028 3.0 Prize", "\uE028 4.0 Prize" }.Take(prizes), shown.Select(p => p.starLabel.text));
            }
        }

        /// <summary>Drags the feed to the challenge's row and taps the row, which opens the challenge's info.</summary>
        static void ShowChallengeInfo(int challengeId)
        {
            var scroll = ((ChallengeFeedScreen)ScreenManager.Instance.OpenScreen).challengeScroll;
            var cell = scroll.FindCell(ChallengeManager.Instance.GetChallengeByID(challengeId));
            // Drags by the cell's offset from the content position, scaled to screen units by the
            // scroll's lossy scale, so the row comes into view and gets an instance.
            EventSystem.Drag(scroll.gameObject, new Vector2(0, (cell.position.y - scroll.Scroll.content.anchoredPosition.y) * scroll.transform.lossyScale.y));
            EngineLoop.RunFrames(2);
            // Single also asserts that exactly one instance backs the cell after the drag.
            EventSystem.Tap(cell.instances.Single().transform.Find("ChallengeImageLayout").gameObject);
        }

        [Fact]
        public void AnEntrysInfoShowsItsRenderItemsSponsorSeriesAndWhenItsResultsAreDue()
        {
            using (var host = Load())
            {
                JobAssets.SubmitDesign(host);
                UserManager.FetchMyEntries(0, 20);
                // myEntries is indexed by challenge id; the wait ends once entry 204 has been
                // fetched.
                host.RunUntil(() => UserManager.myEntries[204] != null, "my designs");
                ShowChallengeInfo(204);
                EventSystem.Tap(PopupManager.Instance.CurrentPopup.transform.Find("myDesignGroup/MyDesignButton").gameObject);

                var info = (DesignInfoScreen)ScreenManager.Instance.OpenScreen;
                var entry = UserManager.myEntries[204];
                // The room image key is the entry's resize URL formatted with the full render
                // size.
                Assert.Equal(string.Format(entry.image_resize_url, VotingManager.Instance.RenderFullSize), info.roomImage.textureWrapper.key);
                Assert.Equal("Fresh Start", info.titleLabel.text);
                // An entry still in voting shows the time until results in the score label instead
                // of a score.
                Assert.Equal(ChallengeManager.Instance.GetChallengeByID(204).ResultsTimeRemaining(), info.scoreLabel.text);
                Assert.Equal(TextFormat.Likes(0), info.likesLabel.text);
                Assert.Equal("Greenroom", info.sponsorLabel.text);
                Assert.Equal("Series Home Refresh - Event - 3", info.seriesLabel.text);
                Assert.True(info.userNameLabel.gameObject.activeSelf);
                // Item ids are sorted before comparing, because the grid's order is not part of
                // the check.
                Assert.Equal(new[] { 1002, 1004, 1008 }, Enumerable.Range(0, info.itemGrid.Count).Select(i => ((FurnitureData)info.itemGrid[i]).id).OrderBy(i => i));
            }
        }

        [Fact]
        public void AnEntrysInfoShowsTheScoreOfAJudgedDesignAndHidesTheAuthorOfOneBeingJudged()
        {
            using (var host = Load())
            {
                ShowChallengeInfo(201);
                var popup = (ChallengeInfoPopup)PopupManager.Instance.CurrentPopup;
                host.RunUntil(() => popup.topDesignsGroup.activeSelf, "the challenge's top designs");
                EventSystem.Tap(popup.topDesignsGrid.GetComponentsInChildren<InfoDesignLayout>()[0].gameObject);

                var info = (DesignInfoScreen)ScreenManager.Instance.OpenScreen;
                // A judged design shows a numeric score with its author's name visible and no
                // sponsor label.
                Assert.Equal("3.8", info.scoreLabel.text);
                Assert.Equal("Maple", info.userNameLabel.text);
                Assert.True(info.userNameLabel.gameObject.activeSelf);
                Assert.False(info.sponsorLabel.gameObject.activeSelf);

                // Escape leaves the info screen before switching to voting.
                Input.PressKey(KeyCode.Escape);
                EngineLoop.RunFrames(2);
                var voting = VotingManager.Instance;
                ScreenManager.Instance.Transition("VoteStartScreen");
                StartVoting(host);
                // The second panel holds the pair's other design, matched against CurrentPair[1].
                var panel = ScreenManager.Instance.OpenScreen.GetComponentsInChildren<VotePanel>()[1];
                host.RunUntil(() => panel.Data == voting.CurrentPair[1], "the pair");
                EventSystem.Tap(panel.transform.Find("InfoButton").gameObject);
                info = (DesignInfoScreen)ScreenManager.Instance.OpenScreen;
                // Opened from a vote, the info hides the author and shows the time until results.
                Assert.False(info.userNameLabel.gameObject.activeSelf);
                Assert.Equal(voting.GetCurrentChallenge().ResultsTimeRemaining(), info.scoreLabel.text);
            }
        }

        internal static LeaderboardScreen OpenLeaderboards(GameHost host)
        {
            ProfilePrefabs.Tap(Footer.Instance, "Buttons/LeaderboardButton");
            var screen = (LeaderboardScreen)ScreenManager.Instance.OpenScreen;
            // Both spinners going off marks both the top designs and the leaderboards as loaded.
            host.RunUntil(() => !screen.topDesignSpinner.activeSelf && !screen.leaderboardSpinner.activeSelf, "the leaderboards");
            return screen;
        }

        [Fact]
        public void TheLeaderboardsShowTopDesignsByChallengeAndTheBoardsAskingAGuestToSignIn()
        {
            using (var host = Load())
            {
                // Moving server time past 202's vote end lists its top designs alongside 201's.
                JobAssets.ServerTimeAfter(ChallengeManager.Instance.GetChallengeByID(202).VoteEndTime);
                var screen = OpenLeaderboards(host);

                var headers = screen.topDesignsGrid.scroll.GetComponentsInChildren<UIScrollHeader>().Select(h => h.label.text).OrderBy(t => t);
                Assert.Equal(new[] { "GARDEN LOUNGE", "READING NOOK" }, headers);
                var designs = Enumerable.Range(0, screen.topDesignsGrid.Count).Select(i => ((EntryData)screen.topDesignsGrid[i]).challenge.id);
                // Designs come grouped by challenge: three for 202, then two for 201.
                Assert.Equal(new[] { 202, 202, 202, 201, 201 }, designs);

                Assert.True(screen.GetLeaderScroll("TOP").gameObject.activeSelf);
                var leader = (LeaderboardLayout)screen.GetLeaderScroll("TOP").grid.Instances.First();
                Assert.Equal(TextFormat.DesignValue((int)((LeaderboardData)leader.Data).score), leader.scoreLabel.text);
                Assert.True(screen.GetLeaderScroll("FOLLOWING").gameObject.activeSelf);
                var friends = screen.GetLeaderScroll("FRIENDS");
                Assert.True(friends.cover.activeSelf);
                Assert.False(friends.signInButton.activeSelf);
                Assert.Equal("SIGN IN WITH FACEBOOK TO SEE YOUR FRIENDS!", friends.bodyHeader.text);
                // Each guest visit counts this pref up; at the first visit it holds 1, the cover
                // shows and the sign-in button stays hidden.
                Assert.Equal(1, PlayerPrefs.GetInt(GameConstants.PlayerPrefKeys.ShowLBFBCount));
            }
        }

        [Fact]
        public void TheFollowingBoardNeedsItsFeatureAndAGuestsVisitsBeyondTheConfigCountBringTheSignInButton()
        {
            using (var host = Load())
            {
                // With the followers feature off the FOLLOWING board is hidden.
                Engine.GameData.config["FEATURE_FOLLOWERS"] = false;
                // Starting at 5, this visit makes 6, which per the test's name is past the config
                // count, so the sign-in button replaces the cover.
                PlayerPrefs.SetInt(GameConstants.PlayerPrefKeys.ShowLBFBCount, 5);
                var screen = OpenLeaderboards(host);

                Assert.False(screen.GetLeaderScroll("FOLLOWING").gameObject.activeSelf);
                var friends = screen.GetLeaderScroll("FRIENDS");
                Assert.True(friends.signInButton.activeSelf);
                Assert.False(friends.cover.activeSelf);
                Assert.Equal(6, PlayerPrefs.GetInt(GameConstants.PlayerPrefKeys.ShowLBFBCount));

                ProfilePrefabs.Tap(Footer.Instance, "Buttons/HomeButton");
                OpenLeaderboards(host);
                // The second visit leaves the count at 6; it does not rise further here.
                Assert.Equal(6, PlayerPrefs.GetInt(GameConstants.PlayerPrefKeys.ShowLBFBCount));
            }
        }
    }
}
