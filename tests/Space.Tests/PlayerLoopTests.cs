using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Space.Tests
{
    public class PlayerLoopTests
    {
        [Fact]
        public void ShipMoverBobsAroundItsStartPositionAsFramesRun()
        {
            EngineLoop.Reset();
            var ship = new GameObject("Ship");
            ship.transform.position = new Vector3(1f, 2f, 3f);
            ship.AddComponent<ShipMover>();

            EngineLoop.RunFrames(10);

            float expectedY = 2f + Mathf.Sin(Time.time * 2f) * 0.2f;
            Assert.Equal(expectedY, ship.transform.position.y, 3);
            Assert.Equal(1f, ship.transform.position.x, 3);
            Assert.NotEqual(2f, ship.transform.position.y);
        }
    }
}
