/*
 * Boots the game host and checks that loading reaches the game with its managers, game data,
 * wallet and user id in place. It also checks that game data which is not JSON raises a fatal
 * popup whose button reboots the engine. Boot and Play are split so that the state while loading
 * can be checked in between.
 */
using com.dalvalin.space;
using UnityEngine;
using UnityEngine.EventSystems;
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
                host.Boot();
                var profile = Footer.Instance.buttons[2].gameObject;
                Assert.False(EventSystem.Reaches(profile)); // the overlays hide while the loading screen shows
                host.Play();
                host.RunUntil(() => EventSystem.Reaches(profile), "the overlays back after loading");

                // After loading finishes, LoadingManager.Instance is null; the reboot test watches
                // for a new instance to appear.
                Assert.Null(LoadingManager.Instance);
                Assert.True(IAPManager.Instance.IsLoaded);
                Assert.True(UserManager.Instance.IsLoaded);
                Assert.Equal(5, Engine.GameData.challenges.Count);
                Assert.NotNull(ChallengeManager.Instance.GetChallengeByID(203));
                Assert.Equal(1000, UserManager.MyUserData.GetWalletValue(CurrencyCode.Cash));
                Assert.True(WebServiceManager.UserId > 0);
            }
        }

        [Fact]
        public void GameDataThatIsNotJsonAsksToRestartAndTheEngineReboots()
        {
            using (var host = new GameHost())
            {
                host.Boot();
                var loader = LoadingManager.Instance;
                var blob = new GameDataBlob();
                Engine.GameData = blob;

                // The HTML body fails to parse, so a FATAL ERROR popup shows and storeDatas stays
                // null; the popup's first button restarts, which shows as a new LoadingManager
                // instance.
                blob.DeserializeBlob("<html>502 Bad Gateway</html>");

                var popup = Assert.IsType<GenericPopup>(PopupManager.Instance.CurrentPopup);
                Assert.Equal("FATAL ERROR", popup.headerLabel.text);
                Assert.Null(blob.storeDatas);
                EventSystem.Tap(popup.buttons[0].button.gameObject);
                host.RunUntil(() => LoadingManager.Instance != null && LoadingManager.Instance != loader, "the reboot");
            }
        }
    }
}
