using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using com.dalvalin.space;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Space.Tests
{
    public class RoomTests
    {
        /// <summary>Loads to GAME with the room's engine assets and enters the challenge as the feed's popup does.</summary>
        internal static RoomData EnterChallenge(GameHost host, int id)
        {
            EngineLoop.AddAsset("World/Prefabs/Main Camera", MainCamera);
            EngineLoop.AddAsset("World/Prefabs/Environment/CubeSpawner", () => new GameObject("CubeSpawner", typeof(ObjectSpawnerBehavior), typeof(SpawnerAlignment)));
            EngineLoop.AddAsset("World/Materials/Shadow/Transparent", new Material(Shader.Find("Custom/Transparent")));
            host.LoadToGame();
            ChallengeManager.Instance.TryEnterChallenge(ChallengeManager.Instance.GetChallengeByID(id));
            host.RunUntil(() => ChallengeManager.Instance.RoomData != null, "the room");
            return ChallengeManager.Instance.RoomData;
        }

        [Fact]
        public void EnteringAChallengeLaysOutTheSpawnersOfItsServedLevel()
        {
            using (var host = new GameHost())
            {
                var room = EnterChallenge(host, 204);

                var level = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Bundles/rr_r00002_v01/rr_r00002_v01_level.json")));
                var spawners = level["spawners"].AsArray();
                Assert.Equal(204, ChallengeManager.Instance.CurrentChallenge.Id);
                Assert.Equal(spawners.Select(s => (string)s["name"]), room.Spawners.Select(s => s.name));
                Assert.Equal(spawners.Select(s => ItemManager.GetCategoryMask((string)s["type"])), room.Spawners.Select(s => s.category));
                Assert.Equal(new Vector3(1.2f, 0.5f, 2.2f), room.Spawners.Single(s => s.name == "sofa_01").transform.position);
            }
        }

        [Fact]
        public void AnOwnedItemIsPlacedAnUnownedOnePreviewedAndUndoStepsBackThroughBoth()
        {
            using (var host = new GameHost())
            {
                var room = EnterChallenge(host, 204);
                var manager = ChallengeManager.Instance;
                var undo = UndoPanel();
                undo.ConfigureUIElements();
                var sofa = room.Spawners.Single(s => s.name == "sofa_01");
                var chair = room.Spawners.Single(s => s.name == "chair_01");
                FurnitureData owned = ItemManager.GetByItemID(1002), unowned = ItemManager.GetByItemID(1003);
                Transaction purchase = null;
                manager.TryPurchaseItem(owned, t => purchase = t);
                host.RunUntil(() => purchase != null, "the purchase");

                manager.SelectSpawner(sofa);
                manager.SelectItem(owned);
                manager.SelectSpawner(chair);
                manager.SelectItem(unowned);
                host.RunUntil(() => sofa.HasSpawnedObject && chair.HasSpawnedObject, "the furniture");

                Assert.Same(owned, room.Items[sofa]);
                Assert.Null(room.Items[chair]);
                Assert.Same(unowned, room.GetPreview(chair));
                undo.OnUndoPressed();
                Assert.False(chair.HasObject);
                undo.OnUndoPressed();
                Assert.Same(owned, room.Items[sofa]);
                Assert.Same(sofa, manager.CurrentSpawner);
                undo.OnUndoPressed();
                Assert.True(room.IsEmpty);
            }
        }

        static GameObject MainCamera()
        {
            var camera = GameHost.MainCameraPrefab();
            camera.transform.Find("BackgroundPlane").GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Unlit/Texture"));
            return camera;
        }

        /// <summary>
        /// The design screen's undo panel as its prefab holds it, with the parts of the screen it
        /// reaches (borrow panel, furniture grid); the screen itself stays closed.
        /// </summary>
        static UndoPanel UndoPanel()
        {
            var screenObject = new GameObject("RoomDesignScreen", typeof(RectTransform));
            screenObject.SetActive(false);
            var screen = screenObject.AddComponent<RoomDesignScreen>();
            screen.mBorrowPanel = CorePrefabs.Child<BorrowPanel>(screenObject, "BorrowPanel");
            var grid = new GameObject("FurnitureGrid", typeof(RectTransform));
            var scrollRect = grid.AddComponent<ScrollRect>();
            scrollRect.viewport = GameHost.Layer(grid, "Viewport");
            scrollRect.content = GameHost.Layer(scrollRect.viewport.gameObject, "Content");
            screen.furnitureGrid = grid.AddComponent<UIScroll>();
            var panel = CorePrefabs.Child<UndoPanel>(screenObject, "UndoPanel");
            panel.roomDesignScreen = screen;
            panel.undoButton = UndoButton(panel.gameObject, "Undo", out panel.undoButtonText, out panel.undoButtonText2, out panel.undoButtonShadow);
            panel.redoButton = UndoButton(panel.gameObject, "Redo", out panel.redoButtonText, out panel.redoButtonText2, out panel.redoButtonShadow);
            return panel;
        }

        static MultiImageButton UndoButton(GameObject panel, string name, out Text text, out Text text2, out GameObject shadow)
        {
            var button = CorePrefabs.Child<MultiImageButton>(panel, name);
            button.targetGraphic = button.gameObject.AddComponent<Image>();
            button.graphics = new Graphic[0];
            text = CorePrefabs.Child<Text>(button.gameObject, "Label");
            text2 = CorePrefabs.Child<Text>(button.gameObject, "Label2");
            shadow = CorePrefabs.Child<RectTransform>(button.gameObject, "Shadow").gameObject;
            return button;
        }
    }
}
