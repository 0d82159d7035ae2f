using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using com.dalvalin.space;
using UnityEngine;
using Xunit;

namespace Space.Tests
{
    /// <summary>Voting on design pairs, an entered challenge's results, the leaderboards and a design's info.</summary>
    public class VotingJobsTests
    {
        static GameHost Load()
        {
            var host = new GameHost();
            JobAssets.Add();
            host.LoadToGame();
            return host;
        }

        /// <summary>The config flag as the game data would set it; VotingServices reads it again at the next vote.</summary>
        static void BatchVoting(bool on)
        {
            Engine.GameData.config["CLIENT_BATCH_VOTING"] = on;
            typeof(VotingServices).GetField("_usingBatchVoting", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        /// <summary>The scores of a challenge's designs as its top designs give them, best first.</summary>
        static float[] Scores(GameHost host, int challengeId)
        {
            WebResponseData top = null;
            LeaderboardServices.FetchTopDesigns(challengeId, r => top = r);
            host.RunUntil(() => top != null, "the top designs");
            return Util.GetList(top.data, "leaderboard").Select(e => new EntryData((Dictionary<string, object>)e).score).ToArray();
        }

        static bool KeysAgreeWithTheServer(GameHost host)
        {
            bool? agree = null;
            UserManager.CheckIfKeysAreCorrect(change => agree = false, () => agree = true);
            host.RunUntil(() => agree != null, "the keys from user");
            return agree.Value;
        }

        [Fact]
        public void VotingOnEachPairFromTheVoteScreenEarnsAKey()
        {
            using (var host = Load())
            {
                BatchVoting(false);
                var voting = VotingManager.Instance;
                ScreenManager.Instance.Transition("VoteStartScreen");
                host.RunUntil(() => voting.CurrentVotingData != null, "the pairs to judge");
                Assert.Equal(202, voting.GetCurrentChallenge().Id);
                Assert.Equal(2, voting.CurrentVotingData.voting_pairs.Length);

                ((VoteStartScreen)ScreenManager.Instance.OpenScreen).OnVotePressed();
                var screen = (VoteScreen)ScreenManager.Instance.OpenScreen;
                var top = screen.GetComponentsInChildren<VotePanel>()[0];
                for (int pair = 0; pair < 2; pair++)
                {
                    host.RunUntil(() => top.Data == voting.CurrentPair?[0], "pair " + pair);
                    top.OnPanelPressed();
                    host.RunUntil(() => !voting.VotePending, "the vote");
                    top.OnVoteAnimationFinished();
                }

                host.RunUntil(() => ScreenManager.Instance.OpenScreen is VoteStartScreen, "the vote start screen");
                Assert.Equal(11, UserManager.MyUserData.Keys);
                Assert.True(KeysAgreeWithTheServer(host));
                Assert.Equal(new[] { 5f, 5f, 0f, 0f }, Scores(host, 202));
            }
        }

        [Fact]
        public void BatchVotingSendsTheRoundAtItsLastPairAndAFailedVoteRechecksTheKeys()
        {
            using (var host = Load())
            {
                BatchVoting(true);
                var voting = VotingManager.Instance;
                voting.FetchVotingData();
                host.RunUntil(() => voting.CurrentVotingData != null, "the batch to judge");
                voting.SubmitVote(voting.CurrentPair[0]);
                host.RunUntil(() => voting.PairIndex == 1, "the first vote, kept here");
                Assert.Equal(new[] { 0f, 0f, 0f, 0f }, Scores(host, 202));
                voting.SubmitVote(voting.CurrentPair[0]);
                host.RunUntil(() => voting.IsCompleted, "the batch");
                Assert.Equal(new[] { 5f, 5f, 0f, 0f }, Scores(host, 202));
                Assert.Equal(11, UserManager.MyUserData.Keys);

                voting.FinishVoting();
                voting.FetchVotingData();
                host.RunUntil(() => voting.CurrentVotingData != null, "the next batch");
                bool again = false;
                VotingServices.PrepForJudging(json => again = true);
                host.RunUntil(() => again, "a newer batch for the same player");
                UserManager.MyUserData.SetCurrency(CurrencyCode.Keys, 0);
                foreach (var pair in voting.CurrentVotingData.voting_pairs)
                {
                    voting.SubmitVote(pair[0]);
                    host.RunUntil(() => !voting.VotePending, "the vote");
                }
                Assert.Null(voting.CurrentVotingData);
                host.RunUntil(() => UserManager.MyUserData.Keys == 11, "the keys from user");
            }
        }
    }
}
