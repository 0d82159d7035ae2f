/*
 * Booting through a GameHost raises only the booted event, leaves the engine in LOADING mode with
 * its network task and screen initialized, and puts a WebServiceManager and a LoadingManager on
 * the engine object. After Engine.Reset the test runs frames until a different LoadingManager
 * appears, then checks that the engine is loading again, the first loader is gone and a
 * SpaceStartup is present.
 */
using System.Collections.Generic;
using com.dalvalin.space;
using UnityEngine;
using Xunit;

namespace Space.Tests
{
    public class BootTests
    {
        [Fact]
        public void EngineBootsAddsTheInfrastructureAndBootsAgainAfterReset()
        {
            using (var host = new GameHost())
            {
                var events = new List<GameEvent>();
                // Both listeners are added before Boot, so the single-item list below also proves
                // that the first boot raises no restart event.
                EventManager.AddListener(GameEvent.OnGameBooted, o => events.Add(GameEvent.OnGameBooted));
                EventManager.AddListener(GameEvent.OnGameRestarting, o => events.Add(GameEvent.OnGameRestarting));

                host.Boot();

                Assert.Equal(new[] { GameEvent.OnGameBooted }, events);
                Assert.Equal(Engine.ProcessingMode.LOADING, Engine.CurrentProcessingMode);
                Assert.True(Engine.networkTask.IsInitialized());
                Assert.True(Engine.screen.IsInitialized());
                Assert.NotNull(host.EngineObject.GetComponent<WebServiceManager>());
                var firstLoader = host.EngineObject.GetComponent<LoadingManager>();
                Assert.Same(firstLoader, LoadingManager.Instance);

                Engine.Reset();
                // RunUntil runs frames until the condition holds. Checking against firstLoader
                // keeps the old instance, which is still set before the reset takes effect, from
                // passing as the rebooted one.
                host.RunUntil(() => LoadingManager.Instance != null && LoadingManager.Instance != firstLoader, "the reboot");

                Assert.Equal(Engine.ProcessingMode.LOADING, Engine.CurrentProcessingMode);
                // UnityEngine.Object's == reports a destroyed object as null, which Assert.Null on
                // the reference would not.
                Assert.True(firstLoader == null);
                Assert.NotNull(host.EngineObject.GetComponent<SpaceStartup>());
            }
        }
    }
}
