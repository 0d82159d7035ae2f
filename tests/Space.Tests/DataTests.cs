using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using com.dalvalin.space;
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
                var file = JsonNode.Parse(json);
                var blob = new GameDataBlob();
                Engine.GameData = blob;

                blob.DeserializeBlob(json);

                var ids = file["challenges"].AsArray().Select(c => (int)c["id"]).ToArray();
                Assert.Equal(ids.OrderBy(id => id), blob.challengeDict.Keys.OrderBy(id => id));
                Assert.Equal(blob.challenges.OrderByDescending(c => c.VoteEndTime), blob.challenges);
                var fresh = blob.challengeDict[204];
                Assert.Equal(new[] { 1, 2, 3 }, fresh.Requirements);
                Assert.Equal(ChallengeCategory.Daily, fresh.Category);
                Assert.Equal(2524608000L, fresh.EndTime);
                Assert.Same(blob.seriesList[0], blob.challengeIDToSeriesDict[204]);

                Assert.Equal(new[] { "starter_pack", "diamonds_100", "diamonds_550", "cash_1000", "keys_10" }, blob.storeDatas.Select(s => s.key));
                Assert.True(blob.storeDict["starter_pack"].IsBundle && blob.storeDict["starter_pack"].IsIAP);
                Assert.True(blob.storeDict["cash_1000"].IsCash && !blob.storeDict["cash_1000"].IsIAP);
                Assert.Equal(10, blob.storeDict["cash_1000"].cost.count_i);
                Assert.True(blob.storeDict["keys_10"].IsKey);

                Assert.Equal(4, blob.rules.Count);
                var noRed = blob.rulesDict[3];
                Assert.Equal(RuleExpression.None, noRed.expression);
                Assert.Equal(RuleEvaluator.Color, Assert.Single(noRed.Parameters).Evaluator);

                Assert.Equal(new[] { 1, 2, 3, 4, 5 }, blob.userLevels.Select(l => l.level));
                Assert.Equal(10000, blob.userLevels[4].designValue);
                Assert.Equal(new[] { CurrencyCode.Diamonds, CurrencyCode.Item }, blob.userLevels[4].rewards.Select(r => r.type));
            }
        }
    }
}
