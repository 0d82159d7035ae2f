using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using com.dalvalin.space;
using UnityEngine;
using UnityEngine.UI;

namespace Space.Tests
{
    /// <summary>
    /// Prefabs as the engine builds them for the jobs of issue 14: a root carrying the game's
    /// component, each serialised reference the prefab sets filled with a child object of the
    /// field's type (the game's own components filled the same way). A prefab reference (a field
    /// named *prefab* or default*) of a component type gets a prefab of its own built the same way;
    /// the other prefab references are left to the caller, lists' default headers aside.
    /// </summary>
    public static class JobPrefabs
    {
        public static GameObject Build<T>(string name, Action<T> set = null) where T : Component
        {
            var root = new GameObject(name, typeof(RectTransform));
            var component = Put<T>(root);
            set?.Invoke(component);
            return root;
        }

        /// <summary>Adds the component to an object of a prefab being built, its references filled as Build does.</summary>
        public static T Put<T>(GameObject go) where T : Component
        {
            var component = go.AddComponent<T>();
            Fill(component, new List<Component> { component });
            return component;
        }

        /// <summary>The component of a prefab built as Build does, for fields that hold a prefab by its component.</summary>
        public static T Of<T>() where T : Component
        {
            return Build<T>(typeof(T).Name).GetComponent<T>();
        }

        /// <summary>Registers Build&lt;T&gt; as the asset at path; the asset's name is the path's last part.</summary>
        public static void Add<T>(string path, Action<T> set = null) where T : Component
        {
            EngineLoop.AddAsset(path, () => Build(path.Substring(path.LastIndexOf('/') + 1), set));
        }

        /// <summary>A vertical ScrollRect on the object, with its viewport and content.</summary>
        static ScrollRect Scroll(GameObject go)
        {
            var scroll = go.GetComponent<ScrollRect>() ?? go.AddComponent<ScrollRect>();
            scroll.horizontal = false;
            scroll.viewport = GameHost.Layer(go, "Viewport");
            scroll.content = GameHost.Layer(scroll.viewport.gameObject, "Content");
            return scroll;
        }

        static void Fill(Component component, List<Component> path)
        {
            for (var type = component.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var t = f.FieldType;
                    if (f.IsInitOnly || f.IsNotSerialized || !f.IsPublic && !f.IsDefined(typeof(SerializeField)) || f.IsDefined(typeof(HideInInspector)) || f.GetValue(component) != null
                        || t != typeof(GameObject) && !typeof(Component).IsAssignableFrom(t) || t.IsAbstract)
                        continue;
                    bool prefab = f.Name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0 || f.Name.StartsWith("default");
                    if (prefab && t == typeof(GameObject)) continue;
                    var owner = prefab ? null : path.Find(t.IsInstanceOfType);
                    if (owner != null) { f.SetValue(component, owner); continue; }
                    var child = new GameObject(f.Name, typeof(RectTransform));
                    if (!prefab) child.transform.SetParent(component.transform, false);
                    if (t == typeof(GameObject)) { f.SetValue(component, child); continue; }
                    if (typeof(Transform).IsAssignableFrom(t)) { f.SetValue(component, child.transform); continue; }
                    var made = child.AddComponent(t == typeof(Graphic) ? typeof(Image) : t == typeof(Selectable) ? typeof(Button) : t);
                    f.SetValue(component, made);
                    if (made is UIScroll || child.GetComponent<ScrollRect>() != null) Scroll(child);
                    if (made is UIScroll list) list.defaultHeader = Of<UIScrollHeader>();
                    if (made is UIContainer container) { container.scroll = Scroll(child); container.defaultHeader = Build<UIScrollHeader>("Header"); }
                    if (child.GetComponent<Selectable>() is Selectable selectable) selectable.targetGraphic = child.GetComponent<Graphic>() ?? child.AddComponent<Image>();
                    if (child.GetComponent<Slider>() is Slider slider) slider.handleRect = GameHost.Layer(child, "Handle").gameObject.AddComponent<Image>().rectTransform;
                    if (made.GetType().Assembly == typeof(Engine).Assembly && path.Count < 5)
                        Fill(made, prefab ? new List<Component> { made } : new List<Component>(path) { made });
                }
        }
    }
}

