using System;
using System.Collections.Generic;
using com.dalvalin.space;
using UnityEngine;
using UnityEngine.UI;

namespace Space.Tests
{
    /// <summary>
    /// The prefabs the inbox, profile, settings, level, toaster and rating jobs show, built as the
    /// engine builds them from the prefabs (the serialized fields each prefab sets), and the game's
    /// log as a test reads it. Button and tab events are wired in the editor and not copied by the
    /// engine stand-in, so a test calls the handler a press would call.
    /// </summary>
    static class ProfilePrefabs
    {
        /// <summary>A host whose canvas has the footer, with the screens, popups and toasters registered.</summary>
        public static GameHost Host()
        {
            var host = new GameHost();
            EngineLoop.AddAsset("UI/Prefabs/Canvas", Canvas);
            EngineLoop.AddAsset("UI/Prefabs/Screens/ChallengeFeedScreen", FeedScreen);
            EngineLoop.AddAsset("UI/Prefabs/Screens/ProfileScreen", ProfileScreen);
            EngineLoop.AddAsset("UI/Prefabs/Screens/ForeignProfileScreen", ForeignProfileScreen);
            EngineLoop.AddAsset("UI/Prefabs/Layouts/MessageLayout", MessageLayout);
            EngineLoop.AddAsset("UI/Prefabs/Popups/GenericPopup", GenericPopup);
            EngineLoop.AddAsset("UI/Prefabs/Popups/ReportUserPopup", () => With(Root<ReportUserPopup>("ReportUserPopup"), "nameIcon", "nameLabel", "pictureIcon", "pictureLabel").gameObject);
            EngineLoop.AddAsset("UI/Prefabs/Popups/AccountSettingsPopup", () => With(Root<AccountSettingsPopup>("AccountSettingsPopup"), "versionLabel", "designerIDLabel",
                "facebookStatusText", "facebookEditButtonText", "notificationStatusText", "notificationIcon").gameObject);
            EngineLoop.AddAsset("UI/Prefabs/Popups/AdvancedSettingsPopup", () => With(Root<AdvancedSettingsPopup>("AdvancedSettingsPopup"), "breakFacebookButton", "breakFacebookText",
                "footerText", "cleanCacheButton", "cacheText").gameObject);
            EngineLoop.AddAsset("UI/Prefabs/Popups/UserLevelUpPopup", UserLevelUpPopup);
            EngineLoop.AddAsset("UI/Prefabs/Popups/RateAppPopup", () => Root<RateAppPopup>("RateAppPopup").gameObject);
            EngineLoop.AddAsset("UI/Prefabs/Toasters/GenericToaster", () => With(Toaster<GenericToaster>("GenericToaster"), "imageLoader", "text").gameObject);
            EngineLoop.AddAsset("UI/Prefabs/Toasters/WelcomeToaster", () => With(Toaster<WelcomeToaster>("WelcomeToaster"), "textLine1", "textLine2", "levelLabel",
                "appIconContainer", "profileImageContainer", "profileImage", "progressBar").gameObject);
            EngineLoop.AddAsset("UI/Prefabs/Toasters/DesignValueToaster", () => With(Toaster<DesignValueToaster>("DesignValueToaster"), "levelLabel", "previousLabel",
                "newLabel", "progressBar").gameObject);
            EngineLoop.AddAsset("UI/Prefabs/Toasters/RewardToaster", () => With(Toaster<RewardToaster>("RewardToaster"), "descriptionLabel", "addLabel", "totalLabel", "image").gameObject);
            return host;
        }

        /// <summary>The next start: the engine resets, boots again and loads as the loading screen does, until GAME.</summary>
        public static void Restart(GameHost host)
        {
            Engine.Reset();
            host.RunUntil(() => LoadingManager.Instance != null && Engine.CurrentProcessingMode == Engine.ProcessingMode.LOADING, "the reboot");
            EngineLoop.RunFrames(2);
            LoadingManager.Instance.StartLoading();
            host.RunUntil(() => Engine.CurrentProcessingMode == Engine.ProcessingMode.GAME, "the engine reaching GAME");
            EngineLoop.RunFrames(2);
        }

