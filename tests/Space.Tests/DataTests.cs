using System;
using System.IO;
using System.Linq;
using com.dalvalin.space;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Space.Tests
{
    public class DataTests
    {
        [Fact]
        public void TheServedGameDataFillsTheBlobsListsAndDictionaries()
        {
            using (var host = new GameHost())
            {
                host.Boot();
                string json = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "gamedata.json"));
                var blob = new GameDataBlob();
                Engine.GameData = blob;

                blob.DeserializeBlob(json);

                Assert.Equal(new[] { 201, 202, 203, 204, 205 }, blob.challengeDict.Keys.OrderBy(id => id));
                // Compares the list with a copy of itself sorted by VoteEndTime, latest first, so
                // it passes only if the challenges are stored in that order.
                Assert.Equal(blob.challenges.OrderByDescending(c => c.VoteEndTime), blob.challenges);
                // Assert.Same checks identity: challenge 204 must map to the very object at the
                // head of seriesList, not to an equal copy.
                Assert.Same(blob.seriesList[0], blob.challengeIDToSeriesDict[204]);
                Assert.Equal(new[] { "starter_pack", "diamonds_100", "diamonds_550", "cash_1000", "keys_10" }, blob.storeDatas.Select(s => s.key));
                Assert.Equal(4, blob.rules.Count);
                Assert.Equal(new[] { 1, 2, 3, 4, 5 }, blob.userLevels.Select(l => l.level));
            }
        }

        [Fact]
        public void AnIconTableRowFillsFloatAndStringColumnsFromWholeNumbers()
        {
            // Headers and values are matched by position; "007" keeps its leading zeros as a
            // string, while "86" and "1" are whole numbers that must still fill float columns.
            var icon = CSVParser.LoadNew<IconData>(new[] { "name", "icon", "iconSize", "iconAlpha", "iconOffset" }, new[] { "sofa", "007", "86", "1", "2.5" });
            Assert.Equal("007", icon.icon);
            Assert.Equal(86, icon.iconSize);
            Assert.Equal(1f, icon.iconAlpha);
            Assert.Equal(2.5f, icon.iconOffset);
        }

        [Fact]
        public void EveryShippedViewLoads()
        {
            EngineLoop.Reset();
            string root = Path.Combine(AppContext.BaseDirectory, "Resources");
            foreach (var file in Directory.GetFiles(root, "*.*", SearchOption.AllDirectories).Where(f => f.EndsWith(".prefab") || f.EndsWith(".mat")))
            {
                // For example, Resources/UI/Panel.prefab becomes "UI/Panel", the form
                // Resources.Load takes.
                string path = Path.ChangeExtension(Path.GetRelativePath(root, file), null).Replace('\\', '/');
                Assert.NotNull(Resources.Load(path));
            }
        }

        [Fact]
        public void TheChallengesRulesJudgeTheRoomAsItIsFurnished()
        {
            using (var host = new GameHost())
            {
                var room = RoomTests.EnterChallenge(host, 204);
                var manager = ChallengeManager.Instance;
                var rules = manager.CurrentChallenge.Requirements.Select(manager.GetRuleByID).ToArray();
                // Each call evaluates every rule again, in requirement order, which is the order
                // of the expected arrays below.
                Func<bool[]> check = () => rules.Select(rule => RuleEvaluation.Check(room, rule, true)).ToArray();

                Furnish(room, "sofa_01", 1001);
                Assert.Equal(new[] { true, false, true }, check());
                Furnish(room, "chair_01", 1003);
                Assert.Equal(new[] { true, true, false }, check());
            }
        }

        /// <summary>Puts the item in the spawner as the player does: the spawner, then the item from the furniture list.</summary>
        static void Furnish(RoomData room, string spawner, int item)
        {
            // With no current spawner the ?. gives null, which never equals the name, so the icon
            // is tapped.
            if (ChallengeManager.Instance.CurrentSpawner?.name != spawner) JobAssets.TapIcon(spawner);
            // First throws when no row has this id, so a missing item fails the test here.
            var row = ScreenManager.Instance.OpenScreen.GetComponentsInChildren<FurnitureItemButton>().First(r => ((FurnitureData)r.Data).id == item);
            EventSystem.Tap(row.selectButton.gameObject);
        }
    }
}
