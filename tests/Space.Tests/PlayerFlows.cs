using System;
using System.Collections.Generic;
using System.Linq;
using com.dalvalin.space;
using UnityEngine;
using UnityEngine.UI;

namespace Space.Tests
{
    /// <summary>What the jobs' tests start from, and what they read of the stand-ins' logs.</summary>
    public static class PlayerFlows
    {
        /// <summary>The Canvas prefab with the footer (HomeButton, ShopButton, ProfileButton) and header overlays.</summary>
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

        /// <summary>
        /// The canvas, the camera (with the background plane's material and the blind camera the
        /// room's icons are placed by), the room's prefabs and the screens and popups the tutorial
        /// goes through.
        /// </summary>
        public static void RegisterGameUi()
        {
            EngineLoop.AddAsset("UI/Prefabs/Canvas", Canvas);
            EngineLoop.AddAsset("UI/Prefabs/Tutorial/TutorialCutout", () =>
            {
                var cutout = WiredPrefab.Build<TutorialCutout>("TutorialCutout");
                cutout.shadowOnly.gameObject.AddComponent<Image>();
                return cutout.gameObject;
            });
            EngineLoop.AddAsset("UI/Prefabs/Tutorial/TutorialPopup", () => WiredPrefab.Build<TutorialPopup>("TutorialPopup").gameObject);
            EngineLoop.AddAsset("UI/Prefabs/Tutorial/TutorialSpinner", () => WiredPrefab.Build<CanvasGroupFade>("TutorialSpinner").gameObject);
            EngineLoop.AddAsset("World/Prefabs/Main Camera", () =>
            {
                var camera = GameHost.MainCameraPrefab();
                camera.transform.Find("BackgroundPlane").GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Unlit/Texture"));
                new GameObject("BlindCamera", typeof(Camera)).transform.SetParent(camera.transform, false);
                return camera;
            });
            EngineLoop.AddAsset("World/Materials/Shadow/Transparent", new Material(Shader.Find("Transparent")));
            EngineLoop.AddAsset("World/Prefabs/Environment/CubeSpawner", () => new GameObject("CubeSpawner", typeof(ObjectSpawnerBehavior), typeof(SpawnerAlignment)));
            EngineLoop.AddAsset("UI/Prefabs/Screens/RoomDesignScreen", () =>
            {
                var screen = WiredPrefab.Build<RoomDesignScreen>("RoomDesignScreen");
                screen.cacheSetting = CacheSetting.AlwaysCache;
                LightTweakPanel(screen.lightTweakPanel);
                screen.iconPrefab = WiredPrefab.Build<DecorIcon>("DecorIcon").gameObject;
                screen.searchBar.gameObject.AddComponent<Button>();
                screen.furnitureGrid.defaultHeader = WiredPrefab.Row<UIScrollHeader>("Header", 750, 60);
                screen.furnitureItemPrefab = WiredPrefab.Build<FurnitureItemButton>("FurnitureItemButton");
                screen.noItemsOwnedPrefab = WiredPrefab.Row<FullCanvasWidthLayout>("NoItemsOwned", 750, 200);
                screen.mBorrowPanel.uiScroll.gameObject.AddComponent<UIScrollHeaderController>();
                screen.mBorrowPanel.moreFriendsPrefab = WiredPrefab.Build<InviteFriendsButton>("InviteFriendsButton");
                WiredPrefab.Wire(screen.requirementsPanel.AddComponent<RequirementsPanel>(), 1);
                return screen.gameObject;
            });
            EngineLoop.AddAsset("UI/Prefabs/Screens/ChallengeFeedScreen", () =>
            {
                var feed = WiredPrefab.Build<ChallengeFeedScreen>("ChallengeFeedScreen");
                feed.cacheSetting = CacheSetting.AlwaysCache;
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
                var series = WiredPrefab.Build<SeriesPrizeScroll>("SeriesPrizeScroll");
                WiredPrefab.Child<Text>(series.dotGrid, "Dot");
                series.prizeGrid.defaultLayout = WiredPrefab.Row<PrizeButton>("PrizeButton", 150, 150).gameObject;
                popup.seriesPrizePrefab = series.gameObject;
                popup.topDesignsGrid.AddComponent<GridLayoutGroup>();
                return popup.gameObject;
            });
            EngineLoop.AddAsset("UI/Prefabs/Popups/GenericPopup", CorePrefabs.GenericPopup);
            EngineLoop.AddAsset("UI/Prefabs/Popups/TutorialNameEntryPopup", () => WiredPrefab.Build<TutorialNameEntry>("TutorialNameEntryPopup").gameObject);
            EngineLoop.AddAsset("UI/Prefabs/Popups/TutorialRewardPopup", () => WiredPrefab.Build<TutorialReward>("TutorialRewardPopup").gameObject);
        }

        /// <summary>The design screen's light tweak panel, closed, with the controls it finds under its parts.</summary>
        static void LightTweakPanel(LightTweakPanel panel)
        {
            WiredPrefab.Child<Dropdown>(panel.platform, "Dropdown");
            WiredPrefab.Child<Dropdown>(panel.lightList, "Dropdown");
            WiredPrefab.Child<Slider>(panel.envirionment, "Slider");
            WiredPrefab.Child<Text>(panel.envirionment, "Label");
            WiredPrefab.Child<Slider>(panel.attribute, "Slider");
            panel.attribute.gameObject.AddComponent<Text>();
            panel.lightInfo.gameObject.AddComponent<Text>();
            foreach (var dropdown in panel.GetComponentsInChildren<Dropdown>(true)) dropdown.captionText = WiredPrefab.Child<Text>(dropdown.transform, "Caption");
            panel.gameObject.SetActive(false);
        }

        /// <summary>Loads a player who finished the old tutorial (every step saved), so the feed opens.</summary>
        public static void LoadReturningPlayer(GameHost host)
        {
            PlayerPrefs.SetInt(TutorialManager.kLegacyTutorial, 1);
            host.LoadToGame();
        }

        /// <summary>A returning player in the room of a live challenge.</summary>
        public static RoomDesignScreen EnterALiveRoom(GameHost host)
        {
            LoadReturningPlayer(host);
            ChallengeManager.Instance.TryEnterChallenge(ChallengeManager.Instance.GetChallengeByID(204));
            host.RunUntil(() => ScreenManager.Instance.OpenScreen is RoomDesignScreen, "the room");
            return (RoomDesignScreen)ScreenManager.Instance.OpenScreen;
        }

        /// <summary>The log lines starting with prefix while the action runs, without the prefix.</summary>
        public static List<string> Logged(string prefix, Action action)
        {
            var lines = new List<string>();
            Application.LogCallback log = (text, stack, type) => { if (text.StartsWith(prefix)) lines.Add(text.Substring(prefix.Length)); };
            Application.logMessageReceived += log;
            try { action(); } finally { Application.logMessageReceived -= log; }
            return lines;
        }
    }
}
