/*
 * Checks the challenge feed that a returning player reaches through the game's own load, by
 * reading its scroll cells and the rows created for them. OpenFeed leaves the feed as the open
 * screen, and RowAt expects exactly one row instance on a cell. Both tests read challenges and
 * images from the server GameHost starts.
 */
using System.IO;
using System.Linq;
using com.dalvalin.space;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Space.Tests
{
    public class FeedTests
    {
        /// <summary>Boots and loads a returning player to GAME, so the game's own transition opens the feed.</summary>
        static ChallengeFeedScreen OpenFeed(GameHost host)
        {
            PlayerFlows.LoadReturningPlayer(host);
            return Assert.IsType<ChallengeFeedScreen>(ScreenManager.Instance.OpenScreen);
        }

        [Fact]
        public void TheFeedSortsTheChallengesIntoLiveVotingAndResults()
        {
            using (var host = new GameHost())
            {
                var feed = OpenFeed(host);

                var scroll = feed.challengeScroll;
                var cells = Enumerable.Range(0, scroll.Count).Select(i => scroll[i]).ToList();
                // Three headers split the scroll: challenges 205, 204 and 203 sit under the first,
                // 202 under the second and 201 under the third, with higher IDs first.
                Assert.Equal(new[] { 0, 4, 6 }, cells.Where(c => c.isHeader).Select(c => c.index));
                Assert.Equal(new[] { 1, 2, 3, 5, 7 }, new[] { 205, 204, 203, 202, 201 }.Select(id => scroll.FindCell(ChallengeManager.Instance.GetChallengeByID(id)).index));
                Assert.Equal(205, ((ChallengeData)RowAt(scroll, 1).Data).Id);
            }
        }

        [Fact]
        public void AFeedRowShowsTheImageTheServerServes()
        {
            using (var host = new GameHost())
            {
                var feed = OpenFeed(host);
                var loader = ((ChallengeLayout)RowAt(feed.challengeScroll, 1)).challengeImage;

                // The image arrives over several frames; once it is set, the spinner and the
                // failure popup must be hidden and the file written under its key.
                host.RunUntil(() => loader.image.texture != null, "the feed image");

                Assert.Equal(8, loader.image.texture.width);
                Assert.False(loader.spinner.activeSelf);
                Assert.False(loader.failedLoadPopup.gameObject.activeSelf);
                Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, loader.textureWrapper.key)));
            }
        }

        static UIRowBase RowAt(UIScroll scroll, int index)
        {
            // Assert.Single fails when a cell has no row instance or more than one.
            return (UIRowBase)Assert.Single(scroll[index].instances);
        }
    }
}
