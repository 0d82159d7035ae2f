/*
 * Tests the room design screen reached from the challenge feed: spawners laid out from the bundled
 * level file, the search filters, placing and previewing items with undo, entering a room again,
 * and the challenge timer. EnterChallenge loads a returning player, enters the challenge and
 * returns ChallengeManager's RoomData. The tests read that data alongside the open
 * RoomDesignScreen. Each test starts its own GameHost.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using com.dalvalin.space;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Space.Tests
{
    public class RoomTests
    {
        /// <summary>Loads a returning player to GAME and enters the challenge from the feed.</summary>
        internal static RoomData EnterChallenge(GameHost host, int id)
        {
            PlayerFlows.LoadReturningPlayer(host);
            JobAssets.Enter(host, id);
            return ChallengeManager.Instance.RoomData;
        }

        [Fact]
        public void EnteringAChallengeLaysOutTheSpawnersOfItsServedLevel()
        {
            using (var host = new GameHost())
            {
                var room = EnterChallenge(host, 204);

                // The expected layout comes from the level JSON copied next to the test binaries,
                // and the room's spawners must match it by name and in the same order.
                var level = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Bundles/rr_r00002_v01/rr_r00002_v01_level.json")));
                var spawners = level["spawners"].AsArray();
                Assert.Equal(204, ChallengeManager.Instance.CurrentChallenge.Id);
                Assert.Equal(spawners.Select(s => (string)s["name"]), room.Spawners.Select(s => s.name));
                // Each expected category is the mask ItemManager derives from the spawner's type
                // string, compared in file order.
                Assert.Equal(spawners.Select(s => ItemManager.GetCategoryMask((string)s["type"])), room.Spawners.Select(s => s.category));
                Assert.Equal(new Vector3(1.2f, 0.5f, 2.2f), room.Spawners.Single(s => s.name == "sofa_01").transform.position);
            }
        }

        [Fact]
        public void OneTapOnAFilterValueFiltersTheItemsAndDoneClosesTheLists()
        {
            using (var host = new GameHost())
            {
                EnterChallenge(host, 204);
                var searchBar = ((RoomDesignScreen)ScreenManager.Instance.OpenScreen).searchBar;
                EventSystem.Tap(searchBar.gameObject);
                // Choosing Color in the first list and Blue in the second leaves only item 1001.
                EventSystem.Tap(searchBar.dropdown.primaryContentContainer.Find("Item Color").gameObject);
                EventSystem.Tap(searchBar.dropdown.secondaryContentContainer.Find("Item Blue").gameObject);
                Assert.Equal(new[] { 1001 }, searchBar.filteredDataList.Select(item => item.id));
                // Clearing the filters is the room's first step that can be undone.
                var screen = (RoomDesignScreen)ScreenManager.Instance.OpenScreen;
                EventSystem.Tap(screen.transform.Find("searchBar/dropdown/ClearFiltersButton").gameObject);
                Assert.True(screen.undoPanel.undoButton.interactable);
                EventSystem.Tap(searchBar.dropdown.doneButton.gameObject);
                // Done hides the second list.
                Assert.False(searchBar.dropdown.secondaryContentContainer.gameObject.activeInHierarchy);
            }
        }

        [Fact]
        public void AnOwnedItemIsPlacedAnUnownedOnePreviewedAndUndoStepsBackThroughBoth()
        {
            using (var host = new GameHost())
            {
                var room = EnterChallenge(host, 204);
                var manager = ChallengeManager.Instance;
                var undo = ((RoomDesignScreen)ScreenManager.Instance.OpenScreen).undoPanel;
                var sofa = room.Spawners.Single(s => s.name == "sofa_01");
                var chair = room.Spawners.Single(s => s.name == "chair_01");
                FurnitureData owned = ItemManager.GetByItemID(1002), unowned = ItemManager.GetByItemID(1003);
                Transaction purchase = null;
                // Item 1002 is bought first so the player owns it; 1003 is left unowned.
                manager.TryPurchaseItem(owned, t => purchase = t);
                host.RunUntil(() => purchase != null, "the purchase");

                JobAssets.Pick(host, "sofa_01", owned.id);
                JobAssets.Pick(host, "chair_01", unowned.id);
                // Picks spawn their furniture over later frames, so the test waits for both
                // spawners.
                host.RunUntil(() => sofa.HasSpawnedObject && chair.HasSpawnedObject, "the furniture");

                Assert.Same(owned, room.Items[sofa]);
                // The unowned item is not recorded for the chair, which holds null, and is only
                // shown as a preview.
                Assert.Null(room.Items[chair]);
                Assert.Same(unowned, room.GetPreview(chair));
                // Undo steps back from the newest step: the first tap removes the chair's preview,
                // after the second the sofa still holds its item and is the current spawner, and
                // only the third empties the room.
                EventSystem.Tap(undo.undoButton.gameObject);
                Assert.False(chair.HasObject);
                EventSystem.Tap(undo.undoButton.gameObject);
                Assert.Same(owned, room.Items[sofa]);
                Assert.Same(sofa, manager.CurrentSpawner);
                EventSystem.Tap(undo.undoButton.gameObject);
                Assert.True(room.IsEmpty);
            }
        }

        [Fact]
        public void ARoomLeftByTheFooterAndEnteredAgainShowsItsItemRows()
        {
            using (var host = new GameHost())
            {
                EnterChallenge(host, 204);
                var sofa = JobAssets.Pick(host, "sofa_01", 1002);
                ProfilePrefabs.Tap(Footer.Instance, "Buttons/HomeButton");
                // The home button goes back to the feed screen, matched by its GameObject name.
                Assert.Equal("ChallengeFeedScreen", ScreenManager.Instance.OpenScreen.name);

                var screen = JobAssets.Enter(host, 204);
                // The new room screen's grid must have a cell for the sofa picked before leaving.
                Assert.NotNull(screen.furnitureGrid.FindCell(sofa));
            }
        }

        [Fact]
        public void ARoomShowsItsOwnChallengesTimeLeftAndNotThePreviousRoomsTimerOrClosing()
        {
            using (var host = new GameHost())
            {
                // Quick Refresh closes minutes after the server's start: its room counts its time down.
                EnterChallenge(host, 205);
                var screen = (RoomDesignScreen)ScreenManager.Instance.OpenScreen;
                var quick = ChallengeManager.Instance.CurrentChallenge;
                // The expected text is worked out again on each frame, so the seconds that pass
                // during the wait don't break the match.
                host.RunUntil(() => screen.timerLabel.gameObject.activeInHierarchy && screen.timerLabel.text == TextFormat.TimeInDigits(quick.EndTime - CSTime.Now), "Quick Refresh's time left");
                string shown = screen.timerLabel.text;
                // The text changing shows that the countdown runs.
                host.RunUntil(() => screen.timerLabel.text != shown, "the countdown");
                ProfilePrefabs.Tap(Footer.Instance, "Buttons/HomeButton");

                // Once it has closed, the next room opens with neither its closed message nor its timer.
                JobAssets.ServerTimeAfter(quick.EndTime);
                EngineLoop.Pause(true);
                EngineLoop.Pause(false);
                host.RunUntil(() => CSTime.Now > quick.EndTime, "the server's time");
                JobAssets.Enter(host, 204);
                // Three frames give the room time to open before checking that no closing popup
                // appeared.
                EngineLoop.RunFrames(3);
                Assert.Null(PopupManager.Instance.CurrentPopup);
                Assert.False(screen.timerLabel.gameObject.activeInHierarchy);
            }
        }
    }
}
