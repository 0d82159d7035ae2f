/*
 * Covers submitting a room design in challenge 204 and what stops a submission, ending a design
 * when the challenge closes, and borrowing a Facebook friend's item. Each test builds a host,
 * enters the room, furnishes it through JobAssets and either waits on RunUntil or runs a fixed
 * number of frames. Popup is the current popup or null. SignedIn logs in through Facebook, and
 * OpenInventory and Borrow walk the borrow panel from friend to item. Tests that shift
 * CSTime.TimeOffset or sign in undo it in finally blocks.
 */
using System;
using System.Linq;
using com.dalvalin.space;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Space.Tests
{
    /// <summary>Submitting a design, a challenge closing while designing, and borrowing a friend's item.</summary>
    public class DesignJobsTests
    {
        static GameHost Load()
        {
            // Returning the loaded host lets it head a using statement.
            return JobAssets.Load(new GameHost());
        }

        static PopupBase Popup { get { return PopupManager.Instance.CurrentPopup; } }

        [Fact]
        public void SubmittingFromTheInfoPopupEntersTheDesignWithItsCapture()
        {
            using (var host = Load())
            {
                var screen = JobAssets.Enter(host, 204);
                JobAssets.Furnish(host, JobAssets.OwnDesign);

                JobAssets.PressEnter(screen);
                // Submission completes over frames, ending with the SubmitPopup.
                host.RunUntil(() => Popup is SubmitPopup, "the submit popup");

                var challenge = ChallengeManager.Instance.GetChallengeByID(204);
                Assert.True(UserManager.ChallengeIsEntered(challenge));
                Assert.Equal(8, UserManager.MyUserData.Keys);
                // Read as a starting 1000 cash, less the 600 the furnishing cost, which is also
                // the design value below, plus the 100 reward shown in the popup.
                Assert.Equal(1000 - 600 + 100, UserManager.GetWalletValue(CurrencyCode.Cash));
                Assert.Equal(600, UserManager.MyProfile.designValue);
                Assert.Equal("You have earned \uE020100", ((SubmitPopup)Popup).rewardLabel.text);
                // The voting reminder is scheduled under the challenge's id.
                Assert.Contains(UTNotifications.Manager.Instance.ScheduledNotifications, n => n.id == 204 && n.title == "Voting Complete");

                WebResponseData top = null;
                LeaderboardServices.FetchTopDesigns(204, r => top = r);
                host.RunUntil(() => top != null, "the challenge's designs");
                var entry = new EntryData((System.Collections.Generic.Dictionary<string, object>)Util.GetList(top.data, "leaderboard").Single());
                // The server's single leaderboard entry holds the three furnished items, compared
                // in sorted order.
                Assert.Equal(new[] { 1002, 1004, 1008 }, entry.items.OrderBy(i => i));
                var render = new WWW(string.Format(entry.image_resize_url, 512));
                host.RunUntil(() => render.isDone, "the design's render");
                // FF D8 is the JPEG start-of-image marker, so the render URL, filled with a size
                // of 512, serves an image.
                Assert.Equal(new byte[] { 0xFF, 0xD8 }, render.bytes.Take(2));

                EventSystem.Tap(Popup.transform.Find("ContinueButton").gameObject);
                // Two frames let the screen change after Continue, which also clears the current
                // challenge.
                EngineLoop.RunFrames(2);
                Assert.Equal("ChallengeFeedScreen", ScreenManager.Instance.OpenScreen.name);
                Assert.Null(ChallengeManager.Instance.CurrentChallenge);
                Assert.False(ChallengeManager.Instance.SubmissionPending);
            }
        }

        [Fact]
        public void ASubmissionStopsAtAnUnmetRuleAnEmptyRequiredSpawnerShortKeysOrTheServersRefusal()
        {
            using (var host = Load())
            {
                var manager = ChallengeManager.Instance;
                var screen = JobAssets.Enter(host, 204);
                // Item 1003 in chair_01 breaks the no-red rule. Replacing it with 1004 below
                // clears that rule but leaves lamp_01 empty.
                JobAssets.Furnish(host, ("sofa_01", 1002), ("chair_01", 1003));

                manager.SubmitRoomDesign(); // no control in the shipped view: with a rule unmet the info popup's footer is BACK
                var message = (GenericPopup.Message)Popup.Data;
                Assert.Equal("CANNOT ENTER CHALLENGE", message.title);
                Assert.Equal("This event requires: \n\nUse no red items.", message.text);
                Assert.False(manager.SubmissionPending);
                PopupManager.Instance.CloseAll();

                JobAssets.Furnish(host, ("chair_01", 1004));
                manager.SubmitRoomDesign(); // no control in the shipped view: with a spawner empty the footer is BACK
                // With the rules met but a required spawner empty, the submission selects that
                // spawner and opens no popup.
                Assert.Equal("lamp_01", manager.CurrentSpawner.name);
                Assert.Null(Popup);

                // ENTER with the selected required spawner only previewing keeps its preview.
                var lamp = JobAssets.Pick(host, "lamp_01", 1008);
                JobAssets.PressEnter(screen);
                Assert.Equal("lamp_01", manager.CurrentSpawner.name);
                Assert.Same(lamp, manager.RoomData.GetPreview(manager.CurrentSpawner));
                Assert.Null(Popup);
                EventSystem.Tap(JobAssets.Row<FurnitureItemButton>(screen.furnitureGrid, lamp).purchaseButton.button.gameObject);
                // Buying takes frames and ends with the spawner no longer holding a preview.
                host.RunUntil(() => manager.RoomData.GetPreview(manager.CurrentSpawner) == null, "buying the lamp");
                // A cost of 11, one more than the 10 keys the player still holds at the end of
                // this test, makes ENTER open the OOCPopup instead of submitting.
                manager.CurrentChallenge.Cost = 11;
                JobAssets.PressEnter(screen);
                Assert.IsType<OOCPopup>(Popup);
                PopupManager.Instance.CloseAll();

                manager.CurrentChallenge.Cost = 2;
                // Server time past the challenge's end makes the server refuse the entry. The keys
                // stay at 10 and no popup is left open.
                JobAssets.ServerTimeAfter(manager.CurrentChallenge.EndTime);
                manager.SubmitRoomDesign(); // no control in the shipped view: ENTER is ignored while the short-keys submission is pending
                host.RunUntil(() => !manager.SubmissionPending, "the refusal");
                Assert.False(UserManager.ChallengeIsEntered(manager.CurrentChallenge));
                Assert.Equal(10, UserManager.MyUserData.Keys);
                Assert.Null(Popup);
            }
        }

        [Fact]
        public void AnUnmetRuleIsListedInTheInfoPopupWhoseBackSelectsTheSpawnerPreviewingAgainstIt()
        {
            using (var host = Load())
            {
                var screen = JobAssets.Enter(host, 204);
                JobAssets.Furnish(host, ("sofa_01", 1002));
                // These items are only picked, not bought. The chair's preview of 1003 is the one
                // against the no-red rule.
                JobAssets.Pick(host, "chair_01", 1003);
                JobAssets.Pick(host, "lamp_01", 1008);
                EventSystem.Tap(screen.mSubmitButton);
                var info = (ChallengeInfoPopup)Popup;
                Assert.Equal("Requirements listed above have not been met.", info.warningLabel.text);
                Assert.Equal(new[] { "Use a sofa", "Use 2 or more wooden items", "Use no red items" }, info.requirementGrid.GetComponentsInChildren<RequirementButton>().Select(b => b.label.text));

                // The footer's back selects chair_01, the spawner whose preview breaks a rule.
                EventSystem.Tap(info.footerButton.gameObject);
                Assert.Equal("chair_01", ChallengeManager.Instance.CurrentSpawner.name);
            }
        }

        [Fact]
        public void TheDesignScreensTimeCheckEndsTheDesignWhenTheChallengeCloses()
        {
            using (var host = Load())
            {
                var screen = JobAssets.Enter(host, 204);
                try
                {
                    // The offset moves CSTime.Now to exactly the challenge's EndTime. The screen's
                    // own time check then shows the message within some frames.
                    CSTime.TimeOffset = (int)(ChallengeManager.Instance.CurrentChallenge.EndTime - CSTime.Now);
                    host.RunUntil(() => Popup is GenericPopup, "the closed message");
                    Assert.True(screen.timerGroup.activeSelf);
                    Assert.Equal("CHALLENGE CLOSED", ((GenericPopup.Message)Popup.Data).title);

                    EventSystem.Tap(((GenericPopup)Popup).buttons[0].button.gameObject);
                    EngineLoop.RunFrames(2);
                    Assert.Equal("ChallengeFeedScreen", ScreenManager.Instance.OpenScreen.name);
                }
                finally { CSTime.TimeOffset = 0; }
            }
        }

        [Fact]
        public void TheClosedMessageWaitsForAPendingSubmissionAndOtherPopupsButReplacesTheInfoPopup()
        {
            using (var host = Load())
            {
                var manager = ChallengeManager.Instance;
                var screen = JobAssets.Enter(host, 204);
                Func<bool> closed = () => (Popup?.Data as GenericPopup.Message)?.title == "CHALLENGE CLOSED";
                // The time left is taken once, before any offset, so each later use moves the
                // clock to the same end time.
                int toClose = (int)(manager.CurrentChallenge.EndTime - CSTime.Now);
                try
                {
                    EventSystem.Tap(screen.finishButton.gameObject);
                    CSTime.TimeOffset = toClose;
                    // The closed message replaces the info popup that finish opened, leaving a
                    // single PopupBase under the popups layer.
                    host.RunUntil(closed, "the closed message over the info popup");
                    Assert.Single(CanvasLayers.Instance.popups.GetComponentsInChildren<PopupBase>());
                    PopupManager.Instance.CloseAll();

                    CSTime.TimeOffset = 0;
                    JobAssets.Enter(host, 204);
                    manager.SubmissionPending = true;
                    CSTime.TimeOffset = toClose;
                    // While a submission is pending, thirty frames past the end still show no
                    // message.
                    EngineLoop.RunFrames(30);
                    Assert.Null(Popup);

                    manager.SubmissionPending = false;
                    PopupManager.Instance.Message("NOTICE", "Another message");
                    EngineLoop.RunFrames(30);
                    Assert.Equal("NOTICE", ((GenericPopup.Message)Popup.Data).title);
                    EventSystem.Tap(((GenericPopup)Popup).buttons[0].button.gameObject);
                    // The closed message waits behind the notice and appears only once the notice
                    // is answered.
                    host.RunUntil(closed, "the closed message");
                }
                finally { CSTime.TimeOffset = 0; }
            }
        }

        /// <summary>
        /// A returning player's game logged in with the phone's Facebook user, whose friends Maple
        /// and Juniper play (500 and 501); the caller signs out of the phone's Facebook at the end.
        /// </summary>
        static GameHost SignedIn(Action beforeLoading = null)
        {
            var host = ProfilePrefabs.Host();
            // beforeLoading runs after the host is built and before the Facebook login, so prefs
            // it sets are in place when the game loads them.
            beforeLoading?.Invoke();
            // The variable is set before logging in, which reads it.
            Environment.SetEnvironmentVariable("SPACE_FACEBOOK_USER", "10001:Ada:10500,10501");
            ProfilePrefabs.LogInWithFacebook(host);
            return host;
        }

        /// <summary>Opens the borrow panel and the spawner, then taps the friend's row, until the item shows in the friend's inventory.</summary>
        static FurnitureData OpenInventory(GameHost host, RoomDesignScreen screen, int friendId, string spawner, int itemId)
        {
            var friends = screen.mBorrowPanel.uiScroll;
            // The test waits until FriendCount is no longer negative before opening the panel.
            host.RunUntil(() => UserManager.Instance.FriendCount >= 0, "the friends to borrow from");
            EventSystem.Tap(screen.mBorrowPanel.openButton.gameObject);
            JobAssets.TapIcon(spawner);
            EngineLoop.RunFrame(); // the panel redraws for the spot
            // Cells are found first by the friend's id and then by the item, after the tap on the
            // friend's row loads their inventory.
            host.RunUntil(() => friends.FindCell(friendId) != null, "the friend's row");
            EventSystem.Tap(JobAssets.Row<BorrowFriendButton>(friends, friendId).gameObject);
            var item = ItemManager.GetByItemID(itemId);
            host.RunUntil(() => friends.FindCell(item) != null, "the friend's inventory");
            return item;
        }

        /// <summary>Opens the friend's inventory for the spawner and taps the item's row.</summary>
        static UserData Borrow(GameHost host, RoomDesignScreen screen, int friendId, string spawner, int itemId)
        {
            var item = OpenInventory(host, screen, friendId, spawner, itemId);
            EventSystem.Tap(JobAssets.Row<BorrowButton>(screen.mBorrowPanel.uiScroll, item).gameObject);
            // Borrowing places the item into the current spawner over frames.
            host.RunUntil(() => ChallengeManager.Instance.CurrentSpawner.SpawnedObject != null, "the borrowed item");
            return UserManager.GetUser(friendId);
        }

        [Fact]
        public void SignedInThePanelListsTheFacebookFriendsAndBorrowingAnItemPlacesIt()
        {
            using (var host = SignedIn())
            try
            {
                var screen = JobAssets.Enter(host, 204);
                var friends = screen.mBorrowPanel.uiScroll;

                // Juniper's inventory lists her two sofas for sofa_01, and a tap on chair_01 redraws it empty.
                OpenInventory(host, screen, 501, "sofa_01", 1002);
                // Two cells here are Juniper's two sofas.
                Assert.Equal(2, friends.CountLayouts);
                JobAssets.TapIcon("chair_01");
                host.RunUntil(() => friends.CountLayouts == 0, "Juniper's chairs");
                Assert.True(screen.mBorrowPanel.noItemsLabel.gameObject.activeInHierarchy);
                EventSystem.Tap(JobAssets.Row<BackToFriendsBorrowButton>(friends, "JUNIPER'S INVENTORY").transform.Find("backButton").gameObject);

                var maple = Borrow(host, screen, 500, "sofa_01", 1001);

                Assert.Equal(1, friends.CountLayouts);
                Assert.Equal(new[] { 500, 501 }, UserManager.Instance.facebookFriends.OrderBy(i => i));
                // Maple's inventory has five items, sorted for the comparison.
                Assert.Equal(new[] { 1001, 1005, 1007, 1009, 1011 }, maple.Inventory.Keys.OrderBy(i => i));
                var borrow = ChallengeManager.Instance.RoomData.GetBorrowedItems.Single();
                // The borrow is recorded as the friend's id paired with the item's id.
                Assert.Equal((500, 1001), (borrow.userId, borrow.itemId));
                Assert.True(ChallengeManager.IsBorrowed());

                // The inventory's header goes back to the friend list; the borrowed item stays.
                var header = JobAssets.Row<BackToFriendsBorrowButton>(screen.mBorrowPanel.uiScroll, "MAPLE'S INVENTORY");
                EventSystem.Tap(header.transform.Find("backButton").gameObject);
                host.RunUntil(() => screen.mBorrowPanel.uiScroll.FindCell(500) != null, "the friend list");
                Assert.True(ChallengeManager.IsBorrowed());
            }
            finally
            {
                ProfilePrefabs.SignOutOfThePhonesFacebook();
            }
        }

        [Fact]
        public void ADesignWithABorrowedItemStartsTheCooldownsLevelsUpAndRemindsToVote()
        {
            // The count of challenges without voting is set before loading, so this entry leads to
            // the vote reminder checked at the end.
            using (var host = SignedIn(() => PlayerPrefs.SetInt(GameConstants.PlayerPrefKeys.ChallengesWithoutVoting, 34)))
            try
            {
                var screen = JobAssets.Enter(host, 204);
                var maple = Borrow(host, screen, 500, "sofa_01", 1001);
                JobAssets.Furnish(host, ("chair_01", 1004), ("lamp_01", 1008));

                JobAssets.PressEnter(screen);
                host.RunUntil(() => UserManager.ChallengeIsEntered(ChallengeManager.Instance.GetChallengeByID(204)), "the entry");

                // The entry raises the level to 2. Its level-up popup is on top and is followed by
                // the SubmitPopup and then the vote reminder, and each Back closes one.
                Assert.Equal(2, UserManager.MyProfile.userLevel);
                Assert.IsType<UserLevelUpPopup>(Popup);
                long day = CSTime.Now + 86000;
                // 86000 is just under a day of 86400 seconds, so both cooldowns are known to run
                // about a day or more.
                Assert.True(UserManager.Instance.NextBorrow > day);
                Assert.True(maple.borrowInfo.nextBorrow > day);
                Assert.Equal(BorrowState.Cooldown, screen.mBorrowPanel.GetBorrowState());
                PlayerFlows.Back();
                Assert.IsType<SubmitPopup>(Popup);
                PlayerFlows.Back();
                Assert.Equal("YOUR VOTES MATTER!", ((GenericPopup.Message)Popup.Data).title);
            }
            finally
            {
                ProfilePrefabs.SignOutOfThePhonesFacebook();
            }
        }
    }
}
