/*
 * Drives the profile screen's mail tab through taps and key presses and checks what MailManager
 * holds afterwards: the inbox, the unread count, claims, paging, links and offline fetching.
 * OpenInbox taps the mail tab and waits on the host until no fetch is pending and the scroll shows
 * one row per inbox mail. Row then finds a mail's row by the message_type of its MailData. Each
 * fact builds its own host with ProfilePrefabs.Host and loads the game first. Tests that need the
 * gift mail call TakeSurvey before OpenInbox, so that the survey's reward is already in the inbox.
 */
using System.Collections.Generic;
using System.Linq;
using com.dalvalin.space;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Space.Tests
{
    public class InboxJobsTests
    {
        /// <summary>The profile screen on its mail tab, from the footer and the mail tab, once the inbox has arrived.</summary>
        internal static ProfileScreen OpenInbox(GameHost host)
        {
            var screen = ProfilePrefabs.OpenProfile();
            ProfilePrefabs.Tap(Header(screen), "menuTabGroup/MailTab");
            // The wait ends only when no fetch is pending and the scroll holds exactly one
            // InboxItem per inbox mail, so the Row lookups that follow can see every fetched mail.
            host.RunUntil(() => !MailManager.Instance.FetchPending && Rows(screen).Length == MailManager.Instance.inbox.Count, "the inbox rows");
            return screen;
        }

        internal static ProfileTabHeaderLayout Header(UIScreen screen)
        {
            // Returns the first ProfileTabHeaderLayout under the screen, or null when there is
            // none.
            return screen.GetComponentInChildren<ProfileTabHeaderLayout>();
        }

        internal static InboxItem[] Rows(ProfileScreen screen)
        {
            // Inactive rows are left out, because GetComponentsInChildren skips them unless
            // includeInactive is passed.
            return screen.uiScroll.Scroll.content.GetComponentsInChildren<InboxItem>();
        }

        internal static InboxItem Row(ProfileScreen screen, string messageType)
        {
            // Single throws when no row or more than one row has the type, so callers rely on the
            // inbox holding at most one mail of each message_type.
            return Rows(screen).Single(row => ((MailData)row.Data).message_type == messageType);
        }

        /// <summary>Takes the survey from the store's survey button; the server mails its reward and the inbox is fetched again.</summary>
        static void TakeSurvey(GameHost host)
        {
            PopupManager.Instance.QueuePopup("StorePopup"); // as the store mail's link opens it (StoreJobsTests.OpenStore taps it), before the inbox is first fetched
            // The cast throws unless the store is the current popup right after it is queued.
            var store = (StorePopup)PopupManager.Instance.CurrentPopup;
            // The survey's button comes last among the free rewards.
            EventSystem.Tap(store.rewardGrid.GetComponentsInChildren<RewardButton>().Last().rewardButton.gameObject);
            // The wait needs both the recorded survey and an idle fetch, so the reward mail is in
            // the inbox before OpenInbox reads it.
            host.RunUntil(() => UserManager.MyUserData.completedSurveys.Count == 1 && !MailManager.Instance.FetchPending, "the survey's reward mail");
        }

        [Fact]
        public void ReadingTheDailyAllowanceClaimsItOnceAndDeletingItEmptiesTheInbox()
        {
            using (var host = ProfilePrefabs.Host())
            {
                host.LoadToGame();
                var screen = OpenInbox(host);
                // The two unread mails are the daily allowance and the store mail, whose
                // message_type is "message", as the row lookups below show.
                Assert.Equal(2, MailManager.Instance.UnreadCount);

                // The first open of an unread allowance claims it, and the panel shows only after
                // the claim completes, which is why this open needs a wait.
                EventSystem.Tap(Row(screen, "daily_allowance").button.gameObject);
                host.RunUntil(() => screen.inboxPanel.gameObject.activeSelf, "the message to open");
                var content = screen.inboxPanel.contentHolder.GetComponentInChildren<InboxContentLayout>();
                Assert.Equal("Daily allowance", content.subjectLabel.text);
                Assert.Equal(TextFormat.Currency(5, CurrencyCode.Keys), content.rewardLabels[0].text);
                // The balance reaches 15 after a 5-key reward, so the player starts with 10 keys;
                // the unread count drops from 2 to 1 and the claim also leaves an ALLOWANCE
                // notification scheduled.
                Assert.Equal(15, UserManager.GetWalletValue(CurrencyCode.Keys));
                Assert.Equal(1, MailManager.Instance.UnreadCount);
                Assert.Contains(Engine.notification.utManager.ScheduledNotifications, n => n.id == (int)NotificationType.ALLOWANCE);

                // Read again, it opens at once, without a claim.
                Input.PressKey(KeyCode.Escape);
                host.RunUntil(() => !screen.inboxPanel.gameObject.activeSelf, "the message to close");
                EventSystem.Tap(Row(screen, "daily_allowance").button.gameObject);
                // A single frame is enough and ClaimMailPending stays false, because a mail that
                // is already read opens without a claim.
                EngineLoop.RunFrame();
                Assert.True(screen.inboxPanel.gameObject.activeSelf);
                Assert.False(MailManager.Instance.ClaimMailPending);
                // The store mail opened after it shows no reward.
                Input.PressKey(KeyCode.Escape);
                host.RunUntil(() => !screen.inboxPanel.gameObject.activeSelf, "the message to close");
                EventSystem.Tap(Row(screen, "message").button.gameObject);
                host.RunUntil(() => screen.inboxPanel.gameObject.activeSelf, "the store mail to open");
                Assert.False(screen.inboxPanel.contentHolder.GetComponentInChildren<InboxContentLayout>().rewardLabels[0].gameObject.activeInHierarchy);

                // Each deletion goes through the row's own DeleteButton; the wait needs both the
                // manager's inbox and the scroll to drop to one entry.
                ProfilePrefabs.Tap(Row(screen, "daily_allowance"), "DeleteButton");
                host.RunUntil(() => MailManager.Instance.inbox.Count == 1 && Rows(screen).Length == 1, "the deletion");
                ProfilePrefabs.Tap(Row(screen, "message"), "DeleteButton");
                host.RunUntil(() => MailManager.Instance.inbox.Count == 0, "the store mail's deletion");
                // Two more frames let the scroll rebuild after the last deletion before the empty
                // list and the no-messages label are checked.
                EngineLoop.RunFrames(2);
                Assert.Empty(Rows(screen));
                Assert.True(screen.noMessagesLabel.gameObject.activeSelf);
                // Fetching again and getting nothing back shows that both deletions reached the
                // server, not only the local inbox.
                MailManager.Instance.FetchMail(true);
                host.RunUntil(() => !MailManager.Instance.FetchPending, "the inbox");
                Assert.Empty(MailManager.Instance.inbox);
            }
        }

        [Fact]
        public void ScrollingToTheEndOfTheInboxFetchesTheNextPageOfFetchAmountMails()
        {
            using (var host = ProfilePrefabs.Host())
            {
                host.LoadToGame();
                TakeSurvey(host);
                // The page size is set after the survey's own fetch, so only the fetch made by
                // OpenInbox uses pages of three: gift, daily_allowance and message.
                Engine.GameData.config["CLIENT_FETCH_AMOUNT"] = 3;

                var screen = OpenInbox(host);
                // A full page may have more behind it: its last mail waits for the next page.
                Assert.Equal(new[] { "gift", "daily_allowance" }, MailManager.Instance.inbox.Select(m => m.message_type));
                // The first page holds three mails, which makes it full, so its last mail
                // (message) is held back and the inbox shows two.
                Assert.False(MailManager.Instance.RetrievedAllMessages);

                // Dragging the list up by 2000 reaches its end, which fetches the next page; that
                // page comes back short, so RetrievedAllMessages turns true and the held mail
                // joins as the third row.
                EventSystem.Drag(screen.uiScroll.gameObject, new Vector2(0, 2000));
                host.RunUntil(() => MailManager.Instance.RetrievedAllMessages && Rows(screen).Length == 3, "the next page");
                Assert.Equal(new[] { "gift", "daily_allowance", "message" }, MailManager.Instance.inbox.Select(m => m.message_type));
                Assert.Equal(3, MailManager.Instance.UnreadCount);

                // With every mail already retrieved, another fetch adds nothing and the inbox
                // stays at three.
                MailManager.Instance.FetchMail(false);
                host.RunUntil(() => !MailManager.Instance.FetchPending, "a fetch past the end");
                Assert.Equal(3, MailManager.Instance.inbox.Count);
            }
        }

        [Fact]
        public void AGiftRewardsItsItemsTimesTheMultiplierAndAFailedClaimRewardsNothing()
        {
            using (var host = ProfilePrefabs.Host())
            {
                host.LoadToGame();
                TakeSurvey(host);
                var screen = OpenInbox(host);
                // The diamond balance is read before the gift opens, so the reward is checked as a
                // difference.
                int diamonds = UserManager.GetWalletValue(CurrencyCode.Diamonds);

                EventSystem.Tap(Row(screen, "gift").button.gameObject);
                host.RunUntil(() => screen.inboxPanel.gameObject.activeSelf, "the gift to open");
                // The gift's items, times its multiplier, come to 10 more diamonds and 5 of item
                // 1009.
                Assert.Equal(diamonds + 10, UserManager.GetWalletValue(CurrencyCode.Diamonds));
                Assert.Equal(5, UserManager.GetItemCount(1009));
                Input.PressKey(KeyCode.Escape);
                host.RunUntil(() => !screen.inboxPanel.gameObject.activeSelf, "the gift to close");

                // The allowance is gone from the server when it is read: the claim fails.
                var allowance = Row(screen, "daily_allowance");
                var mail = (MailData)allowance.Data;
                bool deleted = false;
                // Deleting through MailServices and waiting for a successful response removes the
                // allowance on the server, while the client's row and its MailData remain.
                MailServices.DeleteMessage(mail.id, response => deleted = response.success);
                host.RunUntil(() => deleted, "the server-side deletion");
                var claimed = new List<MailData>();
                // Collecting OnMailClaimed results into a list lets the test wait for exactly one
                // claim result.
                MailManager.OnMailClaimed += claimed.Add;
                int keys = UserManager.GetWalletValue(CurrencyCode.Keys);
                Assert.Empty(PlayerFlows.Logged("System.", () =>
                {
                    EventSystem.Tap(allowance.button.gameObject);
                    host.RunUntil(() => claimed.Count == 1, "the failed claim");
                    // Two more frames let the UI react to the failed claim before its state is
                    // checked.
                    EngineLoop.RunFrames(2);
                }));
                // A failed claim reports null through OnMailClaimed; the mail stays unread, the
                // count stays at 2, the key balance is unchanged, the panel stays shut and the
                // row's load wheel is hidden.
                Assert.Null(claimed[0]);
                Assert.False(MailManager.Instance.ClaimMailPending);
                Assert.False(mail.is_read);
                Assert.Equal(2, MailManager.Instance.UnreadCount);
                Assert.Equal(keys, UserManager.GetWalletValue(CurrencyCode.Keys));
                Assert.False(screen.inboxPanel.gameObject.activeSelf);
                Assert.False(Row(screen, "daily_allowance").loadWheel.activeSelf);
            }
        }

        [Fact]
        public void AMailLinkGoesToItsScreenWebPageOrStoreKey()
        {
            using (var host = ProfilePrefabs.Host())
            {
                host.LoadToGame();
                var screen = OpenInbox(host);
                // The mail is built from a dictionary with a web link and opened through
                // OpenMessage directly, so no server exchange is involved.
                var mail = new MailData(new Dictionary<string, object>
                {
                    ["id"] = "1", ["message_type"] = "message", ["subject"] = "New", ["content"] = "Look",
                    ["link"] = new Dictionary<string, object> { ["type"] = "web", ["text"] = "READ", ["destination"] = "https://example.com/news" }
                });
                screen.OpenMessage(mail);
                Assert.True(screen.inboxPanel.linkGroup.activeSelf);
                Assert.Equal("READ", screen.inboxPanel.linkLabel.text);
                // Logged returns each logged line that starts with the OpenURL prefix, with the
                // prefix removed, so the link's destination is the only entry.
                Assert.Equal(new[] { "https://example.com/news" }, PlayerFlows.Logged("[Application] OpenURL ", () => EventSystem.Tap(screen.inboxPanel.linkGroup)));

                mail.link = null;
                // SetData reads the link again, so with the link set to null the link group hides.
                screen.inboxPanel.SetData(mail);
                Assert.False(screen.inboxPanel.linkGroup.activeSelf);

                mail.link = new LinkData { type = "IAP", destination = "diamonds_100" };
                // An IAP link opens the store popup, and Back closes it before the next case.
                screen.inboxPanel.SetData(mail);
                EventSystem.Tap(screen.inboxPanel.linkGroup);
                Assert.IsType<StorePopup>(PopupManager.Instance.CurrentPopup);
                ProfilePrefabs.Back();

                // The type is matched whatever its case.
                mail.link = new LinkData { type = "Screen", destination = "ChallengeFeedScreen#tab#1" };
                screen.inboxPanel.SetData(mail);
                EventSystem.Tap(screen.inboxPanel.linkGroup);
                // Only the text before the first '#' names the screen: the destination opens
                // ChallengeFeedScreen.
                Assert.Equal("ChallengeFeedScreen", ScreenManager.Instance.OpenScreen.name);
            }
        }

        [Fact]
        public void WithTheNetworkOffTheInboxFetchWaitsBehindTheConnectionPopupUntilItIsBack()
        {
            using (var host = ProfilePrefabs.Host())
            {
                host.LoadToGame();
                // The first inbox is allowed to finish while online, so the pending fetch asserted
                // below belongs to a later fetch.
                host.RunUntil(() => !MailManager.Instance.FetchPending, "the first inbox");
                Application.internetReachability = NetworkReachability.NotReachable;
                var screen = ProfilePrefabs.OpenProfile();
                // Thirty frames give the offline request time to bring up the
                // ConnectionIssuePopup, and the fetch stays pending behind it.
                EngineLoop.RunFrames(30);
                Assert.IsType<ConnectionIssuePopup>(PopupManager.Instance.CurrentPopup);
                Assert.True(MailManager.Instance.FetchPending);

                Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
                // Once the network is reachable again, the popup closes without a tap and the held
                // fetch fills the two rows.
                host.RunUntil(() => PopupManager.Instance.CurrentPopup == null && Rows(screen).Length == 2, "the popup to close and the inbox rows");
            }
        }
    }
}
