using System;
using System.Collections.Generic;
using com.dalvalin.space;
using UnityEngine;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;

namespace Space.Tests
{
    /// <summary>What the inbox, profile, settings, level, toaster and rating jobs' tests start from.</summary>
    static class ProfilePrefabs
    {
        /// <summary>A returning player's game (the tutorial done).</summary>
        public static GameHost Host()
        {
            var host = new GameHost();
            PlayerPrefs.SetInt(TutorialManager.kLegacyTutorial, 1);
            return host;
        }

        /// <summary>A tap on the view's control at that path under it.</summary>
        public static void Tap(Component view, string path)
        {
            EventSystem.Tap(view.transform.Find(path).gameObject);
        }

        /// <summary>The device's back key.</summary>
        public static void Back()
        {
            Input.PressKey(KeyCode.Escape);
            EngineLoop.RunFrames(2);
        }

        /// <summary>My profile, from the footer's profile button.</summary>
        public static ProfileScreen OpenProfile()
        {
            Tap(Footer.Instance, "Buttons/ProfileButton");
            return (ProfileScreen)ScreenManager.Instance.OpenScreen;
        }

        /// <summary>
        /// Boots a new player's game and logs in from the loading screen's Facebook button, until
        /// GAME; the test names the phone's Facebook user (SPACE_FACEBOOK_USER).
        /// </summary>
        public static void LogInWithFacebook(GameHost host)
        {
            host.Boot();
            LoadingScreen screen = null;
            host.RunUntil(() => (screen = Object.FindObjectOfType<LoadingScreen>()) != null, "the loading screen");
            EngineLoop.RunFrames(1);
            EventSystem.Tap(screen.facebookButton.gameObject);
            ReachGame(host);
        }

        /// <summary>Nobody signed in to the phone's Facebook app, and no token kept in the game's or the SDK's statics, which outlive a game.</summary>
        public static void SignOutOfThePhonesFacebook()
        {
            Environment.SetEnvironmentVariable("SPACE_FACEBOOK_USER", null);
            WebServiceManager.facebookLoginToken = null;
            Facebook.Unity.FB.LogOut();
        }

        static void ReachGame(GameHost host)
        {
            host.RunUntil(() => Engine.CurrentProcessingMode == Engine.ProcessingMode.GAME, "the engine reaching GAME");
            EngineLoop.RunFrames(2);
        }

        /// <summary>The next start: the engine resets, boots again and loads as the loading screen does, until GAME.</summary>
        public static void Restart(GameHost host)
        {
            Engine.Reset();
            host.RunUntil(() => LoadingManager.Instance != null && Engine.CurrentProcessingMode == Engine.ProcessingMode.LOADING, "the reboot");
            EngineLoop.RunFrames(2);
            host.Play();
            ReachGame(host);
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
    }
}