namespace Space.Tests
{
    /// <summary>The engine assets the jobs need: camera, canvas with its footer, spawner, materials, screens and popups; entering and furnishing a room.</summary>
    public static class JobAssets
    {
        public static void Add()
        {
            EngineLoop.AddAsset("World/Prefabs/Main Camera", () =>
            {
                var camera = GameHost.MainCameraPrefab();
                camera.GetComponentInChildren<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Unlit/Texture"));
                new GameObject("BlindCamera", typeof(Camera)).transform.SetParent(camera.transform);
                return camera;
            });
            EngineLoop.AddAsset("UI/Prefabs/Canvas", () =>
            {
                var canvas = GameHost.CanvasPrefab();
                canvas.GetComponent<CanvasLayers>().overlayList.list.Add(JobPrefabs.Build<Footer>("Footer"));
                return canvas;
            });
            EngineLoop.AddAsset("World/Prefabs/Environment/CubeSpawner", () => new GameObject("CubeSpawner", typeof(ObjectSpawnerBehavior), typeof(SpawnerAlignment)));
            EngineLoop.AddAsset("World/Materials/Shadow/Transparent", new Material(Shader.Find("Transparent")));
            JobPrefabs.Add<RoomDesignScreen>("UI/Prefabs/Screens/RoomDesignScreen", s =>
            {
                s.iconPrefab = JobPrefabs.Build<DecorIcon>("DecorIcon");
                s.furnitureItemPrefab = JobPrefabs.Of<FurnitureItemButton>();
                s.noItemsOwnedPrefab = JobPrefabs.Of<FullCanvasWidthLayout>();
                s.lightTweakPanel.gameObject.SetActive(false);
                s.searchBar.gameObject.AddComponent<Button>();
                var requirements = JobPrefabs.Put<RequirementsPanel>(s.requirementsPanel);
                requirements.requirementButtons.Add(JobPrefabs.Put<RequirementButton>(GameHost.Layer(requirements.requirementsContainer.gameObject, "RequirementButton").gameObject));
            });
            JobPrefabs.Add<ChallengeFeedScreen>("UI/Prefabs/Screens/ChallengeFeedScreen", s =>
            {
                s.headerStrings = new[] { "LIVE", "VOTING", "RESULTS" };
                s.headerColors = new[] { Color.white, Color.white, Color.white };
                s.challengeScroll.defaultHeader = JobPrefabs.Of<ChallengeFeedHeader>();
                s.challengeScroll.defaultLayout = JobPrefabs.Of<ChallengeLayout>();
            });
            JobPrefabs.Add<VoteStartScreen>("UI/Prefabs/Screens/VoteStartScreen");
            JobPrefabs.Add<VoteScreen>("UI/Prefabs/Screens/VoteScreen", s => s.panelPrefab = JobPrefabs.Build<VotePanel>("VotePanel"));
            JobPrefabs.Add<ResultsScreen>("UI/Prefabs/Screens/ResultsScreen", s =>
            {
                s.prizePrefab = JobPrefabs.Build<PrizeButton>("PrizeButton");
                s.topDesignPrefab = JobPrefabs.Build<InfoDesignLayout>("InfoDesignLayout");
                s.prizeGrid.gameObject.AddComponent<GridLayoutGroup>();
                s.topDesignGrid.gameObject.AddComponent<GridLayoutGroup>();
                s.shareButton.gameObject.AddComponent<Button>();
            });
            JobPrefabs.Add<DesignInfoScreen>("UI/Prefabs/Screens/DesignInfoScreen", s =>
            {
                s.itemGrid.defaultLayout = JobPrefabs.Build<InventoryItemButton>("InventoryItemButton");
                s.shareDesignButton.gameObject.AddComponent<Button>();
            });
            JobPrefabs.Add<LeaderboardScreen>("UI/Prefabs/Screens/LeaderboardScreen", s =>
            {
                s.scrollPrefab = JobPrefabs.Build<LeaderboardScroll>("LeaderboardScroll", l => l.grid.defaultLayout = JobPrefabs.Build<LeaderboardLayout>("LeaderboardLayout"));
                s.topDesignsGrid.defaultLayout = JobPrefabs.Build<TopDesignLayout>("TopDesignLayout");
                s.selector.tabPrefab = JobPrefabs.Build<SelectorTab>("SelectorTab");
            });
            JobPrefabs.Add<GenericPopup>("UI/Prefabs/Popups/GenericPopup", p =>
                p.buttons = new[] { JobPrefabs.Put<GenericButton>(GameHost.Layer(p.gameObject, "Button").gameObject) });
            JobPrefabs.Add<ChallengeInfoPopup>("UI/Prefabs/Popups/ChallengeInfoPopup", p =>
            {
                p.prizePrefab = JobPrefabs.Build<PrizeButton>("PrizeButton");
                p.topDesignPrefab = JobPrefabs.Build<InfoDesignLayout>("InfoDesignLayout");
                p.seriesPrizePrefab = JobPrefabs.Build<SeriesPrizeScroll>("SeriesPrizeScroll", s =>
                {
                    s.dots.Add(GameHost.Layer(s.dotGrid.gameObject, "Dot").gameObject.AddComponent<Text>());
                    s.prizeGrid.defaultLayout = JobPrefabs.Build<PrizeButton>("PrizeButton");
                });
                p.topDesignsGrid.AddComponent<GridLayoutGroup>();
            });
            JobPrefabs.Add<SubmitPopup>("UI/Prefabs/Popups/SubmitPopup");
            JobPrefabs.Add<UserLevelUpPopup>("UI/Prefabs/Popups/UserLevelUpPopup");
            JobPrefabs.Add<OOCPopup>("UI/Prefabs/Popups/OOCPopup", p => p.storeItemPrefab = JobPrefabs.Build<StoreButton>("StoreButton"));
        }

