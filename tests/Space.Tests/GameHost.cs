using System;
using System.IO;
using com.dalvalin.space;
using Space.Server;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Space.Tests
{
    /// <summary>
    /// Runs the game as the start program does: a fresh data folder, the stand-in server on a free
    /// loopback port, and the scene's Engine object. Prefabs are engine assets that are not written,
    /// so the ones a test needs are built here as the engine would build them and registered as
    /// assets.
    /// </summary>
    public sealed class GameHost : IDisposable
    {
        public readonly string DataDir;
        public readonly string ServerUrl;
        public GameObject EngineObject;

        public GameHost(bool withPrefabs = true)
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
            if (withPrefabs)
            {
                EngineLoop.AddAsset("World/Prefabs/Main Camera", MainCameraPrefab);
                EngineLoop.AddAsset("UI/Prefabs/Canvas", CanvasPrefab);
                EngineLoop.AddAsset("World/Prefabs/TapjoyUnity", () => new GameObject("TapjoyUnity", typeof(TapjoyManager)));
                EngineLoop.AddAsset("World/Prefabs/ZenmetorAdsObject", () => new GameObject("ZenmetorAdsObject", typeof(ZenmetorAdsManager)));
            }
        }

        /// <summary>The scene's Engine object with its EngineConfig, as the start creates it; Awake boots the game.</summary>
        public GameHost Boot()
        {
            EngineObject = new GameObject("Engine");
            EngineObject.SetActive(false);
            var config = EngineObject.AddComponent<EngineConfig>();
            config.assetMode = AssetMode.ProductionMode;
            config.filterItems = true;
            EngineObject.AddComponent<Engine>();
            EngineObject.SetActive(true);
            EngineLoop.RunFrames(2);
            return this;
        }

        /// <summary>Boots, then loads as LoadingScreen does once the player plays, until the engine is in GAME.</summary>
        public GameHost LoadToGame()
        {
            Boot();
            LoadingManager.Instance.StartLoading();
            RunUntil(() => Engine.CurrentProcessingMode == Engine.ProcessingMode.GAME, "the engine reaching GAME");
            EngineLoop.RunFrames(2);
            return this;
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

        // ---- Prefabs, as the engine builds them -------------------------------------------------

        public static GameObject MainCameraPrefab()
        {
            var camera = new GameObject("Main Camera", typeof(Camera), typeof(ImageEffectExporter), typeof(Bloom));
            camera.tag = "MainCamera";
            var plane = new GameObject("BackgroundPlane", typeof(MeshRenderer));
            plane.transform.SetParent(camera.transform);
            return camera;
        }

        public static GameObject CanvasPrefab()
        {
            var canvas = new GameObject("Canvas");
            canvas.AddComponent<RectTransform>();
            canvas.AddComponent<Canvas>();
            canvas.AddComponent<CanvasScaler>().referenceResolution = new Vector2(750, 1334);
            var layers = canvas.AddComponent<CanvasLayers>();
            layers.canvas = canvas.GetComponent<Canvas>();
            layers.canvasTransform = canvas.GetComponent<RectTransform>();
            layers.root = Layer(canvas, "Root");
            layers.screens = Layer(layers.root.gameObject, "Screens");
            layers.overlay = Layer(layers.root.gameObject, "Overlay");
            layers.scrim = Layer(layers.root.gameObject, "Scrim").gameObject;
            layers.scrim.AddComponent<Image>();
            layers.scrim.SetActive(false);
            layers.popups = Layer(layers.root.gameObject, "Popups");
            layers.effects = Layer(layers.root.gameObject, "Effects");
            layers.tutorial = Layer(layers.root.gameObject, "Tutorial");
            layers.inputBlocker = Layer(layers.root.gameObject, "InputBlocker").gameObject;
            layers.inputBlocker.SetActive(false);
            return canvas;
        }

        public static RectTransform Layer(GameObject parent, string name)
        {
            var layer = new GameObject(name, typeof(RectTransform));
            layer.transform.SetParent(parent.transform, false);
            var rt = (RectTransform)layer.transform;
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.sizeDelta = Vector2.zero;
            return rt;
        }
    }
}
