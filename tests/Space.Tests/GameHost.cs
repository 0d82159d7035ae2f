using System;
using System.IO;
using com.dalvalin.space;
using Space.Server;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Space.Tests
{
    /// <summary>
    /// Runs the game as the start program does: a fresh data folder, the stand-in server on a free
    /// loopback port, and the scene's objects (GameScene); the game loads its shipped views.
    /// </summary>
    public sealed class GameHost : IDisposable
    {
        public readonly string DataDir;
        public readonly string ServerUrl;
        public GameObject EngineObject;

        public GameHost()
        {
            EngineLoop.Reset();
            EventManager.ClearEvents();
            CSTime.TimeOffset = 0;
            CSTime.ClockError = 0;
            // One folder for the test run, emptied for each game: the game keeps persistentDataPath in
            // statics, as a device's path never changes.
            DataDir = Path.Combine(Path.GetTempPath(), "space-tests-" + Environment.ProcessId);
            if (Directory.Exists(DataDir)) Directory.Delete(DataDir, true);
            Environment.SetEnvironmentVariable("SPACE_DATA_DIR", DataDir);
            ServerUrl = GameServer.Start();
            Environment.SetEnvironmentVariable("SPACE_SERVER", ServerUrl);
        }

        /// <summary>The scene's objects, created by the start's own code; the Engine object's Awake boots the game.</summary>
        public GameHost Boot()
        {
            EngineObject = GameScene.Create();
            EngineLoop.RunFrames(2);
            return this;
        }

        /// <summary>Boots, then plays from the loading screen, until the engine is in GAME.</summary>
        public GameHost LoadToGame()
        {
            Boot();
            Play();
            RunUntil(() => Engine.CurrentProcessingMode == Engine.ProcessingMode.GAME, "the engine reaching GAME");
            EngineLoop.RunFrames(2);
            return this;
        }

        /// <summary>
        /// Plays from the loading screen as the player does: a returning player's screen starts
        /// loading by itself, a new player's waits for "play as guest".
        /// </summary>
        public void Play()
        {
            LoadingScreen screen = null;
            RunUntil(() => (screen = UnityEngine.Object.FindObjectOfType<LoadingScreen>()) != null, "the loading screen");
            EngineLoop.RunFrames(1);
            if (screen.guestButton.gameObject.activeInHierarchy) EventSystem.Tap(screen.guestButton.gameObject);
        }

        public void RunUntil(Func<bool> condition, string what, float seconds = 20f)
        {
            if (!EngineLoop.RunUntil(condition, seconds)) throw new TimeoutException("Timed out waiting for " + what);
        }

        /// <summary>Ends the game through the engine's own termination (managers deinitialised), then clears the scene.</summary>
        public void Dispose()
        {
            if (EngineObject != null)
            {
                Engine.AppWillTerminate();
                EngineLoop.RunFrames(3);
            }
            EngineLoop.Reset();
            EventManager.ClearEvents();
            GameServer.Stop();
            Environment.SetEnvironmentVariable("SPACE_SERVER", null);
            try { Directory.Delete(DataDir, true); } catch (IOException) { }
        }
    }
}
