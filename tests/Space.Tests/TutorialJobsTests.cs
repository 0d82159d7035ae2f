using System.Linq;
using com.dalvalin.space;
using Space.Server;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Space.Tests
{
    public class TutorialJobsTests
    {
        public static GameObject Canvas()
        {
            var canvas = GameHost.CanvasPrefab();
            var layers = canvas.GetComponent<CanvasLayers>();
            layers.tutorial.gameObject.AddComponent<CanvasGroup>();
            var footer = WiredPrefab.Build<Footer>("Footer");
            var buttons = GameHost.Layer(footer.gameObject, "Buttons");
            footer.screenNames = new[] { "ChallengeFeedScreen", "ShoppingScreen", "ProfileScreen" };
            footer.buttons = new[] { "HomeButton", "ShopButton", "ProfileButton" }.Select(n => WiredPrefab.Child<FooterButton>(buttons, n)).ToArray();
            layers.overlayList.list.Add(footer.gameObject);
            layers.overlayList.list.Add(WiredPrefab.Build<Header>("Header").gameObject);
            return canvas;
        }

        static void TutorialUi()
        {
            EngineLoop.AddAsset("UI/Prefabs/Canvas", Canvas);
            EngineLoop.AddAsset("UI/Prefabs/Tutorial/TutorialCutout", () =>
            {
                var cutout = WiredPrefab.Build<TutorialCutout>("TutorialCutout");
                cutout.shadowOnly.gameObject.AddComponent<Image>();
                return cutout.gameObject;
            });
            EngineLoop.AddAsset("UI/Prefabs/Tutorial/TutorialPopup", () =>
            {
                return WiredPrefab.Build<TutorialPopup>("TutorialPopup").gameObject;
            });
            EngineLoop.AddAsset("UI/Prefabs/Tutorial/TutorialSpinner", () => WiredPrefab.Build<CanvasGroupFade>("TutorialSpinner").gameObject);
            EngineLoop.AddAsset("World/Prefabs/Main Camera", () =>
            {
                var camera = GameHost.MainCameraPrefab();
                camera.transform.Find("BackgroundPlane").GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Unlit/Texture"));
                new GameObject("BlindCamera", typeof(Camera)).transform.SetParent(camera.transform, false);
                return camera;
            });
            RenderSettings.skybox = new Material(Shader.Find("Skybox/Cubemap")) { name = "skyBox" };
            EngineLoop.AddAsset("World/Materials/Shadow/Transparent", new Material(Shader.Find("Transparent")));
            EngineLoop.AddAsset("World/Prefabs/Environment/CubeSpawner", () => new GameObject("CubeSpawner", typeof(ObjectSpawnerBehavior), typeof(SpawnerAlignment)));
            EngineLoop.AddAsset("UI/Prefabs/Screens/RoomDesignScreen", () =>
            {
                var screen = WiredPrefab.Build<RoomDesignScreen>("RoomDesignScreen");
                Object.DestroyImmediate(screen.lightTweakPanel.gameObject);
                screen.iconPrefab = WiredPrefab.Build<DecorIcon>("DecorIcon").gameObject;
                screen.searchBar.gameObject.AddComponent<Button>();
                screen.furnitureGrid.defaultHeader = WiredPrefab.Row<UIScrollHeader>("Header", 750, 60);
                screen.furnitureItemPrefab = WiredPrefab.Build<FurnitureItemButton>("FurnitureItemButton");
                screen.noItemsOwnedPrefab = WiredPrefab.Row<FullCanvasWidthLayout>("NoItemsOwned", 750, 200);
                screen.mBorrowPanel.uiScroll.gameObject.AddComponent<UIScrollHeaderController>();
                WiredPrefab.Wire(screen.requirementsPanel.AddComponent<RequirementsPanel>(), 1);
                return screen.gameObject;
            });
            EngineLoop.AddAsset("UI/Prefabs/Screens/ChallengeFeedScreen", () =>
            {
                var feed = WiredPrefab.Build<ChallengeFeedScreen>("ChallengeFeedScreen");
                feed.headerStrings = new[] { "LIVE", "VOTING", "RESULTS" };
                feed.headerColors = new[] { Color.white, Color.white, Color.white };
                feed.challengeScroll.defaultHeader = feed.feedFirstHeader = WiredPrefab.Row<ChallengeFeedHeader>("ChallengeFeedHeader", 750, 60);
                feed.challengeScroll.defaultLayout = WiredPrefab.Build<ChallengeLayout>("ChallengeLayout");
                return feed.gameObject;
            });
            EngineLoop.AddAsset("UI/Prefabs/Popups/ChallengeInfoPopup", () =>
            {
                var popup = WiredPrefab.Build<ChallengeInfoPopup>("ChallengeInfoPopup");
                popup.prizePrefab = WiredPrefab.Build<PrizeButton>("PrizeButton").gameObject;
                popup.topDesignPrefab = WiredPrefab.Build<InfoDesignLayout>("InfoDesignLayout").gameObject;
                popup.seriesPrizePrefab = WiredPrefab.Build<SeriesPrizeScroll>("SeriesPrizeScroll").gameObject;
                popup.topDesignsGrid.AddComponent<GridLayoutGroup>();
                return popup.gameObject;
            });
            EngineLoop.AddAsset("UI/Prefabs/Popups/TutorialNameEntryPopup", () => WiredPrefab.Build<TutorialNameEntry>("TutorialNameEntryPopup").gameObject);
            EngineLoop.AddAsset("UI/Prefabs/Popups/TutorialRewardPopup", () => WiredPrefab.Build<TutorialReward>("TutorialRewardPopup").gameObject);
        }

        static TutorialPopup Dialog { get { return CanvasLayers.Instance.tutorial.GetComponentInChildren<TutorialPopup>(true); } }

        static void PressDialogButton() { Dialog.buttons[0].button.onClick.Invoke(); }

        static FurnitureData NufItemFor(ObjectSpawnerBehavior spawner)
        {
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
                ChallengeManager.Instance.SelectSpawner(spawner);
                ChallengeManager.Instance.SelectItem(NufItemFor(spawner));
            }
            host.RunUntil(() => room.IsFull, "the required spots filled");
            ((RoomDesignScreen)ScreenManager.Instance.OpenScreen).OnSubmitButtonPressed();
            EngineLoop.RunFrames(2);
            Assert.Equal("SUBMIT YOUR DESIGN", Dialog.titleLabel.text);
            return room;
        }

        [Fact]
        public void NewPlayerDesignsTheTutorialRoomEntersItNamesThemselvesAndIsRewarded()
        {
            using (var host = new GameHost())
            {
                TutorialUi();
                var room = DesignTheTutorialRoom(host);
                var challenge = ChallengeManager.Instance.CurrentChallenge;
                int cash = UserManager.GetWalletValue(CurrencyCode.Cash);
                Dialog.cutoutButton.OnButtonPressed();

                host.RunUntil(() => PopupManager.Instance.CurrentPopup is TutorialNameEntry, "the name entry");
                Assert.True(UserManager.ChallengeIsEntered(challenge));
                Assert.Equal(room.Spawners.Sum(s => NufItemFor(s).costAmount), UserManager.MyUserData.profile.designValue);
                Assert.Equal(cash + challenge.Rewards[0].count_i, UserManager.GetWalletValue(CurrencyCode.Cash));
                var entry = (TutorialNameEntry)PopupManager.Instance.CurrentPopup;
                entry.inputField.text = "Tutee";
                entry.OnSubmitName(entry.inputField.text);
                entry.OnExitPressed();
                host.RunUntil(() => PopupManager.Instance.CurrentPopup is TutorialReward, "the reward");
                ((TutorialReward)PopupManager.Instance.CurrentPopup).closeButton.onClick.Invoke();
                EngineLoop.RunFrames(3);

                Assert.Equal("Tutee", UserManager.UserName);
                Assert.Equal("ChallengeFeedScreen", ScreenManager.Instance.OpenScreen.name);
                Assert.Null(ChallengeManager.Instance.CurrentChallenge);
                Assert.True(ScreenManager.Instance.GetOverlay("Header").GetComponent<Header>().content.activeSelf);
                Assert.False(TutorialManager.ShowNufDesign);
                Assert.Equal("Tutorial.EnterVoting", TutorialManager.CurrentStep.key);
            }
        }

        static void Restart(GameHost host)
        {
            Engine.Reset();
            host.RunUntil(() => LoadingManager.Instance != null, "the reboot");
            LoadingManager.Instance.StartLoading();
            host.RunUntil(() => Engine.CurrentProcessingMode == Engine.ProcessingMode.GAME, "the game again");
            EngineLoop.RunFrames(2);
        }

        [Fact]
        public void StepsSavedAsQuestsAreSkippedOnTheNextStartAndTheHelpStepSavesItsOwn()
        {
            using (var host = new GameHost())
            {
                TutorialUi();
                host.LoadToGame();
                var done = new[] { "Tutorial.Welcome", "Tutorial.EnterVoting", "Tutorial.EnterChallengeFromFeed", "Tutorial.PurchaseButton" };
                UserManager.Instance.SaveQuests(done.Select(key => new QuestData { key = key, progress = 1 }).ToList());
                host.RunUntil(() => UserManager.MyUserData.GetQuest("Tutorial.PurchaseButton").progress == 1, "the quests saved");
                Restart(host);

                host.RunUntil(() => Dialog.gameObject.activeSelf, "the help dialog");
                Assert.False(TutorialManager.ShowNufDesign);
                Assert.Equal("ChallengeFeedScreen", ScreenManager.Instance.OpenScreen.name);
                Assert.Equal("NEED HELP?", Dialog.titleLabel.text);
                Assert.False(TutorialManager.Instance.IsCompleted);
                PressDialogButton();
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
                TutorialUi();
                PlayerPrefs.SetInt(TutorialManager.kLegacyTutorial, 1);
                host.LoadToGame();
                host.RunUntil(() => !PlayerPrefs.HasKey(TutorialManager.kLegacyTutorial), "the old flag dropped");

                Assert.True(TutorialManager.Instance.IsCompleted);
                Assert.False(TutorialManager.ShowNufDesign);
                Assert.Equal("ChallengeFeedScreen", ScreenManager.Instance.OpenScreen.name);
                Assert.Null(TutorialManager.CurrentStep);
                Assert.Equal(6, UserManager.MyUserData.quests.Count(q => q.key.StartsWith("Tutorial.") && q.progress == 1));
            }
        }

        [Fact]
        public void ATutorialDesignTheServerNeverGetsLeavesTheStepOpen()
        {
            using (var host = new GameHost())
            {
                TutorialUi();
                DesignTheTutorialRoom(host);
                GameServer.Stop();
                Dialog.cutoutButton.OnButtonPressed();
                Assert.True(ChallengeManager.Instance.SubmissionPending);
                host.RunUntil(() => !ChallengeManager.Instance.SubmissionPending, "the failed submission");

                Assert.False(UserManager.ChallengeIsEntered(ChallengeManager.Instance.CurrentChallenge));
                Assert.Equal("Tutorial.Welcome", TutorialManager.CurrentStep.key);
                Assert.True(TutorialManager.ShowNufDesign);
                Assert.False(PopupManager.Instance.CurrentPopup is TutorialNameEntry);
            }
        }
    }
}
