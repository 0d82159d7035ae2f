/*
 * Exercises purchases, out-of-currency popups and the store's listings and limits, along with
 * video ad rewards, the offerwall and surveys, all through the game's managers. Each check reads
 * both the client wallet and the server's copy of the player. Game() clears the ad manager's
 * static lists, loads a returning player and sets the clock offset to a minute. The other helpers
 * buy straight through ChallengeManager, fetch the server's user as JSON, compare wallets on both
 * sides, and open the store through the inbox's store mail. Tests that change store or survey data
 * destroy and re-add the manager component before reading its Instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.dalvalin.space;
using Prime31;
using Space.Server;
using TapjoyUnity;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Space.Tests
{
    /// <summary>
    /// Buying, out of currency, the store, video ads, the offerwall and surveys, through the game's
    /// own code against the stand-ins. The stand-in server starts a player with 1000 cash, 10 keys
    /// and 10 diamonds.
    /// </summary>
    public class StoreJobsTests
    {
        /// <summary>Loaded to GAME with the store's prefabs; the ad manager's process-wide list is cleared as a new process has it.</summary>
        static GameHost Game()
        {
            // Both lists are static, so anything left by an earlier host in the same process is
            // cleared first.
            ZenmetorAdsManager.debugAdNetworksDict.Clear();
            ZenmetorAdsManager.UncollectedRewards.Clear();
            var host = new GameHost();
            PlayerFlows.LoadReturningPlayer(host);
            // The store is opened a minute after the account was made, not within its first second.
            CSTime.TimeOffset = 60;
            return host;
        }

        /// <summary>
        /// The buy FurnitureInfoScreen makes, run until it finishes or a popup opens; [0] holds the finished transaction
        /// (called, not tapped: the screen's buy button keeps the transaction the tests read to itself).
        /// </summary>
        static Transaction[] Buy(GameHost host, int itemId)
        {
            // A one-element array lets the callback store the transaction for the caller to read.
            // [0] stays null when a popup opens before the purchase ends.
            var done = new Transaction[1];
            ChallengeManager.Instance.TryPurchaseItem(ItemManager.GetByItemID(itemId), t => done[0] = t);
            host.RunUntil(() => done[0] != null || PopupManager.Instance.CurrentPopup != null, "the purchase");
            return done;
        }

        /// <summary>The player as the stand-in server holds it.</summary>
        static Dictionary<string, object> ServerUser(GameHost host)
        {
            string json = null;
            // The user arrives as a JSON string in a callback, and the loop runs until it does.
            // MiniJSON turns it into a dictionary.
            UserServices.User(s => json = s);
            host.RunUntil(() => json != null, "the user from the server");
            return (Dictionary<string, object>)MiniJSON.Json.Deserialize(json);
        }

        /// <summary>Cash, diamonds and the ids owned (ascending), on the client and on the server.</summary>
        static void AssertWallet(GameHost host, int cash, int diamonds, params int[] items)
        {
            var user = ServerUser(host);
            // Client and server are each compared as a pair of cash then diamonds.
            Assert.Equal(new[] { cash, diamonds }, new[] { UserManager.GetWalletValue(CurrencyCode.Cash), UserManager.GetWalletValue(CurrencyCode.Diamonds) });
            Assert.Equal(new[] { cash, diamonds }, new[] { Util.GetInt(Util.GetDict(user, "currency"), "cash"), Util.GetInt(Util.GetDict(user, "currency"), "diamonds") });
            Assert.Equal(items, UserManager.InventoryList.OrderBy(i => i));
            // Inventory ids are sorted on both sides, and the server's keys are strings parsed to
            // int. With no items given, both inventories must be empty.
            Assert.Equal(items, Util.GetDict(user, "inventory").Keys.Select(int.Parse).OrderBy(i => i));
        }

        static StoreButton StoreButton(StorePopup popup, string key)
        {
            // First throws if no button in the popup carries the key.
            return popup.GetComponentsInChildren<StoreButton>().First(b => b.GetData().key == key);
        }

        /// <summary>The store's free rewards: 0 video, 1 offers, 2 survey.</summary>
        static RewardButton FreeButton(StorePopup store, int index)
        {
            return store.rewardGrid.GetComponentsInChildren<RewardButton>()[index];
        }

        /// <summary>The store, from the link of the store mail that every new player gets: the inbox, the mail's row, its link.</summary>
        internal static StorePopup OpenStore(GameHost host)
        {
            var inbox = InboxJobsTests.OpenInbox(host);
            // The mail's row is tapped only if its panel is not already showing. The wait ends
            // once the panel is active and no claim is pending.
            if (!inbox.inboxPanel.gameObject.activeSelf) EventSystem.Tap(InboxJobsTests.Row(inbox, "message").button.gameObject);
            host.RunUntil(() => inbox.inboxPanel.gameObject.activeSelf && !MailManager.Instance.ClaimMailPending, "the store mail");
            EventSystem.Tap(inbox.inboxPanel.linkGroup);
            host.RunUntil(() => PopupManager.Instance.CurrentPopup is StorePopup, "the store");
            return (StorePopup)PopupManager.Instance.CurrentPopup;
        }

        [Fact]
        public void BuyingAnItemDebitsTheWalletAndTooLittleCurrencyTakesTheOutOfCurrencyPath()
        {
            using (var host = Game())
            {
                // Item 1001 takes the wallet from 1000 cash to 100.
                Assert.True(Buy(host, 1001)[0].IsSuccess);
                AssertWallet(host, 100, 10, 1001);

                var purchase = Buy(host, 1003);
                Assert.Null(purchase[0]);
                // The failed buy leaves no transaction and no change on either side; the
                // out-of-currency popup opens in its place.
                var ooc = Assert.IsType<OOCPopup>(PopupManager.Instance.CurrentPopup);
                AssertWallet(host, 100, 10, 1001);

                // 300 cash short is 290 diamonds more than held: only the 550 pack covers it, and the player leaves it unpaid.
                var pack = ooc.GetComponentsInChildren<StoreButton>().Single();
                Assert.Equal("diamonds_550", pack.GetData().key);
                EventSystem.Tap(pack.gameObject);
                // Leaving the pack unpaid cancels the transaction and closes the popup, and the
                // wallet stays as it was.
                host.RunUntil(() => purchase[0] != null, "the purchase ending");
                Assert.True(purchase[0].IsCancelled);
                Assert.Null(PopupManager.Instance.CurrentPopup);
                AssertWallet(host, 100, 10, 1001);
            }
        }

        [Fact]
        public void ConvertingDiamondsCoversTheShortfallAndThePurchaseGoesThrough()
        {
            using (var host = Game())
            {
                // Item 1011 is bought twice, yet the wallet check below lists it once, since the
                // inventory is compared as ids owned.
                foreach (int id in new[] { 1003, 1007, 1011, 1011 })
                    Assert.True(Buy(host, id)[0].IsSuccess);
                var purchase = Buy(host, 1008);
                var ooc = Assert.IsType<OOCPopup>(PopupManager.Instance.CurrentPopup);
                // 10 cash short at the config's rate of 1 diamond each, with 10 diamonds held: the conversion is offered.
                Assert.True(ooc.conversionGroup.gameObject.activeSelf);
                Assert.False(ooc.IAPGroup.gameObject.activeSelf);
                // The label shows the 10 diamonds the conversion will use.
                Assert.Equal(TextFormat.Currency(10, CurrencyCode.Diamonds), ooc.remainingAmountLabel.text);

                EventSystem.Tap(ooc.buyButton.gameObject);
                host.RunUntil(() => purchase[0] != null, "the purchase");

                Assert.True(purchase[0].IsSuccess);
                Assert.Null(PopupManager.Instance.CurrentPopup);
                // The conversion takes the last 10 diamonds, and cash ends at 0.
                AssertWallet(host, 0, 0, 1003, 1007, 1008, 1011);
            }
        }

        [Theory]
        [InlineData(new[] { 1010 }, true, new string[0])]
        [InlineData(new[] { 600, 600 }, false, new[] { "diamonds_550" })]
        [InlineData(new[] { 1100 }, false, new[] { "diamonds_100", "diamonds_550" })]
        [InlineData(new[] { 2000 }, false, new[] { "diamonds_550" })]
        public void OutOfCurrencyOffersTheConversionOrThePacksCoveringTheShortfallAndExitCancels(int[] cashCosts, bool conversion, string[] packs)
        {
            using (var host = Game())
            {
                bool sent = false;
                // The flag records whether the transaction was ever sent for server validation;
                // after a cancel it must not be.
                var transaction = new Transaction { ServerValidation = () => sent = true };
                // Each cost becomes one cash item. The popup opening for 600 plus 600 shows that
                // the costs count together.
                transaction.costs.AddRange(cashCosts.Select(c => new TransactionItem(CurrencyCode.Cash, (int)CurrencyCode.Cash, c)));
                UserManager.TryPurchase(transaction);
                EngineLoop.RunFrames(2);

                var ooc = Assert.IsType<OOCPopup>(PopupManager.Instance.CurrentPopup);
                Assert.Equal(conversion, ooc.conversionGroup.gameObject.activeSelf);
                Assert.Equal(packs, ooc.GetComponentsInChildren<StoreButton>().Select(b => b.GetData().key));
                // The popup's CloseButton is found by child name. Closing cancels the transaction
                // at once.
                EventSystem.Tap(ooc.transform.Find("CloseButton").gameObject);
                Assert.True(transaction.IsCancelled);
                Assert.False(sent);
                Assert.Null(PopupManager.Instance.CurrentPopup);
            }
        }

        [Fact]
        public void TheStoreListsItsOffersSellsASoftCurrencyPackAndCancelsAnUnpaidInAppPack()
        {
            using (var host = Game())
            {
                var store = OpenStore(host);
                // Lists the keys of the store buttons in one grid, in display order.
                Func<RectTransform, string[]> keys = grid => grid.GetComponentsInChildren<StoreButton>().Select(b => b.GetData().key).ToArray();
                Assert.Equal(new[] { "starter_pack" }, keys(store.bundleGrid));
                Assert.Equal(new[] { "diamonds_100", "diamonds_550" }, keys(store.diamondGrid));
                // The price label shows the billing list price for the in-app pack.
                Assert.Equal(GoogleIAB.ListPrice, StoreButton(store, "diamonds_100").priceLabel.text);
                Assert.Equal(new[] { "cash_1000" }, keys(store.cashGrid));
                Assert.Equal(new[] { "keys_10" }, keys(store.keyGrid));
                Assert.Equal(3, store.rewardGrid.GetComponentsInChildren<RewardButton>().Length);

                // The cash pack is paid in diamonds: 10 diamonds become 1000 cash. It is recorded
                // once in the client's count and in the server's buyRecord.
                EventSystem.Tap(StoreButton(store, "cash_1000").gameObject);
                host.RunUntil(() => UserManager.GetPurchaseCount("cash_1000") == 1, "the pack");
                AssertWallet(host, 2000, 0);
                Assert.Equal(1, Util.GetInt(Util.GetDict(ServerUser(host), "buyRecord"), "cash_1000"));

                EventSystem.Tap(StoreButton(store, "diamonds_100").gameObject);
                // Each unpaid attempt logs iap_event_cancel. After two of them the purchase count
                // is still 0 and the wallet is unchanged.
                host.RunUntil(() => GameServer.PixelLog.Any(q => q.Contains("iap_event_cancel")), "the billing's answer");
                EventSystem.Tap(StoreButton(store, "diamonds_100").gameObject);
                host.RunUntil(() => GameServer.PixelLog.Count(q => q.Contains("iap_event_cancel")) == 2, "the second answer");
                Assert.Equal(0, UserManager.GetPurchaseCount("diamonds_100"));
                AssertWallet(host, 2000, 0);
            }
        }

        [Fact]
        public void APaidInAppPackGrantsItsRewardsWithTheItemMultiplierAndEndsAtItsLimit()
        {
            using (var host = Game())
            {
                var store = OpenStore(host);
                // AnswerPaid is static, so the finally sets it back even when the purchase wait
                // fails.
                GoogleIAB.AnswerPaid = true;
                try
                {
                    var purchases = PlayerFlows.Logged("Kochava event Purchase: ", () => { EventSystem.Tap(StoreButton(store, "starter_pack").gameObject); host.RunUntil(() => UserManager.GetPurchaseCount("starter_pack") == 1, "the purchase"); });
                    // The purchase event logged carries the pack's id, currency and sum.
                    Assert.Equal(new[] { "{\"id\":\"starter_pack\",\"currency\":\"USD\",\"sum\":2.99}" }, purchases);
                }
                finally
                {
                    GoogleIAB.AnswerPaid = false;
                }
                // Starting from 1000 cash, 10 keys and 10 diamonds, the pack adds 2000 cash, 10
                // keys, 50 diamonds and 5 of item 1001.
                Assert.Equal(new[] { 3000, 20, 60, 5 }, new[] { CurrencyCode.Cash, CurrencyCode.Keys, CurrencyCode.Diamonds }
                    .Select(UserManager.GetWalletValue).Append(UserManager.GetItemCount(1001)));
                // With its limit reached, the starter pack drops out of the bundle grid.
                Assert.Empty(store.bundleGrid.GetComponentsInChildren<StoreButton>());
            }
        }

        [Fact]
        public void TheStoreOffersWhatIsInItsWindowAndUnderItsLimitButNotWhatADiscountReplaces()
        {
            using (var host = Game())
            {
                long now = CSTime.Now;
                // Each test offer costs 1 diamond and grants 1 cash; only its window, limit and
                // discounted key vary.
                Func<string, long, long, int, string, StoreData> offer = (key, start, end, limit, discounted) => new StoreData
                {
                    key = key, type = StoreData.Type.Currency, startTime = start, endTime = end, limit = limit, discountedKey = discounted,
                    cost = new TransactionItem(CurrencyCode.Diamonds, 2, 1), rewards = new[] { new TransactionItem(CurrencyCode.Cash, 0, 1) }
                };
                // open is inside its window; future has not started and ended is past. limited has
                // used its one purchase, while twice has used one of two. full is left out because
                // sale names it as its discountedKey. A limit of 0 means no limit.
                Engine.GameData.storeDatas.AddRange(new[]
                {
                    offer("open", now - 10, now + 10, 0, ""), offer("future", now + 100, long.MaxValue, 0, ""), offer("ended", 0, now - 1, 0, ""),
                    offer("limited", 0, long.MaxValue, 1, ""), offer("twice", 0, long.MaxValue, 2, ""), offer("full", 0, long.MaxValue, 0, ""),
                    offer("sale", 0, long.MaxValue, 0, "full")
                });
                UserManager.IncrementPurchaseCount(Engine.GameData.storeDatas.Find(d => d.key == "limited"));
                UserManager.IncrementPurchaseCount(Engine.GameData.storeDatas.Find(d => d.key == "twice"));
                Assert.Equal(new[] { "starter_pack", "diamonds_100", "diamonds_550", "cash_1000", "keys_10", "open", "twice", "sale" },
                    StoreManager.Instance.GetAvailable().Select(d => d.key));

                // The starter pack's week runs from the player's creation.
                UserManager.MyUserData.info["created"] = now - 8 * CSTime.Day;
                // DestroyImmediate removes the old manager now, so the new component is the one
                // Instance reads.
                UnityEngine.Object.DestroyImmediate(StoreManager.Instance);
                host.EngineObject.AddComponent<StoreManager>();
                Assert.DoesNotContain("starter_pack", StoreManager.Instance.GetAvailable().Select(d => d.key));
            }
        }

        [Fact]
        public void AWatchedVideoIsRewardedWithDiamondsCollectedOnce()
        {
            using (var host = Game())
            {
                // The store takes the day's count from the server.
                UserManager.Instance.AdsCount = 3;
                var store = OpenStore(host);
                host.RunUntil(() => UserManager.Instance.AdsCount == 0, "the day's count");
                Assert.True(store.videoAdsButton.rewardButton.enabled);

                EventSystem.Tap(store.videoAdsButton.rewardButton.gameObject);
                // The reward first appears as uncollected and is then collected; the wallet gains
                // one diamond, and the server's adsCount becomes 1.
                host.RunUntil(() => ZenmetorAdsManager.UncollectedRewards.Count == 1, "the ad's reward");
                host.RunUntil(() => ZenmetorAdsManager.UncollectedRewards.Count == 0, "the reward collected");

                Assert.Equal(1, UserManager.Instance.AdsCount);
                AssertWallet(host, 1000, 11);
                Assert.Equal(1, Util.GetInt(ServerUser(host), "adsCount"));
            }
        }

        [Fact]
        public void AUsedAdTokenIsRefusedAndTheDailyLimitClosesTheVideoButton()
        {
            using (var host = Game())
            {
                // With a limit of one video a day, the single watch below closes the button.
                Engine.GameData.config["ZENMETOR_ADS_MAX_VIDEOS_PER_DAY"] = 1;
                var store = OpenStore(host);
                EventSystem.Tap(store.videoAdsButton.rewardButton.gameObject);
                host.RunUntil(() => ZenmetorAdsManager.UncollectedRewards.Count == 1, "the ad's reward");
                // The reward is kept so that it can be claimed a second time.
                var reward = ZenmetorAdsManager.UncollectedRewards[0];
                host.RunUntil(() => ZenmetorAdsManager.UncollectedRewards.Count == 0, "the reward collected");
                Assert.False(store.videoAdsButton.rewardButton.enabled);
                Assert.Equal("NO VIDEOS\nAVAILABLE", store.videoAdsButton.notAvailableText.text);

                // Kept as uncollected, the reward is claimed again when the store opens: its used token is refused and it is dropped.
                PopupManager.Instance.CloseAll();
                ZenmetorAdsManager.UncollectedRewards.Add(reward);
                store = OpenStore(host);
                host.RunUntil(() => ZenmetorAdsManager.UncollectedRewards.Count == 0, "the refusal");
                Assert.False(store.videoAdsButton.rewardButton.enabled);

                // A first claim with it fails: the store closes on an error message.
                ZenmetorAdsManager.RewardPlayer(reward);
                host.RunUntil(() => PopupManager.Instance.CurrentPopup is GenericPopup, "the error message");
                // Neither the refused nor the failed claim paid out: diamonds stay at 11.
                AssertWallet(host, 1000, 11);
            }
        }

        [Fact]
        public void TheOfferwallIsActivatedShownAndDismissedThenTheInboxIsFetched()
        {
            using (var host = Game())
            {
                var store = OpenStore(host);
                // The counters track how often the offerwall is shown and how often mail is
                // received.
                int shows = 0, fetches = 0;
                Action<TJPlacement> shown = p => shows++;
                // OnContentShow is a static event, so the handler is removed in the finally.
                TJPlacement.OnContentShow += shown;
                MailManager.OnMailReceived += () => fetches++;
                var offers = FreeButton(store, 1);
                Assert.True(offers.rewardButton.enabled);
                try
                {
                    EventSystem.Tap(offers.rewardButton.gameObject);
                    host.RunUntil(() => fetches == 1, "the inbox");
                    Assert.Equal(1, shows);
                    // The toaster appears in the effects layer, and its text points the player to
                    // the inbox.
                    host.RunUntil(() => CanvasLayers.Instance.effects.GetComponentInChildren<TapjoyToaster>() != null, "the offerwall's toaster, after the welcome");
                    Assert.Contains("claimed in your inbox", CanvasLayers.Instance.effects.GetComponentInChildren<TapjoyToaster>().text.text);

                    // Each tap shows the offerwall once and fetches the inbox once.
                    EventSystem.Tap(offers.rewardButton.gameObject);
                    host.RunUntil(() => fetches == 2, "the inbox again");
                    Assert.Equal(2, shows);
                }
                finally
                {
                    TJPlacement.OnContentShow -= shown;
                }
            }
        }

        [Fact]
        public void ATakenSurveyIsActivatedRecordedAsDoneAndItsRewardArrivesInTheInbox()
        {
            using (var host = Game())
            {
                var store = OpenStore(host);
                var survey = SurveyManager.Instance.CurrentSurvey;
                Assert.Equal(1, survey.surveyData.id);
                EventSystem.Tap(FreeButton(store, 2).rewardButton.gameObject);
                // The survey counts as taken once its thank-you mail reaches the inbox.
                host.RunUntil(() => MailManager.Instance.inbox.Any(m => m.subject == "Thanks for taking our survey"), "the survey's reward");

                Assert.Null(PopupManager.Instance.CurrentPopup);
                Assert.Null(SurveyManager.Instance.CurrentSurvey);
                Assert.Equal(new[] { 1 }, UserManager.MyUserData.completedSurveys);
                // The server holds the done survey's id as 1L, since MiniJSON reads whole numbers
                // as long.
                Assert.Equal(new object[] { 1L }, Util.GetList(ServerUser(host), "surveys"));

                // Offered again, the done survey is refused: an error message, no web view.
                SurveyManager.ShowSurvey(survey); // no control in the shipped view: the store drops the survey button once it is done
                host.RunUntil(() => PopupManager.Instance.CurrentPopup is GenericPopup, "the error message");
            }
        }

        [Theory]
        [InlineData("id", 1)]
        [InlineData("timestamp_soonest", 2)]
        [InlineData("timestamp_latest", 3)]
        public void TheSurveyOfferedIsTheOpenOneForThePlayerThatThePriorityChooses(string priority, int expected)
        {
            using (var host = Game())
            {
                long now = CSTime.Now;
                // An end of 0 counts as no end. Each survey has one criterion with a link and a
                // minimum level.
                Func<int, long, long, int, SurveyData> survey = (id, start, end, minLevel) => new SurveyData(new Dictionary<string, object>
                {
                    { "id", id }, { "start_date", start }, { "end_date", end },
                    { "criteria", new List<object> { new Dictionary<string, object> { { "link", "https://survey.example/s/" + id }, { "min_level", minLevel } } } }
                });
                // 6 wants a higher level, 5 has not started, 4 is done; 3 is always open, 1 and 2 end in turn.
                Engine.GameData.surveyDatas = new List<SurveyData> { survey(6, 0, 0, 2), survey(5, now + 100, 0, 0), survey(4, 0, 0, 0), survey(3, 0, 0, 0), survey(1, 0, now + 200, 0), survey(2, 0, now + 100, 0) };
                // Survey 4 is marked done, so it cannot be chosen.
                UserManager.MyUserData.completedSurveys.Add(4);
                Engine.GameData.config["CLIENT_SURVEY_PRIORITY"] = priority;
                // The manager is rebuilt so that its current survey comes from the new list and
                // priority.
                UnityEngine.Object.DestroyImmediate(SurveyManager.Instance);
                host.EngineObject.AddComponent<SurveyManager>();

                // Of the open surveys 1, 2 and 3: by id the lowest, 1, is chosen; by soonest end,
                // 2, which ends at now + 100; by latest end, 3, which has no end.
                Assert.Equal(expected, SurveyManager.Instance.CurrentSurvey.surveyData.id);
            }
        }
    }
}
