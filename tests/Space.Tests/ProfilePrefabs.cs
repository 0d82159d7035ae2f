using System.Collections.Generic;
using com.dalvalin.space;
using UnityEngine;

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

        /// <summary>The next start: the engine resets, boots again and loads as the loading screen does, until GAME.</summary>
        public static void Restart(GameHost host)
        {
            Engine.Reset();
            host.RunUntil(() => LoadingManager.Instance != null && Engine.CurrentProcessingMode == Engine.ProcessingMode.LOADING, "the reboot");
            EngineLoop.RunFrames(2);
            host.Play();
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
    }
}
