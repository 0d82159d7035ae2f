using com.dalvalin.space;
using UnityEngine;
using Xunit;

namespace Space.Tests
{
    public class ScratchTests
    {
        [Fact]
        public void Scratch()
        {
            using (var host = new GameHost())
            {
                JobRooms.AddAssets();
                host.LoadToGame();
                System.Console.WriteLine("==== ENTER");
                var screen = JobRooms.Enter(host, 204);
                System.Console.WriteLine("==== room " + (ChallengeManager.Instance.RoomData != null) + " " + ChallengeManager.Instance.CurrentChallenge);
                var cm = ChallengeManager.Instance;
                bool done = false;
                cm.TryPurchaseItem(ItemManager.GetByItemID(1002), t => done = true);
                host.RunUntil(() => done, "buy");
                System.Console.WriteLine("==== bought " + UserManager.GetItemCount(1002));
                ObjectSpawnerBehavior sofa = null;
                foreach (var sp in cm.RoomData.Spawners) if (sp.name == "sofa_01") sofa = sp;
                cm.SelectSpawner(sofa);
                cm.SelectItem(ItemManager.GetByItemID(1002));
                EngineLoop.RunFrames(100);
                System.Console.WriteLine("==== placed " + sofa.FurnitureData + " " + sofa.SpawnedObject + " " + cm.RoomData.IsFull);
            }
        }
    }
}