        /// <summary>A design for challenge 204 that meets its rules with items a new player can buy.</summary>
        public static readonly (string, int)[] OwnDesign = { ("sofa_01", 1002), ("chair_01", 1004), ("lamp_01", 1008) };

        /// <summary>The design screen's ENTER opens the challenge's info popup, whose footer submits.</summary>
        public static void PressEnter(RoomDesignScreen screen)
        {
            screen.OnSubmitButtonPressed();
            ((ChallengeInfoPopup)PopupManager.Instance.CurrentPopup).OnFooterButtonPressed();
        }

        /// <summary>Enters challenge 204, furnishes it with OwnDesign and submits it, ending on the feed.</summary>
        public static void SubmitDesign(GameHost host)
        {
            var screen = Enter(host, 204);
            Furnish(host, OwnDesign);
            PressEnter(screen);
            host.RunUntil(() => PopupManager.Instance.CurrentPopup is SubmitPopup, "the submit popup");
            PopupManager.Instance.DismissPopup();
        }

        /// <summary>Puts each item in its spawner as the design screen does: the icon selects the spawner, the row the item, and an unowned item, previewed, is bought through its purchase button.</summary>
        public static void Furnish(GameHost host, params (string spawner, int item)[] design)
        {
            var manager = ChallengeManager.Instance;
            foreach (var (name, id) in design)
            {
                var item = ItemManager.GetByItemID(id);
                manager.SelectSpawner(manager.RoomData.Spawners.First(s => s.name == name), false);
                manager.SelectItem(item, true, true);
                if (manager.RoomData.GetPreview(manager.CurrentSpawner) == item)
                    manager.TryPurchaseItem(item, t => { });
                host.RunUntil(() => manager.CurrentSpawner.SpawnedObject != null && manager.RoomData.GetPreview(manager.CurrentSpawner) == null, "placing " + id);
            }
        }

        /// <summary>Moves the stand-in server's clock just past the time.</summary>
        public static void ServerTimeAfter(long time)
        {
            Space.Server.GameServer.ClockOffset = time + 1 - DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        /// <summary>Enters the challenge as the feed's popup does, until the design screen is open.</summary>
        public static RoomDesignScreen Enter(GameHost host, int challengeId)
        {
            ChallengeManager.Instance.TryEnterChallenge(ChallengeManager.Instance.GetChallengeByID(challengeId));
            host.RunUntil(() => ChallengeManager.ChallengeIsActive && !ChallengeManager.Instance.ChallengeLoading, "the design screen");
            return (RoomDesignScreen)ScreenManager.Instance.OpenScreen;
        }
    }
}
