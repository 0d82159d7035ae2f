using System;
using System.Collections.Generic;
using com.dalvalin.space;
using UnityEngine;
using UnityEngine.UI;

namespace Space.Tests
{
    /// <summary>
    /// What the navigation, debug, CMS, rendering, device and service jobs' tests add to the game's
    /// UI of PlayerFlows: the debug and profiler overlays, the info screens, the spawner tool and
    /// the room's light probes; the typed debug command line and a log recorder.
    /// </summary>
    public static class JobsPrefabs
    {
        /// <summary>The game's UI with these overlays on the canvas, loaded for a returning player.</summary>
        public static GameHost Load(GameHost host, params Func<GameObject>[] overlays)
        {
            PlayerFlows.RegisterGameUi();
            EngineLoop.AddAsset("UI/Prefabs/Canvas", () =>
            {
                var canvas = PlayerFlows.Canvas();
                foreach (var overlay in overlays) canvas.GetComponent<CanvasLayers>().overlayList.list.Add(overlay());
                return canvas;
            });
            new GameObject("Light Probe Group").AddComponent<LoadLightProbes>();
            PlayerFlows.LoadReturningPlayer(host);
            return host;
        }

        public static GameObject DebugOverlay()
        {
            var overlay = WiredPrefab.Build<DebugOverlay>("DebugOverlay");
            overlay.buttonPrefab = WiredPrefab.Build<DebugButton>("DebugButton").gameObject;
            overlay.sliderPrefab = WiredPrefab.Build<DebugSlider>("DebugSlider").gameObject;
            overlay.togglePrefab = WiredPrefab.Build<DebugToggle>("DebugToggle").gameObject;
            overlay.labelPrefab = WiredPrefab.Build<DebugLabel>("DebugLabel").gameObject;
            return overlay.gameObject;
        }

        /// <summary>A screen prefab under UI/Prefabs/Screens, with the values its prefab sets.</summary>
        public static void AddScreen<T>(Action<T> set = null) where T : UIScreen
        {
            EngineLoop.AddAsset("UI/Prefabs/Screens/" + typeof(T).Name, () =>
            {
                var screen = WiredPrefab.Build<T>(typeof(T).Name);
                if (set != null) set(screen);
                return screen.gameObject;
            });
        }

        /// <summary>The spawner tweaker's radial menu: disable, require and send options, its save button and dimmer.</summary>
        public static void AddSpawnerTool()
        {
            EngineLoop.AddAsset("UI/Prefabs/Instances/SpawnerTool", () =>
            {
                var tool = WiredPrefab.Build<SpawnerTool>("SpawnerTool", 0);
                tool.screenDimmer = null;
                tool.listOfOptions = new List<SpawnerToolOption>
                {
                    WiredPrefab.Child<DisableSpawnerOption>(tool.transform, "Disable", 1),
                    WiredPrefab.Child<RequiredSpawnerState>(tool.transform, "Required", 1),
                    WiredPrefab.Child<SaveAndSendToCMSOption>(tool.transform, "SendToCMS", 1)
                };
                var save = WiredPrefab.Build<SpawnerSaveButton>("SaveButton", 1);
                save.rectTrans = (RectTransform)save.transform;
                tool.saveButtonPrefab = save.gameObject;
                tool.screenDimmerPrefab = new GameObject("ScreenDimmer", typeof(RectTransform));
                return tool.gameObject;
            });
        }

        /// <summary>The profiler overlay, saved closed: the first toggle opens it.</summary>
        public static void AddProfilerOverlay()
        {
            EngineLoop.AddAsset("UI/Prefabs/Overlays/ProfilerScreen", () =>
            {
                var profiler = WiredPrefab.Build<ProfilerScreen>("ProfilerScreen").gameObject;
                profiler.SetActive(false);
                return profiler;
            });
        }

        /// <summary>Types a line into the debug overlay's prompt and presses Return.</summary>
        public static void Type(string line)
        {
            com.dalvalin.space.DebugOverlay.Instance.inputField.text = line;
            Input.PressKey(KeyCode.Return);
            EngineLoop.RunFrames(2);
        }

        /// <summary>Enters a challenge as the debug command c does, until its room shows.</summary>
        public static RoomDesignScreen EnterRoom(GameHost host, int challengeId)
        {
            Type("c " + challengeId);
            host.RunUntil(() => ChallengeManager.Instance.CurrentChallenge?.Id == challengeId && !ChallengeManager.Instance.ChallengeLoading, "the room of challenge " + challengeId);
            EngineLoop.RunFrames(2);
            return (RoomDesignScreen)Engine.screen.OpenScreen;
        }

        /// <summary>Presses the debug overlay's button of that name, after turning the pages to its category.</summary>
        public static void Press(string category, string name)
        {
            Row<DebugButton>(category, name).button.onClick.Invoke();
        }

        public static T Row<T>(string category, string name) where T : Component
        {
            var overlay = com.dalvalin.space.DebugOverlay.Instance;
            for (int i = 0; overlay.categoryLabel.text != category && i < 20; i++)
            {
                overlay.NextCategory();
            }
            EngineLoop.RunFrame();
            foreach (var row in overlay.container.GetComponentsInChildren<T>())
            {
                if (((Text)row.GetType().GetField("nameLabel").GetValue(row)).text == name)
                {
                    EngineLoop.RunFrame();
                    return row;
                }
            }
            throw new InvalidOperationException("No row " + name + " under " + category);
        }

        /// <summary>The game's log from now until disposed.</summary>
        public sealed class Log : IDisposable
        {
            public readonly List<string> Lines = new List<string>();
            public Log() { Application.logMessageReceived += Add; }
            void Add(string message, string stackTrace, LogType type) { Lines.Add(message); }
            public bool Has(string text) { return Lines.Exists(line => line != null && line.Contains(text)); }
            public void Dispose() { Application.logMessageReceived -= Add; }
        }
    }
}
