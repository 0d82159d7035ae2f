using System;
using System.Reflection;
using com.dalvalin.space;
using UnityEngine;
using UnityEngine.UI;

namespace Space.Tests
{
    /// <summary>
    /// Prefabs for the jobs' screens, overlays and room, built as the editor wires them: each
    /// serialized reference of a game component that the prefab leaves unset points at a child
    /// carrying that component (one already above it is reused), down to a depth; the engine's UI
    /// controls come with their parts. Also the typed debug command line and a log recorder.
    /// </summary>
    public static class JobsPrefabs
    {
        public static T Wired<T>(string name, Transform parent = null, int depth = 3) where T : Component
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            var component = (T)(go.GetComponent(typeof(T)) ?? go.AddComponent(typeof(T)));
            Complete(go);
            Wire(component, depth);
            return component;
        }

        public static void Wire(Component component, int depth)
        {
            const BindingFlags all = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;
            for (var type = component.GetType(); type.Assembly == typeof(Engine).Assembly; type = type.BaseType)
                foreach (var field in type.GetFields(all))
                {
                    if (field.IsNotSerialized || field.IsInitOnly || !(field.IsPublic || field.IsDefined(typeof(SerializeField)))
                        || field.IsDefined(typeof(HideInInspector)) || field.GetValue(component) as UnityEngine.Object != null)
                        continue;
                    var value = Make(component, field.FieldType, field.Name, depth);
                    if (value != null) field.SetValue(component, value);
                }
        }

