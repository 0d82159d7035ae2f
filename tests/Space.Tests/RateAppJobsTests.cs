/*
 * Tests when the app asks to be rated: the two-day gap after a prompt, the stored answer, and the
 * rated version that is checked when the game loads. AskToRate first asserts that the manager
 * would ask, then shows the popup with a 172800-second (two-day) interval, as the results screen
 * does. Each test reads ShouldRateApp before and after an answer and checks the player prefs it
 * leaves behind.
 */
using com.dalvalin.space;
using UnityEngine;
using Xunit;
using Keys = GameConstants.PlayerPrefKeys;

namespace Space.Tests
{
    public class RateAppJobsTests
    {
        /// <summary>As the results screen asks when a first viewing scored over four stars.</summary>
        static RateAppPopup AskToRate()
        {
            Assert.True(RateAppManager.Instance.ShouldRateApp());
            RateAppManager.Instance.ShowPopup(172800L);
            return (RateAppPopup)PopupManager.Instance.CurrentPopup;
        }

        [Fact]
        public void AskedToRateThePlayerIsNotAskedAgainForTwoDaysNorAfterAnswering()
        {
            using (var host = ProfilePrefabs.Host())
            {
                host.LoadToGame();
                ProfilePrefabs.Tap(AskToRate(), "RemindMeLaterButton");
                Assert.Null(PopupManager.Instance.CurrentPopup);
                Assert.False(RateAppManager.Instance.ShouldRateApp());
                // The prompt time is stored as a Unix-seconds string from the last five seconds.
                Assert.InRange(long.Parse(PlayerPrefs.GetString(Keys.LastRateUsPromptTime)), CSTime.Now - 5, CSTime.Now);

                ProfilePrefabs.Restart(host);
                Assert.False(RateAppManager.Instance.ShouldRateApp());
                // One second past the two days (172800 + 1), so after the next start the player
                // may be asked again.
                PlayerPrefs.SetString(Keys.LastRateUsPromptTime, (CSTime.Now - 172801L).ToString());
                ProfilePrefabs.Restart(host);
                // Yes opens the store review page, which is logged exactly once.
                Assert.Single(PlayerFlows.Logged("EtceteraAndroid: store review page", () => ProfilePrefabs.Tap(AskToRate(), "YesButton")));
                Assert.Equal(1, PlayerPrefs.GetInt(Keys.RateUs));
                Assert.False(RateAppManager.Instance.ShouldRateApp());
            }
        }

        [Theory]
        [InlineData("1.0", 1, 5, false)]
        [InlineData("0.9", 1, 5, true)]
        public void AtStartTheRatedVersionAndTheLastPromptDecideWhetherToAsk(string ratedVersion, int rated, int daysSincePrompt, bool asks)
        {
            using (var host = ProfilePrefabs.Host())
            {
                PlayerPrefs.SetString(Keys.LastVersionRated, ratedVersion);
                PlayerPrefs.SetInt(Keys.RateUs, rated);
                PlayerPrefs.SetString(Keys.LastRateUsPromptTime, (CSTime.Now - daysSincePrompt * 86400L).ToString());
                host.LoadToGame();
                Assert.Equal(asks, RateAppManager.Instance.ShouldRateApp());
                // In both cases load stores the running version as the rated one.
                Assert.Equal("1.0", PlayerPrefs.GetString(Keys.LastVersionRated));
                if (!asks) return;
                ProfilePrefabs.Tap(AskToRate(), "NoButton");
                Assert.False(RateAppManager.Instance.ShouldRateApp());
                Assert.Equal(1, PlayerPrefs.GetInt(Keys.RateUs));
            }
        }
    }
}
