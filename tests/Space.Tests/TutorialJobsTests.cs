/*
 * Tests the new-player tutorial, from the welcome dialog in challenge 203's room to the rating
 * popup, plus the starts where steps are skipped or left open. DesignTheTutorialRoom loads a new
 * player, reads two dialogs, fills each required spot with a matching NUF item and taps submit.
 * The long test then presses the highlight, names the player and takes the reward, and
 * TapThroughToTheEnd walks the voting, challenge, purchase and help steps. Restart resets and
 * reboots the engine so a second start can be checked. Progress is read from
 * TutorialManager.CurrentStep and from the Tutorial. quests the user data keeps.
 */
using System.Linq;
using com.dalvalin.space;
using Space.Server;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Space.Tests
{
    public class TutorialJobsTests
    {
        /// <summary>
        /// The true argument finds the popup even while inactive, so tests can check activeSelf
        /// instead of getting null.
        /// </summary>
        static TutorialPopup Dialog { get { return CanvasLayers.Instance.tutorial.GetComponentInChildren<TutorialPopup>(true); } }

        /// <summary>
        /// Every plain dialog is advanced by its first button.
        /// </summary>
        static void PressDialogButton() { EventSystem.Tap(Dialog.buttons[0].button.gameObject); }

        static FurnitureData NufItemFor(ObjectSpawnerBehavior spawner)
        {
            // A spawner's tutorial item is the first available NUF item whose category mask
            // matches the spawner's category. The same lookup prices the design value asserted
            // later.
            return ItemManager.availableItems.Find(i => i.contentType == FurnitureData.ContentType.NUF && ItemManager.CompareCategory(i.categoryMask, spawner.category));
        }

        /// <summary>Loads a new player to the tutorial room, reads the two dialogs, fills the required spots and opens the challenge's info to submit.</summary>
        static RoomData DesignTheTutorialRoom(GameHost host)
        {
            host.LoadToGame();
            host.RunUntil(() => Dialog.gameObject.activeSelf, "the welcome dialog");
            Assert.True(TutorialManager.ShowNufDesign);
            Assert.Equal("RoomDesignScreen", ScreenManager.Instance.OpenScreen.name);
            Assert.Equal(203, ChallengeManager.Instance.CurrentChallenge.Id);
            Assert.Equal("WELCOME", Dialog.titleLabel.text);
            PressDialogButton();
            Assert.Equal("DESIGN YOUR ROOM", Dialog.titleLabel.text);
            PressDialogButton();

            var room = ChallengeManager.Instance.RoomData;
            foreach (var spawner in room.Spawners.Where(s => s.IsRequired))
            {
                // The icon is tapped only when a different spawner is selected.
                if (ChallengeManager.Instance.CurrentSpawner != spawner) JobAssets.TapIcon(spawner.name);
                // The row is searched among every item button under the open screen rather than
                // through the scroll, so the matching row must already be built.
                EventSystem.Tap(ScreenManager.Instance.OpenScreen.GetComponentsInChildren<FurnitureItemButton>().First(row => row.Data == NufItemFor(spawner)).selectButton.gameObject);
            }
            // Selection alone fills the spots, with no purchase step. The wait holds until the
            // room reports full.
            host.RunUntil(() => room.IsFull, "the required spots filled");
            // Submit does not send the design here. It brings up the SUBMIT YOUR DESIGN dialog,
            // whose highlight sends it.
            EventSystem.Tap(((RoomDesignScreen)ScreenManager.Instance.OpenScreen).mSubmitButton.gameObject);
            EngineLoop.RunFrames(2);
            Assert.Equal("SUBMIT YOUR DESIGN", Dialog.titleLabel.text);
            return room;
        }

        [Fact]
        public void NewPlayerDesignsTheTutorialRoomEntersItNamesThemselvesIsRewardedAndTapsThroughEveryStep()
        {
            using (var host = new GameHost())
            {
                var room = DesignTheTutorialRoom(host);
                var challenge = ChallengeManager.Instance.CurrentChallenge;
                // Cash is read before the highlight is pressed, so the reward can be checked as
                // the old cash plus the first reward's count.
                int cash = UserManager.GetWalletValue(CurrencyCode.Cash);
                TapCutout();

                host.RunUntil(() => PopupManager.Instance.CurrentPopup is TutorialNameEntry, "the name entry");
                AssertNoDialog();
                Assert.True(UserManager.ChallengeIsEntered(challenge));
                // The design value credited is the sum, over every spawner, of its NUF item's
                // cost.
                Assert.Equal(room.Spawners.Sum(s => NufItemFor(s).costAmount), UserManager.MyUserData.profile.designValue);
                Assert.Equal(cash + challenge.Rewards[0].count_i, UserManager.GetWalletValue(CurrencyCode.Cash));
                var entry = (TutorialNameEntry)PopupManager.Instance.CurrentPopup;
                EventSystem.Type(entry.inputField.gameObject, "Tutee");
                EventSystem.Tap(entry.transform.Find("ContinueButton").gameObject);
                host.RunUntil(() => PopupManager.Instance.CurrentPopup is TutorialReward, "the reward");
                // Logged collects lines starting with Vote Button not found while the reward
                // closes and three frames run, and none may appear.
                Assert.Empty(PlayerFlows.Logged("Vote Button not found", () =>
                {
                    EventSystem.Tap(((TutorialReward)PopupManager.Instance.CurrentPopup).closeButton.gameObject);
                    EngineLoop.RunFrames(3);
                }));

                Assert.Equal("Tutee", UserManager.UserName);
                Assert.Equal("ChallengeFeedScreen", ScreenManager.Instance.OpenScreen.name);
                Assert.Null(ChallengeManager.Instance.CurrentChallenge);
                // The header overlay's content shows again once the tutorial design is over.
                Assert.True(ScreenManager.Instance.GetOverlay("Header").GetComponent<Header>().content.activeSelf);
                Assert.False(TutorialManager.ShowNufDesign);
                // The next step is entering voting, which TapThroughToTheEnd starts from.
                Assert.Equal("Tutorial.EnterVoting", TutorialManager.CurrentStep.key);
                TapThroughToTheEnd(host);

                // The server kept the steps the game never saves: a second start goes to the feed and logs no second end.
                Assert.Empty(PlayerFlows.Logged("Kochava event Tutorial Complete: ", () =>
                {
                    Restart(host);
                    host.RunUntil(() => ScreenManager.Instance.OpenScreen?.name == "ChallengeFeedScreen" && TutorialManager.Instance.IsCompleted, "the feed again");
                }));
                Assert.Null(TutorialManager.CurrentStep);
                Assert.False(Dialog.gameObject.activeSelf);
            }
        }

        /// <summary>
        /// The highlighted step is pressed through the CutoutButton at the center of the dialog's
        /// cutout.
        /// </summary>
        static void TapCutout() { EventSystem.Tap(Dialog.cutoutButton.center.Find("CutoutButton").gameObject); }

        /// <summary>Neither the box nor its highlight is left once the highlight was pressed.</summary>
        static void AssertNoDialog() { Assert.False(Dialog.gameObject.activeSelf); Assert.False(EventSystem.Tap(Dialog.cutoutButton.center.Find("CutoutButton").gameObject)); }

        /// <summary>
        /// The wait checks both activity and title, because the same popup object serves every step
        /// and its title could match while it is hidden.
        /// </summary>
        static void WaitForDialog(GameHost host, string title) { host.RunUntil(() => Dialog.gameObject.activeSelf && Dialog.titleLabel.text == title, title); }

        /// <summary>From the feed after the reward: votes (the footer only hints while voting), enters a live challenge, previews an item, reads the help and ends at the rating popup, which back closes.</summary>
        static void TapThroughToTheEnd(GameHost host)
        {
            WaitForDialog(host, "VOTE");
            TapCutout();
            // Voting is started and one vote cast through VotingJobsTests.
            VotingJobsTests.StartVoting(host);
            VotingJobsTests.VoteTop(host);
            ProfilePrefabs.Tap(Footer.Instance, "Buttons/HomeButton");
            WaitForDialog(host, "KEEP VOTING");
            // Home while voting shows KEEP VOTING and leaves the vote screen open.
            Assert.IsType<VoteScreen>(ScreenManager.Instance.OpenScreen);
            PressDialogButton();
            VotingJobsTests.VoteTop(host);
            WaitForDialog(host, "WELL DONE");
            TapCutout();
            WaitForDialog(host, "NEW CHALLENGE");
            // Pooled rows keep no hierarchy order: the highlighted topmost challenge is the one entered.
            var content = ((ChallengeFeedScreen)ScreenManager.Instance.OpenScreen).challengeScroll.Scroll.content;
            var top = content.Cast<Transform>().Where(t => t.name == "ChallengeLayout").OrderByDescending(t => t.localPosition.y).First();
            top.SetAsLastSibling();
            TapCutout();
            WaitForDialog(host, "ENTER");
            TapCutout();
            host.RunUntil(() => ScreenManager.Instance.OpenScreen is RoomDesignScreen && !ChallengeManager.Instance.ChallengeLoading, "the live challenge");
            // Assert.Same checks that the entered challenge is the very data object of the topmost
            // row.
            Assert.Same(top.GetComponent<ChallengeLayout>().Data, ChallengeManager.Instance.CurrentChallenge);
            AssertNoDialog();
            JobAssets.TapIcon(ChallengeManager.Instance.RoomData.Spawners.First().name);
            // Selecting the first row of the first spawner's list brings up the BUY ITEMS dialog
            // awaited next.
            EventSystem.Tap(ScreenManager.Instance.OpenScreen.GetComponentsInChildren<FurnitureItemButton>().First().selectButton.gameObject);
            WaitForDialog(host, "BUY ITEMS");
            PressDialogButton();
            ProfilePrefabs.Tap(Footer.Instance, "Buttons/HomeButton");
            WaitForDialog(host, "NEED HELP?");
            // Pressing the help dialog's button must log the completion event exactly once, named
            // Tutorial.Completed, and open the rating popup.
            var completed = PlayerFlows.Logged("Kochava event Tutorial Complete: ", () => { PressDialogButton(); host.RunUntil(() => PopupManager.Instance.CurrentPopup is RateAppPopup && TutorialManager.Instance.IsCompleted, "the rating popup and the last step"); });
            Assert.Equal(new[] { "{\"name\":\"Tutorial.Completed\"}" }, completed);
            Assert.Null(TutorialManager.CurrentStep);
            // Back closes the rating popup, and the wait holds until no popup is left.
            PlayerFlows.Back();
            host.RunUntil(() => !PopupManager.PopupExists, "the popup closed");
        }

        static void Restart(GameHost host)
        {
            // Engine.Reset drops the running game. Play is called once a LoadingManager exists,
            // and the wait then holds until the engine is back in GAME.
            Engine.Reset();
            host.RunUntil(() => LoadingManager.Instance != null, "the reboot");
            host.Play();
            host.RunUntil(() => Engine.CurrentProcessingMode == Engine.ProcessingMode.GAME, "the game again");
            EngineLoop.RunFrames(2);
        }

        [Fact]
        public void StepsSavedAsQuestsAreSkippedOnTheNextStartAndTheHelpStepSavesItsOwn()
        {
            using (var host = new GameHost())
            {
                host.LoadToGame();
                var done = new[] { "Tutorial.Welcome", "Tutorial.EnterVoting", "Tutorial.EnterChallengeFromFeed", "Tutorial.PurchaseButton" };
                // Four steps are saved as completed quests. The wait on the last key confirms they
                // are kept before the restart reads them.
                UserManager.Instance.SaveQuests(done.Select(key => new QuestData { key = key, progress = 1 }).ToList());
                host.RunUntil(() => UserManager.MyUserData.GetQuest("Tutorial.PurchaseButton").progress == 1, "the quests saved");
                Restart(host);

                host.RunUntil(() => Dialog.gameObject.activeSelf, "the help dialog");
                // With those steps skipped, the next start has no tutorial design and opens on the
                // feed at the help step, not yet complete.
                Assert.False(TutorialManager.ShowNufDesign);
                Assert.Equal("ChallengeFeedScreen", ScreenManager.Instance.OpenScreen.name);
                Assert.Equal("NEED HELP?", Dialog.titleLabel.text);
                Assert.False(TutorialManager.Instance.IsCompleted);
                PressDialogButton();
                // Pressing the help dialog saves its own quest, which completes the tutorial and
                // clears the current step.
                host.RunUntil(() => UserManager.MyUserData.GetQuest("Tutorial.HelpButton").progress == 1, "the help step saved");
                Assert.True(TutorialManager.Instance.IsCompleted);
                Assert.Null(TutorialManager.CurrentStep);
            }
        }

        [Fact]
        public void APlayerOfTheOldTutorialHasEveryStepSavedAndGoesToTheFeed()
        {
            using (var host = new GameHost())
            {
                PlayerFlows.LoadReturningPlayer(host);
                // LoadReturningPlayer sets the legacy flag, and the wait ends once the game
                // deletes that key.
                host.RunUntil(() => !PlayerPrefs.HasKey(TutorialManager.kLegacyTutorial), "the old flag dropped");

                Assert.True(TutorialManager.Instance.IsCompleted);
                Assert.False(TutorialManager.ShowNufDesign);
                Assert.Equal("ChallengeFeedScreen", ScreenManager.Instance.OpenScreen.name);
                Assert.Null(TutorialManager.CurrentStep);
                // The old flag becomes six Tutorial. quests saved with progress 1.
                Assert.Equal(6, UserManager.MyUserData.quests.Count(q => q.key.StartsWith("Tutorial.") && q.progress == 1));
            }
        }

        [Fact]
        public void ATutorialDesignTheServerNeverGetsLeavesTheStepOpen()
        {
            using (var host = new GameHost())
            {
                DesignTheTutorialRoom(host);
                // With the server stopped, pressing the highlight leaves the submission pending
                // until it fails.
                GameServer.Stop();
                EventSystem.Tap(Dialog.cutoutButton.center.Find("CutoutButton").gameObject);
                Assert.True(ChallengeManager.Instance.SubmissionPending);
                host.RunUntil(() => !ChallengeManager.Instance.SubmissionPending, "the failed submission");

                // The failed submission leaves the challenge unentered and the tutorial back at
                // Tutorial.Welcome, with the design still shown and no name entry opened.
                Assert.False(UserManager.ChallengeIsEntered(ChallengeManager.Instance.CurrentChallenge));
                Assert.Equal("Tutorial.Welcome", TutorialManager.CurrentStep.key);
                Assert.True(TutorialManager.ShowNufDesign);
                Assert.False(PopupManager.Instance.CurrentPopup is TutorialNameEntry);
            }
        }
    }
}