        static UnityEngine.Object Make(Component owner, Type type, string name, int depth)
        {
            if (!(type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))) return null;
            bool own = type.Assembly == typeof(Engine).Assembly;
            if (own)
                for (var t = owner.transform; t != null; t = t.parent)
                    if (t.GetComponent(type) != null) return t.GetComponent(type);
            if (type == typeof(Graphic)) type = typeof(Image);
            if (type.IsAbstract || (own && depth == 0)) return null;
            var child = new GameObject(name, typeof(RectTransform));
            child.transform.SetParent(owner.transform, false);
            if (type == typeof(GameObject)) return child;
            if (typeof(Transform).IsAssignableFrom(type)) return child.transform;
            if (type == typeof(UIScroll)) child.AddComponent<ScrollRect>();
            var component = child.GetComponent(type) ?? child.AddComponent(type);
            Complete(child);
            if (own) Wire(component, depth - 1);
            return component;
        }

        /// <summary>The parts the engine's UI controls on this object come with: a scroll view's viewport and content, a slider's handle, a selectable's graphic.</summary>
        static void Complete(GameObject go)
        {
            var scroll = go.GetComponent<ScrollRect>();
            if (scroll != null && scroll.content == null) ScrollView(go);
            var slider = go.GetComponent<Slider>();
            if (slider != null && slider.handleRect == null) slider.handleRect = GameHost.Layer(go, "Handle").gameObject.AddComponent<Image>().rectTransform;
            var dropdown = go.GetComponent<Dropdown>();
            if (dropdown != null && dropdown.captionText == null) dropdown.captionText = GameHost.Layer(go, "Label").gameObject.AddComponent<Text>();
            var selectable = go.GetComponent<Selectable>();
            if (selectable != null && selectable.targetGraphic == null) selectable.targetGraphic = go.GetComponent<Graphic>() ?? go.AddComponent<Image>();
        }

        static T Control<T>(Transform parent) where T : Component
        {
            var control = GameHost.Layer(parent.gameObject, typeof(T).Name).gameObject.AddComponent<T>();
            Complete(control.gameObject);
            return control;
        }

        public static ScrollRect ScrollView(GameObject go)
        {
            var scroll = go.GetComponent<ScrollRect>() ?? go.AddComponent<ScrollRect>();
            scroll.horizontal = false;
            scroll.viewport = GameHost.Layer(go, "Viewport");
            scroll.content = (RectTransform)new GameObject("Content", typeof(RectTransform)).transform;
            scroll.content.SetParent(scroll.viewport, false);
            return scroll;
        }

        public static readonly string[] FooterButtons = { "HomeButton", "VoteButton", "ShopButton", "InboxButton", "ProfileButton" };
        public static readonly string[] FooterScreens = { "ChallengeFeedScreen", "VoteStartScreen", "ShoppingScreen", "InboxScreen", "ProfileScreen" };

        /// <summary>The game's canvas with its overlays: the footer, whose buttons open the footer screens, and the given ones.</summary>
        public static void AddCanvas(params Func<GameObject>[] overlays)
        {
            EngineLoop.AddAsset("UI/Prefabs/Canvas", () =>
            {
                var canvas = GameHost.CanvasPrefab();
                var layers = canvas.GetComponent<CanvasLayers>();
                var footer = Wired<Footer>("Footer");
                var buttons = new GameObject("Buttons", typeof(RectTransform)).transform;
                buttons.SetParent(footer.transform, false);
                footer.buttons = Array.ConvertAll(FooterButtons, name => Wired<FooterButton>(name, buttons));
                footer.screenNames = FooterScreens;
                layers.overlayList.list.Add(footer.gameObject);
                foreach (var overlay in overlays) layers.overlayList.list.Add(overlay());
                return canvas;
            });
        }

        /// <summary>A screen prefab under UI/Prefabs/Screens, wired, with the values its prefab sets.</summary>
        public static void AddScreen<T>(Action<T> set = null) where T : UIScreen
        {
            EngineLoop.AddAsset("UI/Prefabs/Screens/" + typeof(T).Name, () =>
            {
                var screen = Wired<T>(typeof(T).Name);
                if (set != null) set(screen);
                return screen.gameObject;
            });
        }

        public static void AddFeedScreen()
        {
            AddScreen<ChallengeFeedScreen>(feed =>
            {
                feed.cacheSetting = CacheSetting.AlwaysCache;
                feed.headerStrings = new[] { "LIVE", "VOTING", "RESULTS" };
                feed.headerColors = new[] { Color.white, Color.white, Color.white };
                feed.feedFirstHeader = Wired<ChallengeFeedHeader>("FirstHeader", null, 2);
                feed.challengeScroll.defaultHeader = Wired<ChallengeFeedHeader>("Header", null, 2);
                feed.challengeScroll.defaultLayout = Wired<ChallengeLayout>("ChallengeLayout", null, 2);
            });
        }

        /// <summary>The debug overlay, with its row prefabs.</summary>
        public static GameObject DebugOverlay()
        {
            var overlay = Wired<DebugOverlay>("DebugOverlay");
            overlay.buttonPrefab = Wired<DebugButton>("DebugButton").gameObject;
            overlay.sliderPrefab = Wired<DebugSlider>("DebugSlider").gameObject;
            overlay.togglePrefab = Wired<DebugToggle>("DebugToggle").gameObject;
            overlay.labelPrefab = Wired<DebugLabel>("DebugLabel").gameObject;
            return overlay.gameObject;
        }

        public static void AddGenericPopup()
        {
            EngineLoop.AddAsset("UI/Prefabs/Popups/GenericPopup", CorePrefabs.GenericPopup);
        }

        /// <summary>
        /// The room's scene and assets: the light probe group of the scene, the camera
        /// with its background material and blind camera, the cube spawner, the shadow material and
        /// the design screen with its icon, item rows, requirement row and light tweak panel.
        /// </summary>
        public static void AddRoomAssets()
        {
            new GameObject("Light Probe Group").AddComponent<LoadLightProbes>();
            EngineLoop.AddAsset("World/Prefabs/Main Camera", () =>
            {
                var camera = GameHost.MainCameraPrefab();
                camera.transform.Find("BackgroundPlane").GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Unlit/Texture"));
                new GameObject("BlindCamera", typeof(Camera)).transform.SetParent(camera.transform, false);
                return camera;
            });
            EngineLoop.AddAsset("World/Prefabs/Environment/CubeSpawner", () => new GameObject("CubeSpawner", typeof(MeshFilter), typeof(MeshRenderer), typeof(ObjectSpawnerBehavior), typeof(SpawnerAlignment)));
            EngineLoop.AddAsset("World/Materials/Shadow/Transparent", new Material(Shader.Find("Custom/Space/Transparent")));
            EngineLoop.AddAsset("UI/Prefabs/Screens/RoomDesignScreen", () =>
            {
                var screen = Wired<RoomDesignScreen>("RoomDesignScreen");
                screen.cacheSetting = CacheSetting.AlwaysCache;
                var icon = Wired<DecorIcon>("DecorIcon", null, 2);
                icon.gameObject.AddComponent<ButtonBase>();
                screen.iconPrefab = icon.gameObject;
                Complete(screen.searchBar.gameObject.AddComponent<Button>().gameObject);
                screen.furnitureGrid.defaultHeader = Wired<UIScrollHeader>("Header", null, 1);
                screen.furnitureItemPrefab = Wired<FurnitureItemButton>("FurnitureItemButton", null, 2);
                screen.noItemsOwnedPrefab = Wired<FullCanvasWidthLayout>("NoItemsOwned", null, 1);
                var requirements = screen.requirementsPanel.AddComponent<RequirementsPanel>();
                requirements.requirementButtons.Add(Wired<RequirementButton>("RequirementButton", requirements.transform, 1));
                Wire(requirements, 2);
                var panel = screen.lightTweakPanel;
                Control<Dropdown>(panel.platform);
                Control<Dropdown>(panel.lightList);
                Control<Slider>(panel.envirionment);
                Control<Text>(panel.envirionment);
                Control<Slider>(panel.attribute);
                panel.attribute.gameObject.AddComponent<Text>();
                panel.lightInfo.gameObject.AddComponent<Text>();
                panel.gameObject.SetActive(false);
                return screen.gameObject;
            });
        }
    
        /// <summary>The spawner tweaker's radial menu: disable, require and send options, its save button and dimmer.</summary>
        public static void AddSpawnerTool()
        {
            EngineLoop.AddAsset("UI/Prefabs/Instances/SpawnerTool", () =>
            {
                var tool = Wired<SpawnerTool>("SpawnerTool", null, 1);
                tool.listOfOptions = new System.Collections.Generic.List<SpawnerToolOption>
                {
                    Wired<DisableSpawnerOption>("Disable", tool.transform, 1),
                    Wired<RequiredSpawnerState>("Required", tool.transform, 1),
                    Wired<SaveAndSendToCMSOption>("SendToCMS", tool.transform, 1)
                };
                foreach (var option in tool.listOfOptions) option.gameObject.AddComponent<Button>();
                var save = Wired<SpawnerSaveButton>("SaveButton", null, 1);
                save.rectTrans = (RectTransform)save.transform;
                tool.saveButtonPrefab = save.gameObject;
                tool.screenDimmerPrefab = new GameObject("ScreenDimmer", typeof(RectTransform));
                return tool.gameObject;
            });
        }

        public static void AddProfilerOverlay()
        {
            EngineLoop.AddAsset("UI/Prefabs/Overlays/ProfilerScreen", () =>
            {
                var profiler = Wired<ProfilerScreen>("ProfilerScreen").gameObject;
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

        /// <summary>The game's log from now until disposed.</summary>
        public sealed class Log : IDisposable
        {
            public readonly System.Collections.Generic.List<string> Lines = new System.Collections.Generic.List<string>();
            public Log() { Application.logMessageReceived += Add; }
            void Add(string message, string stackTrace, LogType type) { Lines.Add(message); }
            public bool Has(string text) { return Lines.Exists(line => line != null && line.Contains(text)); }
            public void Dispose() { Application.logMessageReceived -= Add; }
        }
    }
}
