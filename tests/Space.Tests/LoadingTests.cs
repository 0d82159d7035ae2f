using com.dalvalin.space;
using Xunit;

namespace Space.Tests
{
    public class LoadingTests
    {
        [Fact]
        public void LoadingLogsInLoadsTheGameDataAndReachesGame()
        {
            using (var host = new GameHost())
            {
                host.LoadToGame();

                Assert.Null(LoadingManager.Instance);
                Assert.Equal(4, Engine.GameData.challenges.Count);
                Assert.NotNull(ChallengeManager.Instance.GetChallengeByID(203));
                Assert.Equal(1000, UserManager.MyUserData.GetWalletValue(CurrencyCode.Cash));
                Assert.True(WebServiceManager.UserId > 0);
            }
        }
    }
}
