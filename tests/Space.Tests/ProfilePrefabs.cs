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
            EngineLoop.AddAsset("UI/Prefabs/Popups/ReportUserPopup", ReportUserPopup);
            EngineLoop.AddAsset("UI/Prefabs/Popups/AccountSettingsPopup", AccountSettingsPopup);
            EngineLoop.AddAsset("UI/Prefabs/Popups/AdvancedSettingsPopup", AdvancedSettingsPopup);
            EngineLoop.AddAsset("UI/Prefabs/Popups/UserLevelUpPopup", UserLevelUpPopup);
            EngineLoop.AddAsset("UI/Prefabs/Popups/RateAppPopup", () => Root<RateAppPopup>("RateAppPopup").gameObject);
            EngineLoop.AddAsset("UI/Prefabs/Toasters/GenericToaster", GenericToaster);
            EngineLoop.AddAsset("UI/Prefabs/Toasters/WelcomeToaster", WelcomeToaster);
            EngineLoop.AddAsset("UI/Prefabs/Toasters/DesignValueToaster", DesignValueToaster);
            EngineLoop.AddAsset("UI/Prefabs/Toasters/RewardToaster", RewardToaster);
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

        /// <summary>A root that fills its parent, as screens and scroll views do.</summary>
        static T Stretched<T>(T component) where T : Component
        {
            var rt = (RectTransform)component.transform;
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.sizeDelta = Vector2.zero;
            return component;
        }

        /// <summary>A row or header of the given height.</summary>
        static T Sized<T>(T component, float height) where T : Component
        {
            ((RectTransform)component.transform).sizeDelta = new Vector2(750, height);
            return component;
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

        public static ImageLoader Loader(Component parent, string name)
        {
            var loader = Add<ImageLoader>(parent, name);
            loader.image = Add<RawImage>(loader, "Image");
            loader.spinner = Child(loader, "Spinner");
            return loader;
        }

        public static ScrollRect ScrollView(Component parent, string name)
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
            var group = screen.gameObject.AddComponent<UserDataGroup>();
            group.userName = Add<Text>(group, "Name");
            group.designValueLabel = Add<Text>(group, "DesignValue");
            group.userLevelLabel = Add<Text>(group, "Level");
            group.starScoreLabel = Add<Text>(group, "Stars");
            group.followersLabel = Add<Text>(group, "Followers");
            group.profileImage = Loader(group, "ProfileImage");
            return group;
        }

        static UIProgressBar Bar(Component parent)
        {
            var bar = Add<UIProgressBar>(parent, "ProgressBar");
            bar.fill = Add<Image>(bar, "Fill");
            return bar;
        }

        static T Popup<T>(string name) where T : PopupBase
        {
            return Root<T>(name);
        }

        static T Toaster<T>(string name) where T : Toaster
        {
            var go = new GameObject(name, typeof(RectTransform), typeof(Animator));
            return go.AddComponent<T>();
        }

        // ---- canvas, footer and home screen ---------------------------------------------------

        /// <summary>The host's canvas with the footer overlay; the feed and the profile are footer screens.</summary>
        static GameObject Canvas()
        {
            var canvas = GameHost.CanvasPrefab();
            var footer = Root<Footer>("Footer");
            footer.screenNames = new[] { "ChallengeFeedScreen", "ProfileScreen" };
            footer.buttons = new FooterButton[2];
            for (int i = 0; i < 2; i++)
            {
                var button = footer.buttons[i] = Add<FooterButton>(footer, "Button" + i);
                button.footerController = footer;
                button.activeImage = Add<Text>(button, "Active").gameObject;
                button.inactiveImage = Add<Text>(button, "Inactive").gameObject;
            }
            canvas.GetComponent<CanvasLayers>().overlayList.list.Add(footer.gameObject);
            return canvas;
        }

        static GameObject FeedScreen()
        {
            var screen = Stretched(Root<ChallengeFeedScreen>("ChallengeFeedScreen"));
            screen.headerStrings = new[] { "LIVE", "VOTING", "RESULTS" };
            screen.headerColors = new[] { Color.white, Color.white, Color.white };
            screen.challengeScroll = Scroll(screen);
            screen.challengeScroll.defaultHeader = screen.feedFirstHeader = FeedHeader();
            screen.challengeScroll.defaultLayout = ChallengeRow();
            return screen.gameObject;
        }

        static ChallengeFeedHeader FeedHeader()
        {
            var header = Sized(Root<ChallengeFeedHeader>("ChallengeFeedHeader"), 80);
            header.label = Add<Text>(header, "Label");
            header.background = Add<Image>(header, "Background");
            return header;
        }

        static ChallengeLayout ChallengeRow()
        {
            var row = Root<ChallengeLayout>("ChallengeLayout");
            row.challengeImage = Loader(row, "ChallengeImage");
            row.sponsorGroup = Add<SponsorGroup>(row, "Sponsor");
            row.sponsorGroup.nameLabel = Add<Text>(row.sponsorGroup, "Name");
            row.sponsorGroup.tagLogo = Add<SponsorLogo>(row.sponsorGroup, "Tag");
            row.sponsorGroup.tagLogo.imageLoader = Loader(row.sponsorGroup.tagLogo, "Logo");
            row.seriesTimeline = Add<SeriesTimeline>(row, "Timeline");
            row.seriesTimeline.markerPrefab = Root<Image>("Marker");
            foreach (var name in new[] { "enterButtonLabel", "titleLabel", "subtitleLabel", "endLabel", "costValue", "earnValue", "descriptionLabel",
                "enteredStatusLabel", "statusIcon", "roomTypeLabel", "seriesTitle", "seriesPrizeLabel", "categoryLabel" })
                typeof(ChallengeLayout).GetField(name).SetValue(row, Add<Text>(row, name));
            foreach (var name in new[] { "category", "lowerLeftShadow", "timeGroup", "costEntryGroup", "enterButtonImage", "inProgressGroup" })
                typeof(ChallengeLayout).GetField(name).SetValue(row, Child(row, name));
            row.categoryLogo = Add<RawImage>(row, "CategoryLogo");
            row.colorBGs = new[] { Add<Image>(row, "ColorBG") };
            row.roomTypeGraphics = new[] { Child(row, "RoomType") };
            row.seriesGroups = new[] { Child(row, "Series") };
            row.imageLayout = Add<LayoutElement>(row, "ImageLayout").gameObject.AddComponent<ImageLayoutElement>();
            row.detailsBG = Add<LayoutElement>(row, "Details");
            return row;
        }

        // ---- popups --------------------------------------------------------------------------

        static GameObject GenericPopup()
        {
            var popup = Popup<GenericPopup>("GenericPopup");
            popup.closeButton = Child(popup, "Close");
            popup.headerLabel = Add<Text>(popup, "Header");
            popup.boldBodyLabel = Add<Text>(popup, "Bold");
            popup.bodyLabel = Add<Text>(popup, "Body");
            popup.buttons = new GenericButton[2];
            for (int i = 0; i < 2; i++)
            {
                var button = popup.buttons[i] = Add<GenericButton>(popup, "Button" + i);
                button.button = button.gameObject.AddComponent<Button>();
                button.button.image = button.gameObject.AddComponent<Image>();
                button.buttonLabel = Add<Text>(button, "Label");
                button.divider = Child(button, "Divider");
            }
            return popup.gameObject;
        }

        static GameObject ReportUserPopup()
        {
            var popup = Popup<ReportUserPopup>("ReportUserPopup");
            popup.nameIcon = Add<Text>(popup, "NameIcon");
            popup.nameLabel = Add<Text>(popup, "NameLabel");
            popup.pictureIcon = Add<Text>(popup, "PictureIcon");
            popup.pictureLabel = Add<Text>(popup, "PictureLabel");
            return popup.gameObject;
        }

        static GameObject AccountSettingsPopup()
        {
            var popup = Popup<AccountSettingsPopup>("AccountSettingsPopup");
            popup.versionLabel = Add<Text>(popup, "Version");
            popup.designerIDLabel = Add<Text>(popup, "DesignerID");
            popup.facebookStatusText = Add<Text>(popup, "FacebookStatus");
            popup.facebookEditButtonText = Add<Text>(popup, "FacebookEdit");
            popup.notificationStatusText = Add<Text>(popup, "NotificationStatus");
            popup.notificationIcon = Add<Text>(popup, "NotificationIcon");
            return popup.gameObject;
        }

        static GameObject AdvancedSettingsPopup()
        {
            var popup = Popup<AdvancedSettingsPopup>("AdvancedSettingsPopup");
            popup.breakFacebookButton = Add<Button>(popup, "BreakFacebook");
            popup.breakFacebookText = Add<Text>(popup.breakFacebookButton, "Label");
            popup.footerText = Add<Text>(popup, "Footer");
            popup.cleanCacheButton = Add<Button>(popup, "CleanCache");
            popup.cacheText = Add<Text>(popup.cleanCacheButton, "Label");
            return popup.gameObject;
        }

        static GameObject UserLevelUpPopup()
        {
            var popup = Popup<UserLevelUpPopup>("UserLevelUpPopup");
            popup.effectsAnimator = Add<Animator>(popup, "Effects");
            popup.profileImage = Loader(popup, "ProfileImage");
            popup.rewardImage = Loader(popup, "RewardImage");
            popup.profileBGImage = Add<RawImage>(popup, "ProfileBG");
            popup.profileBGGroup = popup.profileBGImage.gameObject;
            popup.descriptionLabel = Add<Text>(popup, "Description");
            popup.titleLabel = Add<Text>(popup, "Title");
            popup.previousLevelLabel = Add<Text>(popup, "PreviousLevel");
            popup.levelLabel = Add<Text>(popup, "Level");
            popup.unlocksLabels = new[] { Add<Text>(popup, "Unlock0"), Add<Text>(popup, "Unlock1") };
            return popup.gameObject;
        }

        // ---- toasters ------------------------------------------------------------------------

        static GameObject GenericToaster()
        {
            var toaster = Toaster<GenericToaster>("GenericToaster");
            toaster.imageLoader = Loader(toaster, "Image");
            toaster.text = Add<Text>(toaster, "Text");
            return toaster.gameObject;
        }

        static GameObject WelcomeToaster()
        {
            var toaster = Toaster<WelcomeToaster>("WelcomeToaster");
            toaster.textLine1 = Add<Text>(toaster, "Line1");
            toaster.textLine2 = Add<Text>(toaster, "Line2");
            toaster.levelLabel = Add<Text>(toaster, "Level");
            toaster.appIconContainer = Child(toaster, "AppIcon");
            toaster.profileImageContainer = Child(toaster, "Profile");
            toaster.profileImage = Loader(toaster.profileImageContainer.transform, "ProfileImage");
            toaster.progressBar = Bar(toaster);
            return toaster.gameObject;
        }

        static GameObject DesignValueToaster()
        {
            var toaster = Toaster<DesignValueToaster>("DesignValueToaster");
            toaster.levelLabel = Add<Text>(toaster, "Level");
            toaster.previousLabel = Add<Text>(toaster, "Previous");
            toaster.newLabel = Add<Text>(toaster, "New");
            toaster.progressBar = Bar(toaster);
            return toaster.gameObject;
        }

        static GameObject RewardToaster()
        {
            var toaster = Toaster<RewardToaster>("RewardToaster");
            toaster.descriptionLabel = Add<Text>(toaster, "Description");
            toaster.addLabel = Add<Text>(toaster, "Add");
            toaster.totalLabel = Add<Text>(toaster, "Total");
            toaster.image = Loader(toaster, "Image");
            return toaster.gameObject;
        }

        // ---- profile screens -----------------------------------------------------------------

        static GameObject ProfileScreen()
        {
            var screen = Stretched(Root<ProfileScreen>("ProfileScreen"));
            screen.uiScroll = Scroll(screen);
            screen.lvlBar = Bar(screen);
            screen.userNameInput = Add<InputField>(screen, "NameInput");
            screen.profileImage = Loader(screen, "ProfileImage");
            screen.backgroundGroup = Child(screen, "Background");
            screen.backgroundImage = Add<RawImage>(screen.backgroundGroup.transform, "Image");
            screen.textRect = (RectTransform)Child(screen, "TextRect").transform;
            screen.nameLabel = Add<Text>(screen.textRect, "Name");
            screen.pencilIconTransform = (RectTransform)Child(screen.textRect, "Pencil").transform;
            screen.noMessagesLabel = Add<Text>(screen, "NoMessages");
            screen.tabLayout = TabHeader(true);
            screen.inboxPanel = InboxPanel(screen);
            screen.profileGroup = UserGroup(screen);
            screen.spinner = Child(screen, "Spinner");
            screen.followerToggles = new[] { Child(screen, "Followers") };
            return screen.gameObject;
        }

        static GameObject ForeignProfileScreen()
        {
            var screen = Stretched(Root<ForeignProfileScreen>("ForeignProfileScreen"));
            screen.uiScroll = Scroll(screen);
            screen.profileImage = Loader(screen, "ProfileImage");
            screen.backgroundGroup = Child(screen, "Background");
            screen.backgroundImage = Add<RawImage>(screen.backgroundGroup.transform, "Image");
            screen.spinner = Child(screen, "Spinner");
            screen.tabLayout = TabHeader(false);
            screen.profileGroup = UserGroup(screen);
            screen.followButtonBG = Add<Image>(screen, "Follow");
            screen.followButtonLabel = Add<Text>(screen.followButtonBG, "Label");
            screen.followerToggles = new[] { Child(screen, "Followers") };
            return screen.gameObject;
        }

        static ProfileTabHeaderLayout TabHeader(bool mine)
        {
            var header = Sized(Root<ProfileTabHeaderLayout>("ProfileTabHeaderLayout"), 500);
            header.label = Add<Text>(header, "Label");
            header.menuTabGroup = Tabs(header, "Menu");
            header.profileSubMenu = Tabs(header, "ProfileMenu");
            header.mailSubMenu = Tabs(header, "MailMenu");
            header.designValueLabel = Add<Text>(header, "DesignValue");
            header.spinner = Child(header, "Spinner");
            header.designLayout = DesignRow();
            if (mine) header.inboxLayout = InboxRow();
            return header;
        }

        static DesignButton DesignRow()
        {
            var row = Root<DesignButton>("DesignButton");
            ((RectTransform)row.transform).sizeDelta = new Vector2(250, 300);
            row.imageLoader = Loader(row, "Image");
            row.scoreLabel = Add<Text>(row, "Score");
            row.sponsorLogo = Add<SponsorLogo>(row, "Sponsor");
            row.sponsorLogo.imageLoader = Loader(row.sponsorLogo, "Logo");
            return row;
        }

        static InboxItem InboxRow()
        {
            var row = Sized(Root<InboxItem>("InboxItem"), 150);
            row.controller = row.gameObject.AddComponent<InputController>();
            row.swipeInput = row.gameObject.AddComponent<SwipeInput>();
            row.button = row.gameObject.AddComponent<ButtonBase>();
            row.sliderBG = Add<Image>(row, "Slider");
            row.rightArrow = Add<Text>(row.sliderBG, "Arrow");
            row.senderLabel = Add<Text>(row.sliderBG, "Sender");
            row.subjectLabel = Add<Text>(row.sliderBG, "Subject");
            row.image = Loader(row.sliderBG, "Icon");
            row.loadWheel = Child(row, "LoadWheel");
            return row;
        }

        static InboxPanel InboxPanel(Component screen)
        {
            var panel = Add<Animator>(screen, "InboxPanel").gameObject.AddComponent<InboxPanel>();
            panel.icon = Loader(panel, "Icon");
            panel.senderLabel = Add<Text>(panel, "Sender");
            panel.subjectLabel = Add<Text>(panel, "Subject");
            panel.contentHolder = (RectTransform)Child(panel, "Content").transform;
            panel.linkGroup = Child(panel, "Link");
            panel.linkLabel = Add<Text>(panel.linkGroup.transform, "Label");
            return panel;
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
