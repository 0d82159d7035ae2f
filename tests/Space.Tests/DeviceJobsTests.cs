/*
 * Checks how the game's device layer picks quality settings and reacts to memory pressure, and how
 * its texture and furniture caches keep, drop and reuse objects. Device traits come in through the
 * SPACE_MEMORY_MB and SPACE_SCREEN environment variables, which OnDevice sets around a test body
 * and clears afterwards. Most tests run a GameHost, booting or loading to GAME before reading
 * Engine's shared managers. Tests that change static or shared data, such as forceFixMaterial or
 * an item's version, put it back in a finally block so later tests start from the defaults.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using com.dalvalin.space;
using Space.Server;
using UnityEngine;
using Xunit;

namespace Space.Tests
{
    public class DeviceJobsTests
    {
        /// <summary>Runs with the device's memory and screen set, then puts the defaults back.</summary>
        static void OnDevice(string memoryMb, string screen, Action run)
        {
            Environment.SetEnvironmentVariable("SPACE_MEMORY_MB", memoryMb);
            Environment.SetEnvironmentVariable("SPACE_SCREEN", screen);
            try { run(); }
            finally
            {
                // Setting null removes the variables, so a later test that never calls OnDevice
                // reads the defaults again; the finally keeps this true when an assertion throws.
                Environment.SetEnvironmentVariable("SPACE_MEMORY_MB", null);
                Environment.SetEnvironmentVariable("SPACE_SCREEN", null);
            }
        }

        [Fact]
        public void ASmallPhoneLoadsTheGameAtItsQualityTiers()
        {
            // A 700 MB phone with a 720-pixel-wide screen; the sizes asserted below are expected
            // for these values only.
            OnDevice("700", "720x1920@400", () =>
            {
                using (var host = new GameHost())
                {
                    host.LoadToGame();
                    DeviceManager device = Engine.device;
                    Assert.False(device.isTablet());
                    Assert.Equal(512, device.GetBackgroundTextureSize());
                    Assert.Equal(640, device.GetChallengeFeedImageSize(Screen.width));
                    Assert.True(device.mUseBloom);

                    // Forcing max resolution overrides the tiers: item textures are no longer
                    // downsampled and the background goes from 512 to 2048.
                    device.ForceLoadInMaxRes();
                    Assert.Equal(0, device.GetItemTextureDownsampleAmount());
                    Assert.Equal(2048, device.GetBackgroundTextureSize());
                }
            });
        }

        /// <summary>
        /// Rows sit on either side of a boundary: 2001 MB and 1526 pixels give VeryHigh and High,
        /// while one MB and one pixel less give High and Medium, and 740 against 739 pixels does
        /// the same for Medium and Low. The last row shows the two tiers are separate: 510 MB is
        /// VeryLow RAM on a 1536-wide screen that is High, yet its downsample and skybox (3 and
        /// 128) match the Low row rather than rising with the screen.
        /// </summary>
        [Theory]
        [InlineData("2001", "1526x1920@420", "VeryHigh", "High", 1, 512)]
        [InlineData("2000", "1525x1920@420", "High", "Medium", 2, 512)]
        [InlineData("1530", "740x1920@420", "Medium", "Medium", 2, 256)]
        [InlineData("1000", "739x1920@420", "Low", "Low", 3, 128)]
        [InlineData("510", "1536x1920@420", "VeryLow", "High", 3, 128)]
        public void QualityTiersFollowMemoryAndScreenWidth(string memoryMb, string screen, string ram, string screenQuality, int itemDownsample, int skybox)
        {
            OnDevice(memoryMb, screen, () =>
            {
                // A fresh DeviceManager, not Engine.device: Init alone classifies the device from
                // the values OnDevice set, with no GameHost booted.
                var device = new DeviceManager();
                device.Init();
                Assert.Equal(ram, device.GetRamQuality());
                Assert.Equal(screenQuality, device.GetScreenQuality());
                Assert.Equal(itemDownsample, device.GetItemTextureDownsampleAmount());
                Assert.Equal(skybox, device.GetSkyboxTextureSize());
            });
        }

        [Fact]
        public void ConfigDisablesBloomOrFixesMaterialsOnMatchingDevicesOnly()
        {
            using (var host = new GameHost())
            {
                host.LoadToGame();
                var config = Engine.GameData.config;
                // The device is "Stand-in Android phone" on "Android OS 7.0 / API-24".
                var cases = new Dictionary<string, bool>
                {
                    { "", true }, { " , ,", true }, { "all", false }, { "Pixel, Stand-in", false }, { "API-24", false },
                    { "Stand-in+API-23", true }, { "all+API-24", false }, { "Pixel+all", true }, { "ALL+all", false }
                };
                // Each key is written to the bloom setting and ProcessConfig is re-run; the value
                // is whether bloom stays on. Blank or comma-only lists keep it; "all" in either
                // case, a comma list with one entry matching the device name, or the API-24 OS
                // part disable it. A '+' entry disables only when both its parts match, so API-23
                // or a name that doesn't match keeps bloom on.
                try
                {
                    foreach (var entry in cases)
                    {
                        config["CLIENT_DISABLE_BLOOM_ANDROID"] = entry.Key;
                        Engine.device.ProcessConfig();
                        Assert.True(entry.Value == Engine.device.mUseBloom, "bloom with \"" + entry.Key + "\"");
                    }
                    // The material fix matches the same way: a name the device doesn't carry
                    // leaves the static flag false, and its own name sets it.
                    config["CLIENT_FORCE_FIX_MATERIAL_ANDROID"] = "Pixel";
                    Engine.device.ProcessConfig();
                    Assert.False(AssetManager.forceFixMaterial);
                    config["CLIENT_FORCE_FIX_MATERIAL_ANDROID"] = "Stand-in";
                    Engine.device.ProcessConfig();
                    Assert.True(AssetManager.forceFixMaterial);
                }
                finally
                {
                    // forceFixMaterial is static on AssetManager and outlives this host, so it is
                    // cleared even when an assertion fails.
                    AssetManager.forceFixMaterial = false;
                }
            }
        }

        [Fact]
        public void LowMemoryWarningReachesListenersAndCleaningIsQueuedOnce()
        {
            using (var host = new GameHost())
            {
                host.Boot();
                var statuses = new List<MemoryManager.MemoryStatus>();
                MemoryManager.Instance.OnMemoryStatus += statuses.Add;
                // The warning arrives as a message to the Engine object and must reach each
                // OnMemoryStatus listener exactly once, with Low.
                host.EngineObject.SendMessage("MemoryLowWarning", "low memory");
                Assert.Equal(new[] { MemoryManager.MemoryStatus.Low }, statuses);

                // The queue length is read first, since booting may already have queued requests.
                int queued = Engine.delayRequestQueue.getRequestCount();
                MemoryManager.Instance.CleanMemory();
                MemoryManager.Instance.CleanMemory();
                // Two calls in a row add a single delayed request; the second adds nothing.
                Assert.Equal(queued + 1, Engine.delayRequestQueue.getRequestCount());
                // After two frames and a third call, the count is still queued + 1.
                EngineLoop.RunFrames(2);
                MemoryManager.Instance.CleanMemory();
                Assert.Equal(queued + 1, Engine.delayRequestQueue.getRequestCount());
            }
        }

        [Fact]
        public void ImagesAreKeptOnDiskServedFromThereAndClearedByTheOverlay()
        {
            using (var host = new GameHost())
            {
                JobsPrefabs.Load(host);
                BrandData brand = Engine.GameData.brands.First();
                // Opening the brand screen makes its loader fetch the image from the server; the
                // texture's key also serves as its file name under persistentDataPath.
                Engine.screen.Transition("BrandInfoScreen", brand);
                string key = ((BrandInfoScreen)Engine.screen.OpenScreen).brandImageLoader.textureWrapper.key;
                host.RunUntil(() => AssetManager.IsTextureLoaded(key), "the brand image");
                Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, key)));

                // Without the asset host, the image comes from the disk.
                AssetManager.RemoveTexture(key);
                // With the texture gone from memory and the server stopped, only the file can
                // satisfy the load, so a non-null texture shows the disk path works.
                GameServer.Stop();
                Texture loaded = null;
                var wrapper = AssetManager.GetTexture(key, DownloadType.File);
                wrapper.callback = texture => loaded = texture;
                AssetManager.CheckCacheAndLoad(wrapper);
                host.RunUntil(() => !wrapper.isPending, "the image from the disk");
                Assert.NotNull(loaded);

                // The overlay's button removes the whole images folder, not just this one file.
                JobsPrefabs.Press("Asset Bundles", "Clear Local Image Cache");
                Assert.False(Directory.Exists(Path.Combine(Application.persistentDataPath, "images")));
            }
        }

        [Fact]
        public void TextureMemoryOverTheLimitDropsOnlyUnreferencedTextures()
        {
            using (var host = new GameHost())
            using (var log = new JobsPrefabs.Log())
            {
                host.Boot();
                // Four 16 MiB textures pass the 60 MiB limit of a 64-bit device.
                var wrappers = Enumerable.Range(0, 4).Select(i => AssetManager.GetTexture("big" + i, DownloadType.File)).ToArray();
                // Only the first wrapper is held. Three 16 MiB textures make 48 MiB, and the
                // fourth brings the total to 64 MiB, so eviction runs.
                wrappers[0].referenceCount = 1;
                foreach (var wrapper in wrappers)
                {
                    AssetManager.OnDownloadFinished(wrapper, new Texture2D(2048, 2048));
                }
                Assert.NotNull(wrappers[0].texture);
                // All three unreferenced textures are dropped, though dropping one would already
                // give 48 MiB; the held one survives.
                Assert.All(wrappers.Skip(1), wrapper => Assert.Null(wrapper.texture));
                Assert.False(AssetManager.IsTextureLoaded("big3"));
                Assert.True(AssetManager.IsTextureLoaded("big0"));

                // With every texture referenced, none may be dropped: all four stay loaded over
                // the limit, and the manager logs that it could not free enough.
                var held = Enumerable.Range(0, 4).Select(i => AssetManager.GetTexture("held" + i, DownloadType.File)).ToArray();
                foreach (var wrapper in held)
                {
                    wrapper.referenceCount = 1;
                    AssetManager.OnDownloadFinished(wrapper, new Texture2D(2048, 2048));
                }
                Assert.All(held, wrapper => Assert.NotNull(wrapper.texture));
                Assert.True(log.Has("unable to free texture memory below MaxTextureMemory"));
            }
        }

        [Fact]
        public void FurnitureLeftInTheRoomIsKeptInTheCacheAndSpawnsAgainFromIt()
        {
            using (var host = new GameHost())
            {
                JobsPrefabs.Load(host);
                RoomDesignScreen screen = JobsPrefabs.EnterRoom(host, 204);
                var sofa = ChallengeManager.Instance.RoomData.Spawners.First(spawner => spawner.name == "sofa_01");
                JobAssets.TapIcon("sofa_01");
                FurnitureData blue = ItemManager.GetByItemID(1001), sand = ItemManager.GetByItemID(1002);
                GameCache cache = Engine.world.Cache;

                // The typed command picks an item by ID for the tapped sofa spawner; 1001 is the
                // item held in blue, and 1002 the one in sand.
                JobsPrefabs.Type("i 1001");
                host.RunUntil(() => sofa.SpawnedObject != null, "the blue sofa");
                // The spawned blue object is kept so its identity can be compared after it comes
                // back.
                GameObject loaded = cache.GetCachedFurnitureObject(blue);
                JobsPrefabs.Type("i 1002");
                host.RunUntil(() => sofa.SpawnedObject != null, "the sand sofa");
                // Replacing the item releases the blue sofa: it no longer counts as cached, while
                // the sand one does.
                Assert.False(cache.IsFurnitureCached(blue));
                Assert.True(cache.IsFurnitureCached(sand));

                // Taken back from the released items at once, without a load.
                ChallengeManager.Instance.RoomData.SetItem(sofa, blue);
                Assert.NotNull(sofa.SpawnedObject);
                Assert.True(cache.IsFurnitureCached(blue));
                // Assert.Same checks identity, so a freshly loaded copy of the same item would
                // fail here.
                Assert.Same(loaded, cache.GetCachedFurnitureObject(blue));
            }
        }

        [Fact]
        public void CacheCountsHoldersKeepsTenReleasedItemsAndKeysVersionsApart()
        {
            using (var host = new GameHost())
            {
                host.LoadToGame();
                // A new GameCache, not Engine.world.Cache, so entries the loaded game has already
                // released don't count toward the limit of ten.
                var cache = new GameCache();
                FurnitureData[] items = ItemManager.availableItems.Take(11).ToArray();
                var objects = items.Select(item => new GameObject(item.fileName)).ToArray();

                // Caching the same item twice counts two holders: the first removal returns null
                // and leaves it cached, and the second releases it.
                cache.CacheFurniture(items[0], objects[0]);
                cache.CacheFurniture(items[0], objects[0]);
                Assert.Null(cache.RemoveFurnitureFromCache(items[0]));
                Assert.True(cache.IsFurnitureCached(items[0]));
                Assert.Null(cache.RemoveFurnitureFromCache(items[0]));
                Assert.False(cache.IsFurnitureCached(items[0]));

                // items[0] plus items[1] to items[9] fill the released list to ten; nothing is
                // evicted yet, so each removal returns null.
                for (int i = 1; i < 10; i++)
                {
                    cache.CacheFurniture(items[i], objects[i]);
                    Assert.Null(cache.RemoveFurnitureFromCache(items[i]));
                }
                cache.CacheFurniture(items[10], objects[10]);
                // Releasing an eleventh item evicts the oldest, items[0], and returns it.
                Assert.Same(items[0], cache.RemoveFurnitureFromCache(items[10]));
                Assert.Null(cache.GetCachedFurnitureObject(items[0]));
                // Getting a released object hands it back and takes it off the list, so asking
                // again returns null.
                Assert.Same(objects[1], cache.GetCachedFurnitureObject(items[1]));
                Assert.Null(cache.GetCachedFurnitureObject(items[1]));

                // With versions on, the key includes the item's version, so the same item with a
                // bumped version misses.
                cache.SupportFurnitureVersion(true);
                cache.CacheFurniture(items[2], objects[2]);
                Assert.True(cache.IsFurnitureCached(items[2]));
                // The items come from ItemManager's shared list, so the version is restored in
                // finally.
                items[2].version++;
                try
                {
                    Assert.False(cache.IsFurnitureCached(items[2]));
                }
                finally
                {
                    items[2].version--;
                }
            }
        }
    }
}