        /// <summary>
        /// Enters a design as the tutorial's submission sends it (SubmitNUFDesign): the items fill
        /// the room, the server credits their design value and answers the new profile.
        /// </summary>
        public static Transaction SubmitDesign(GameHost host, int challengeId, params int[] items)
        {
            var room = new RoomData(new SceneData { spawners = new List<ObjectSpawnerBehavior>() });
            var transaction = new Transaction();
            bool finished = false;
            transaction.OnFinished = t => finished = true;
            TransactionUtilities.Validation.SubmitNUFDesign(ChallengeManager.Instance.GetChallengeByID(challengeId), room, new List<int>(items), transaction)();
            host.RunUntil(() => finished, "the design's submission");
            return transaction;
        }

        // ---- building blocks ----------------------------------------------------------------

        public static T Root<T>(string name) where T : Component
        {
            return new GameObject(name, typeof(RectTransform)).AddComponent<T>();
        }

        public static T Add<T>(Component parent, string name) where T : Component
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent.transform, false);
            return go.AddComponent<T>();
        }

        public static GameObject Child(Component parent, string name)
        {
            return Add<RectTransform>(parent, name).gameObject;
        }

        /// <summary>Gives each named field its own child object: the object itself, an image loader, or a component of the field's type.</summary>
        static T With<T>(T component, params string[] fields) where T : Component
        {
            foreach (var name in fields)
            {
                var field = component.GetType().GetField(name);
                var type = field.FieldType;
                field.SetValue(component, type == typeof(GameObject) ? Child(component, name)
                    : type == typeof(ImageLoader) ? Loader(component, name)
                    : type == typeof(UIProgressBar) ? Bar(component)
                    : (object)Add<RectTransform>(component, name).gameObject.AddComponent(type));
            }
            return component;
        }

        /// <summary>A root that fills its parent, as screens and scroll views do.</summary>
        static T Stretched<T>(T component) where T : Component
        {
            var rt = (RectTransform)component.transform;
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.sizeDelta = Vector2.zero;
            return component;
        }

        /// <summary>A row or header of the given size.</summary>
        static T Sized<T>(T component, float height, float width = 750) where T : Component
        {
            ((RectTransform)component.transform).sizeDelta = new Vector2(width, height);
            return component;
        }

        static ImageLoader Loader(Component parent, string name)
        {
            var loader = Add<ImageLoader>(parent, name);
            loader.image = Add<RawImage>(loader, "Image");
            loader.spinner = Child(loader, "Spinner");
            return loader;
        }

        static UIProgressBar Bar(Component parent)
        {
            var bar = Add<UIProgressBar>(parent, "ProgressBar");
            bar.fill = Add<Image>(bar, "Fill");
            return bar;
        }

        static ScrollRect ScrollView(Component parent, string name)
        {
            var scroll = Stretched(Add<ScrollRect>(parent, name));
            scroll.horizontal = false;
            scroll.viewport = GameHost.Layer(scroll.gameObject, "Viewport");
            scroll.content = (RectTransform)Child(scroll.viewport, "Content").transform;
            return scroll;
        }

        static UIScroll Scroll(UIScreen screen)
        {
            var scroll = ScrollView(screen, "Scroll").gameObject.AddComponent<UIScroll>();
            scroll.screen = screen;
            return scroll;
        }

        static TabGroup Tabs(Component parent, string name)
        {
            var group = Add<ToggleGroup>(parent, name).gameObject.AddComponent<TabGroup>();
            Add<Tab>(group, "Tab0");
            Add<Tab>(group, "Tab1");
            return group;
        }

        /// <summary>The screen's user data group, on the screen itself: its rows read the user from there.</summary>
        static UserDataGroup UserGroup(Component screen)
        {
            return With(screen.gameObject.AddComponent<UserDataGroup>(), "userName", "designValueLabel", "userLevelLabel", "starScoreLabel", "followersLabel", "profileImage");
        }

        static T Toaster<T>(string name) where T : Toaster
        {
            return new GameObject(name, typeof(RectTransform), typeof(Animator)).AddComponent<T>();
        }

        // ---- canvas, footer and home screen ---------------------------------------------------

        /// <summary>The host's canvas with the footer overlay; the feed and the profile are footer screens.</summary>
        static GameObject Canvas()
        {
            var canvas = GameHost.CanvasPrefab();
            var footer = Root<Footer>("Footer");
            footer.screenNames = new[] { "ChallengeFeedScreen", "ProfileScreen" };
            footer.buttons = new[] { With(Add<FooterButton>(footer, "Feed"), "activeImage", "inactiveImage"), With(Add<FooterButton>(footer, "Profile"), "activeImage", "inactiveImage") };
            foreach (var button in footer.buttons) button.footerController = footer;
            canvas.GetComponent<CanvasLayers>().overlayList.list.Add(footer.gameObject);
            return canvas;
        }

        static GameObject FeedScreen()
        {
            var screen = Stretched(Root<ChallengeFeedScreen>("ChallengeFeedScreen"));
            screen.headerStrings = new[] { "LIVE", "VOTING", "RESULTS" };
            screen.headerColors = new[] { Color.white, Color.white, Color.white };
            screen.challengeScroll = Scroll(screen);
            screen.challengeScroll.defaultHeader = screen.feedFirstHeader = With(Sized(Root<ChallengeFeedHeader>("ChallengeFeedHeader"), 80), "label", "background");
            screen.challengeScroll.defaultLayout = ChallengeRow();
            return screen.gameObject;
        }

        static ChallengeLayout ChallengeRow()
        {
            var row = With(Root<ChallengeLayout>("ChallengeLayout"), "challengeImage", "sponsorGroup", "seriesTimeline", "enterButtonLabel", "titleLabel",
                "subtitleLabel", "endLabel", "costValue", "earnValue", "descriptionLabel", "enteredStatusLabel", "statusIcon", "roomTypeLabel", "seriesTitle",
                "seriesPrizeLabel", "categoryLabel", "category", "lowerLeftShadow", "timeGroup", "costEntryGroup", "enterButtonImage", "inProgressGroup",
                "categoryLogo", "detailsBG");
            With(row.sponsorGroup, "nameLabel", "tagLogo");
            With(row.sponsorGroup.tagLogo, "imageLoader");
            row.seriesTimeline.markerPrefab = Root<Image>("Marker");
            row.colorBGs = new[] { Add<Image>(row, "ColorBG") };
            row.roomTypeGraphics = new[] { Child(row, "RoomType") };
            row.seriesGroups = new[] { Child(row, "Series") };
            row.imageLayout = Add<LayoutElement>(row, "ImageLayout").gameObject.AddComponent<ImageLayoutElement>();
            return row;
        }

        // ---- popups --------------------------------------------------------------------------

        static GameObject GenericPopup()
        {
            var popup = With(Root<GenericPopup>("GenericPopup"), "closeButton", "headerLabel", "boldBodyLabel", "bodyLabel");
            popup.buttons = new[] { Add<GenericButton>(popup, "Button0"), Add<GenericButton>(popup, "Button1") };
            foreach (var button in popup.buttons)
            {
                button.button = button.gameObject.AddComponent<Button>();
                button.button.image = button.gameObject.AddComponent<Image>();
                With(button, "buttonLabel", "divider");
            }
            return popup.gameObject;
        }

        static GameObject UserLevelUpPopup()
        {
            var popup = With(Root<UserLevelUpPopup>("UserLevelUpPopup"), "effectsAnimator", "profileImage", "rewardImage", "profileBGImage",
                "descriptionLabel", "titleLabel", "previousLevelLabel", "levelLabel");
            popup.profileBGGroup = popup.profileBGImage.gameObject;
            popup.unlocksLabels = new[] { Add<Text>(popup, "Unlock0"), Add<Text>(popup, "Unlock1") };
            return popup.gameObject;
        }

        // ---- profile screens -----------------------------------------------------------------

        static GameObject ProfileScreen()
        {
            var screen = With(Stretched(Root<ProfileScreen>("ProfileScreen")), "lvlBar", "userNameInput", "profileImage", "backgroundGroup",
                "textRect", "noMessagesLabel", "spinner");
            screen.uiScroll = Scroll(screen);
            screen.backgroundImage = Add<RawImage>(screen.backgroundGroup.transform, "Image");
            screen.nameLabel = Add<Text>(screen.textRect, "Name");
            screen.pencilIconTransform = (RectTransform)Child(screen.textRect, "Pencil").transform;
            screen.tabLayout = TabHeader(true);
            screen.inboxPanel = With(Add<Animator>(screen, "InboxPanel").gameObject.AddComponent<InboxPanel>(), "icon", "senderLabel", "subjectLabel",
                "contentHolder", "linkGroup");
            screen.inboxPanel.linkLabel = Add<Text>(screen.inboxPanel.linkGroup.transform, "Label");
            screen.profileGroup = UserGroup(screen);
            screen.followerToggles = new[] { Child(screen, "Followers") };
            return screen.gameObject;
        }

        static GameObject ForeignProfileScreen()
        {
            var screen = With(Stretched(Root<ForeignProfileScreen>("ForeignProfileScreen")), "profileImage", "backgroundGroup", "spinner", "followButtonBG");
            screen.uiScroll = Scroll(screen);
            screen.backgroundImage = Add<RawImage>(screen.backgroundGroup.transform, "Image");
            screen.tabLayout = TabHeader(false);
            screen.profileGroup = UserGroup(screen);
            screen.followButtonLabel = Add<Text>(screen.followButtonBG, "Label");
            screen.followerToggles = new[] { Child(screen, "Followers") };
            return screen.gameObject;
        }

        static ProfileTabHeaderLayout TabHeader(bool mine)
        {
            var header = With(Sized(Root<ProfileTabHeaderLayout>("ProfileTabHeaderLayout"), 500), "label", "designValueLabel", "spinner");
            header.menuTabGroup = Tabs(header, "Menu");
            header.profileSubMenu = Tabs(header, "ProfileMenu");
            header.mailSubMenu = Tabs(header, "MailMenu");
            header.designLayout = With(Sized(Root<DesignButton>("DesignButton"), 300, 250), "imageLoader", "scoreLabel", "sponsorLogo");
            With(((DesignButton)header.designLayout).sponsorLogo, "imageLoader");
            if (mine) header.inboxLayout = InboxRow();
            return header;
        }

        static InboxItem InboxRow()
        {
            var row = With(Sized(Root<InboxItem>("InboxItem"), 150), "sliderBG", "loadWheel");
            row.controller = row.gameObject.AddComponent<InputController>();
            row.swipeInput = row.gameObject.AddComponent<SwipeInput>();
            row.button = row.gameObject.AddComponent<ButtonBase>();
            With(row, "rightArrow", "senderLabel", "subjectLabel", "image");
            return row;
        }

        static GameObject MessageLayout()
        {
            var layout = Root<InboxContentLayout>("MessageLayout");
            layout.scrollRect = ScrollView(layout, "Scroll");
            var content = layout.scrollRect.content;
            layout.subjectLabel = Add<Text>(content, "Subject");
            layout.bodyLabels = new List<Text> { Add<Text>(content, "Body0"), Add<Text>(content, "Body1") };
            layout.imageGroup = Add<LayoutElement>(content, "ImageGroup").gameObject;
            layout.image = Loader(layout.imageGroup.transform, "Image");
            layout.rewardGroup = Child(content, "Rewards");
            layout.youEarned = Add<Text>(layout.rewardGroup.transform, "YouEarned");
            layout.rewardLabels = new List<Text> { Add<Text>(layout.rewardGroup.transform, "Reward") };
            layout.imageButton = Add<Button>(layout.imageGroup.transform, "ImageButton");
            return layout.gameObject;
        }
    }

    /// <summary>The game's log while it is open: errors, exceptions and messages as they are written.</summary>
    sealed class GameLog : IDisposable
    {
        public readonly List<string> Errors = new List<string>(), Messages = new List<string>();

        public GameLog() { Application.logMessageReceived += Record; }

        void Record(string condition, string stackTrace, LogType type)
        {
            (type == LogType.Error || type == LogType.Exception ? Errors : Messages).Add(condition);
        }

        public void Dispose() { Application.logMessageReceived -= Record; }
    }
}
