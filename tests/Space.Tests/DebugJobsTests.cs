/*
 * Drives the debug overlay loaded by JobsPrefabs through typed commands and its rows of buttons
 * and toggles. Typed lines enter challenges, spawn items into the selected spawner, render rooms
 * and call static methods by name, and each failure is logged with a reason; JobsPrefabs.Log
 * captures those lines. Pressed rows write their settings to PlayerPrefs, and the Restart row
 * reboots the engine. CSTime.TimeOffset is static, so the test that moves it restores it in a
 * finally block.
 */
using System;
using System.Linq;
using com.dalvalin.JWT;
using com.dalvalin.space;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Space.Tests
{
    public class DebugJobsTests
    {
        static GameHost LoadWithOverlay(GameHost host)
        {
            // Returning the host lets the load head a using statement.
            return JobsPrefabs.Load(host);
        }

        static ObjectSpawnerBehavior Spawner(string name)
        {
            // First throws when the current room has no spawner of that name.
            return ChallengeManager.Instance.RoomData.Spawners.First(spawner => spawner.name == name);
        }

        [Fact]
        public void CommandLineEntersAChallengeSpawnsAnItemAndInvokesStaticMethods()
        {
            using (var host = LoadWithOverlay(new GameHost()))
            using (var log = new JobsPrefabs.Log())
            {
                RoomDesignScreen screen = JobsPrefabs.EnterRoom(host, 204);
                Assert.Same(ChallengeManager.Instance.RoomData, screen.RoomData);
                Assert.True(ChallengeManager.Instance.disableChallengeExpiration);

                var sofa = Spawner("sofa_01");
                // Tapping the icon selects sofa_01 as the current spawner, which the i command
                // needs. The item then spawns over frames, hence the wait.
                JobAssets.TapIcon("sofa_01");
                JobsPrefabs.Type("i 1001");
                host.RunUntil(() => sofa.SpawnedObject != null, "the item to spawn");
                Assert.Equal(1001, ChallengeManager.Instance.RoomData.Items[sofa].id);

                // The tester object with its key exists before the static TestEncode is typed.
                var tester = new GameObject("JWTTester").AddComponent<JWTTester>();
                tester.key = "secret";
                JobsPrefabs.Type("com.dalvalin.JWT.JWTTester.TestEncode()");
                // A compact JWT has exactly two dots. Its base64url header, encoding JSON that
                // opens with a brace and quote, starts with ey.
                string token = log.Lines.First(line => line != null && line.Count(c => c == '.') == 2 && line.StartsWith("ey"));
                Assert.Contains(token, DebugOverlay.Instance.outputLabel.text);
            }
        }

        [Fact]
        public void ChallengeCommandsTakeVersionsPlaceholdersRoomRendersAndRefuseWithoutASpawner()
        {
            using (var host = LoadWithOverlay(new GameHost()))
            using (var log = new JobsPrefabs.Log())
            {
                // rr borrows the first Daily challenge for the render and gives its render back.
                ChallengeData daily = ChallengeManager.Instance.GetChallengeByID(204);
                JobsPrefabs.Type("rr 1");
                // The render command opens the RoomDesignScreen over frames.
                host.RunUntil(() => Engine.screen.OpenScreen is RoomDesignScreen, "the room render");
                Assert.Same(daily, ChallengeManager.Instance.CurrentChallenge);
                Assert.Contains(ChallengeManager.Instance.RoomData.Spawners, spawner => spawner.name == "table_01");
                // The daily challenge's own Room_Render_ID is 2 again after rendering.
                Assert.Equal(2, daily.Room_Render_ID);

                JobsPrefabs.Type("i 1001");
                // With no spawner selected, the i command is refused and logged.
                Assert.True(log.Has("No spawner selected!"));
                JobAssets.TapIcon("sofa_01");
                JobsPrefabs.Type("i 99999");
                Assert.True(log.Has("Item id not found : 99999"));
                // An unknown id is refused without setting any furniture on the selected spawner.
                Assert.Null(Spawner("sofa_01").FurnitureData);

                JobsPrefabs.Type("C 201v3");
                // The test waits both for the id and for ChallengeLoading to clear, so the version
                // is read from a fully loaded challenge.
                host.RunUntil(() => ChallengeManager.Instance.CurrentChallenge?.Id == 201 && !ChallengeManager.Instance.ChallengeLoading, "challenge 201");
                Assert.Equal(3, ChallengeManager.Instance.CurrentChallenge.Version);

                // Challenge 999 is typed lower-case. Thirty frames give the load time to fail. A
                // Daily entry for 999 is still left in challengeDict, and the failure is logged.
                JobsPrefabs.Type("c 999");
                EngineLoop.RunFrames(30);
                Assert.Equal(ChallengeCategory.Daily, Engine.GameData.challengeDict[999].Category);
                Assert.True(log.Has("unable to load challenge with id 999"));
            }
        }

        [Fact]
        public void TypedMethodCallsFindTheirClassMethodAndArgumentsOrSayWhy()
        {
            using (var host = LoadWithOverlay(new GameHost()))
            using (var log = new JobsPrefabs.Log())
            {
                // Each typed line gives one of the messages below: a bare word is unrecognized, an
                // unknown class or method is named, and SetCategory(3) is refused because the 3 is
                // read as Int32 against an Int64 parameter.
                JobsPrefabs.Type("hello");
                JobsPrefabs.Type("Nowhere.Method()");
                JobsPrefabs.Type("Engine.NoSuchMethod()");
                JobsPrefabs.Type("ChallengeManager.SetCategory(3)");
                JobsPrefabs.Type("ChallengeManager.SetCategory(null)");
                Assert.True(log.Has("input not recognized"));
                Assert.True(log.Has("could not find class Nowhere"));
                Assert.True(log.Has("could not find method NoSuchMethod for class Engine"));
                Assert.True(log.Has("SetCategory expecting: (System.Int64) and received (System.Int32)"));
                // The invoking line runs the class and method names together with no separator.
                Assert.True(log.Has("invoking ChallengeManagerSetCategory"));
                Assert.Contains("could not find class Nowhere", DebugOverlay.Instance.outputLabel.text);
            }
        }

        [Fact]
        public void OverlayTogglesAreKeptInPlayerPrefs()
        {
            using (var host = LoadWithOverlay(new GameHost()))
            {
                try
                {
                    JobsPrefabs.Press("\0", "Toggle Showing All Items");
                    Assert.False(Engine.FilterItems);
                    // The key carries the backend's number. A default of 1 means the 0 proves the
                    // toggle wrote the pref.
                    Assert.Equal(0, PlayerPrefs.GetInt("FilterItems" + (int)WebServiceManager.Backend, 1));
                    Assert.Equal("True", JobsPrefabs.Row<DebugLabel>("\0", "Showing All Items:").valueLabel.text);

                    // Only the production backend exists, so the index wraps back to it.
                    JobsPrefabs.Press("\0", "Toggle Backend Pref");
                    // A default of -1 means the 0 proves the wrapped index was stored.
                    Assert.Equal(0, PlayerPrefs.GetInt("backend", -1));
                    Assert.Equal("Production", JobsPrefabs.Row<DebugLabel>("\0", "Backend").valueLabel.text);

                    long before = CSTime.Now;
                    JobsPrefabs.Press("Challenges", "Offset Day +");
                    JobsPrefabs.Press("Challenges", "Offset Minute -");
                    Assert.Equal(86340, PlayerPrefs.GetInt("TimeOffset"));
                    // One day forward and one minute back gives 86400 - 60 = 86340 seconds.
                    // CSTime.Now may also have moved up to two real seconds while the rows were
                    // pressed.
                    Assert.InRange(CSTime.Now - before, 86340, 86342);

                    var animation = JobsPrefabs.Row<DebugToggle>("Challenges", "Spawner Animation").toggle;
                    Assert.True(animation.isOn);
                    EventSystem.Tap(animation.gameObject);
                    // A default of 1 makes the 0 show the toggle stored off.
                    Assert.Equal(0, PlayerPrefs.GetInt("SpawnerAnimation", 1));

                    var undo = JobsPrefabs.Row<DebugToggle>("Debug", "Show Undo").toggle;
                    Assert.True(undo.isOn);
                    EventSystem.Tap(undo.gameObject);
                    Assert.Equal(0, PlayerPrefs.GetInt("OverrideUndo", 1));
                    JobsPrefabs.Tap("NextCategoryButton");
                    // Switching category redraws the row, which then reads the stored off value.
                    Assert.False(JobsPrefabs.Row<DebugToggle>("Debug", "Show Undo").toggle.isOn);
                    JobsPrefabs.Press("Debug", "Clear Override");
                    Assert.False(PlayerPrefs.HasKey("OverrideUndo"));
                }
                finally
                {
                    // The offset is static, so it is reset even when an assertion fails, keeping
                    // the shifted clock out of later tests.
                    CSTime.TimeOffset = 0;
                }
            }
        }

        [Fact]
        public void RestartRebootsTheEngineAndTheOverlayRegistersItsRowsAgain()
        {
            using (var host = LoadWithOverlay(new GameHost()))
            using (var log = new JobsPrefabs.Log())
            {
                // References are taken before the restart. Unity's == then reports them null once
                // they are destroyed, while Instance already names new objects.
                var overlay = DebugOverlay.Instance;
                var challenges = ChallengeManager.Instance;
                JobsPrefabs.Press("\0", "Restart Game");
                host.RunUntil(() => LoadingManager.Instance != null, "the reboot");
                Assert.Equal(Engine.ProcessingMode.LOADING, Engine.CurrentProcessingMode);
                // Right after the reboot the user id is empty; it is filled only once the game is
                // played again.
                Assert.Equal(string.Empty, PixlogManager.Instance.GetUserID());
                Assert.True(overlay == null && challenges == null);
                Assert.NotNull(DebugOverlay.Instance);

                host.Play();
                host.RunUntil(() => Engine.CurrentProcessingMode == Engine.ProcessingMode.GAME, "the game after the restart");
                // No "already exists" line means the new overlay registered its rows only once.
                Assert.False(log.Has("already exists"));
                Assert.NotEqual(string.Empty, PixlogManager.Instance.GetUserID());
                RoomDesignScreen screen = JobsPrefabs.EnterRoom(host, 204);
                Assert.Same(ChallengeManager.Instance.RoomData, screen.RoomData);
            }
        }
    }
}
