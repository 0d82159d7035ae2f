using System.Collections.Generic;
using com.dalvalin.space;
using UnityEngine;

namespace Space.Tests
{
    /// <summary>
    /// The prefabs the inbox, profile, settings, level, toaster and rating jobs show, wired as the
    /// editor wires them. Button and tab events are wired in the editor and not copied by the
    /// engine stand-in, so a test calls the handler a press would call.
    /// </summary>
    static class ProfilePrefabs
    {
        /// <summary>A returning player's game (the tutorial done) with the profile's screens, popups and toasters.</summary>
        public static GameHost Host()
        {
            var host = new GameHost();
            PlayerFlows.RegisterGameUi();
            PlayerPrefs.SetInt(TutorialManager.kLegacyTutorial, 1);
            EngineLoop.AddAsset("UI/Prefabs/Screens/ProfileScreen", () => ProfileScreen<ProfileScreen>(true));
            EngineLoop.AddAsset("UI/Prefabs/Screens/ForeignProfileScreen", () => ProfileScreen<ForeignProfileScreen>(false));
            EngineLoop.AddAsset("UI/Prefabs/Layouts/MessageLayout", () => WiredPrefab.Build<InboxContentLayout>("MessageLayout").gameObject);
            EngineLoop.AddAsset("UI/Prefabs/Popups/ReportUserPopup", () => WiredPrefab.Build<ReportUserPopup>("ReportUserPopup").gameObject);
            EngineLoop.AddAsset("UI/Prefabs/Popups/AccountSettingsPopup", () => WiredPrefab.Build<AccountSettingsPopup>("AccountSettingsPopup").gameObject);
            EngineLoop.AddAsset("UI/Prefabs/Popups/AdvancedSettingsPopup", () => WiredPrefab.Build<AdvancedSettingsPopup>("AdvancedSettingsPopup").gameObject);
            EngineLoop.AddAsset("UI/Prefabs/Popups/UserLevelUpPopup", () => WiredPrefab.Build<UserLevelUpPopup>("UserLevelUpPopup").gameObject);
            EngineLoop.AddAsset("UI/Prefabs/Popups/RateAppPopup", () => WiredPrefab.Build<RateAppPopup>("RateAppPopup").gameObject);
            EngineLoop.AddAsset("UI/Prefabs/Toasters/GenericToaster", () => WiredPrefab.Build<GenericToaster>("GenericToaster").gameObject);
            EngineLoop.AddAsset("UI/Prefabs/Toasters/WelcomeToaster", () => WiredPrefab.Build<WelcomeToaster>("WelcomeToaster").gameObject);
            EngineLoop.AddAsset("UI/Prefabs/Toasters/DesignValueToaster", () => WiredPrefab.Build<DesignValueToaster>("DesignValueToaster").gameObject);
            EngineLoop.AddAsset("UI/Prefabs/Toasters/RewardToaster", () => WiredPrefab.Build<RewardToaster>("RewardToaster").gameObject);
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

        /// <summary>
        /// A profile screen: its tab header is a prefab the scroll spawns, with the design and (on
        /// the player's own profile) the inbox rows, and its user data group sits on the screen,
        /// where the rows read the user.
        /// </summary>
        static GameObject ProfileScreen<T>(bool mine) where T : UIScreen
        {
            var screen = WiredPrefab.Build<T>(typeof(T).Name);
            var fields = typeof(T);
            var header = WiredPrefab.Row<ProfileTabHeaderLayout>("ProfileTabHeaderLayout", 750, 500);
            header.designLayout = WiredPrefab.Row<DesignButton>("DesignButton", 250, 300);
            if (mine) header.inboxLayout = WiredPrefab.Row<InboxItem>("InboxItem", 750, 150);
            foreach (var name in new[] { "tabLayout", "designLayout", "inventoryLayout", "profileGroup" })
                Object.DestroyImmediate(((Component)fields.GetField(name).GetValue(screen)).gameObject);
            fields.GetField("tabLayout").SetValue(screen, header);
            var group = screen.gameObject.AddComponent<UserDataGroup>();
            WiredPrefab.Wire(group, 1);
            fields.GetField("profileGroup").SetValue(screen, group);
            if (screen is ProfileScreen profile) profile.inboxPanel.gameObject.AddComponent<Animator>();
            return screen.gameObject;
        }
    }
}
