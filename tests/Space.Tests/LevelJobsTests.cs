/*
 * Checks how the design value of submitted designs drives the player level, its toaster, the
 * level-up popup and level-locked items. It also checks UserLevelManager's lookups from design
 * value to level and progress. The first test runs in order: it enters a room, submits to 203,
 * then submits to 202 under a shifted server clock, and finally resubmits the room it first
 * entered to cross level 3.
 */
using System.Linq;
using com.dalvalin.space;
using UnityEngine;
using Xunit;

namespace Space.Tests
{
    public class LevelJobsTests
    {
        [Fact]
        public void ADesignRaisingTheDesignValueIsToastedAndOneRaisingTheLevelShowsTheLevelUpAndUnlocksItems()
        {
            using (var host = ProfilePrefabs.Host())
            {
                // In a room the plant spot's tiles show the fern that unlocks at level 3.
                var screen = PlayerFlows.EnterALiveRoom(host);
                var plant = ChallengeManager.Instance.RoomData.Spawners.Single(s => s.name == "plant_01");
                JobAssets.TapIcon("plant_01");
                // Fern is a local function, so each call finds the button again after the item
                // list is rebuilt.
                FurnitureItemButton Fern() => screen.GetComponentsInChildren<FurnitureItemButton>().Single(t => ((FurnitureData)t.Data).id == 1011);
                Assert.True(Fern().lockedOutOverlay.gameObject.activeSelf);
                Assert.Equal("ITEM\nUNLOCKS AT\nLEVEL 3", Fern().lockedOutText.text);
                ToasterJobsTests.CloseActive();

                // Challenge 203 with item 1001 gives a design value of 900, so the level stays at
                // 1 and the bar fills 900/1000 = 0.9 toward level 2, which begins at 1000.
                ProfilePrefabs.SubmitDesign(host, 203, 1001);
                Assert.Equal(1, UserManager.MyProfile.userLevel);
                var toaster = Assert.IsType<DesignValueToaster>(ToasterJobsTests.Active());
                Assert.Equal("was " + TextFormat.DesignValue(0), toaster.previousLabel.text);
                Assert.Equal("1", toaster.levelLabel.text);
                // The new value and the bar's fill settle only after the toaster animates, so 60
                // frames run first.
                EngineLoop.RunFrames(60);
                Assert.Equal(TextFormat.DesignValue(900), toaster.newLabel.text);
                Assert.Equal(0.9f, toaster.progressBar.fill.fillAmount, 3);
                ToasterJobsTests.CloseActive();

                // A design entered while challenge 202 was live brings the design value to 2500
                // (level 2); the design entered next raises it past 3000.
                JobAssets.ServerTimeAfter(1577836800);
                ProfilePrefabs.SubmitDesign(host, 202, 1002, 1003, 1006, 1007, 1009, 1010, 1012);
                // Resetting the offset puts the server clock back to now for the submission that
                // follows.
                Space.Server.GameServer.ClockOffset = 0;
                Assert.Equal(2, UserManager.MyProfile.userLevel);
                JobAssets.Furnish(host, JobAssets.OwnDesign);
                JobAssets.PressEnter(screen);
                host.RunUntil(() => PopupManager.Instance.CurrentPopup is UserLevelUpPopup, "the level-up popup");
                Assert.Equal(3, UserManager.MyProfile.userLevel);
                var popup = (UserLevelUpPopup)PopupManager.Instance.CurrentPopup;
                Assert.Equal("3", popup.levelLabel.text);
                Assert.Equal("2", popup.previousLevelLabel.text);
                Assert.Equal("LEVEL UP!", popup.titleLabel.text);
                Assert.Equal("You have achieved Level 3 with a Design Value of over " + TextFormat.DesignValue(3000) + ".  You have earned the following rewards:", popup.descriptionLabel.text);

                JobAssets.TapIcon("plant_01");
                // At level 3 both the fern's locked overlay and its lock icon hide.
                Assert.False(Fern().lockedOutOverlay.gameObject.activeSelf);
                Assert.False(Fern().lockedIcon.activeSelf);
            }
        }

        [Fact]
        public void TheLevelAndItsProgressComeFromTheDesignValueThresholds()
        {
            using (var host = ProfilePrefabs.Host())
            {
                host.LoadToGame();
                var levels = UserLevelManager.Instance;
                // Each case is (design value, level, progress): 999 is 0.999 of the way through
                // level 1, 1000 starts level 2 at zero progress, and 10000 is level 5 at full
                // progress.
                var cases = new[] { (999, 1, 0.999f), (1000, 2, 0f), (10000, 5, 1f) };
                foreach (var (designValue, level, progress) in cases)
                {
                    int index = levels.GetLevelIndex(designValue);
                    Assert.Equal(level, levels.GetLevelFromIndex(index).level);
                    Assert.Equal(level, levels.GetLevelFromDesignValue(designValue).level);
                    Assert.Equal(progress, levels.GetProgress(designValue, levels.GetLevelFromIndex(index), levels.GetLevelFromIndex(index + 1)), 3);
                }
            }
        }
    }
}
