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
                EngineLoop.RunFrames(30);
            }
        }
    }
}
