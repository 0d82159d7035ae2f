/*
 * Collects scene statistics on a schedule and formats them as a text report. Update advances five
 * timers, each refreshing one group of public fields through EngineProfiler and Engine.world about
 * once per second. The timers start 0.2 s apart, so the groups refresh on different frames.
 * FixedUpdate drives the engine profiler's custom timer, and ConstructProfileText combines the
 * cached fields with live device and screen values into multi-line text.
 */
using System;
using System.Text;
using UnityEngine;

namespace com.dalvalin.space
{
    public class SpaceProfiler
    {
        //////////////////////////////////
        // DEFINES
        //////////////////////////////////

        private const float PROFILER_UPDATE_TIME = 1.0f;

        //////////////////////////////////
        // PUBLIC VARIABLES
        //////////////////////////////////

        public int totalVertexCount;
        /// <summary>
        /// Vertices of objects that have both a MeshFilter and an ObjectSpawnerBehavior, from the
        /// intersection of the two type lists.
        /// </summary>
        public int spawnerVertexCount;

        /// <summary>
        /// Memory fields filled here are in megabytes, because EngineProfiler divides the byte
        /// sizes by 1024².
        /// </summary>
        public float totalTextureMemory;
        public float totalMeshMemory;
        public float spawnerMeshMemory;
        public float totalMaterialMemory;
        public float spawnerMaterialMemory;
        /// <summary>
        /// Not read from Unity. Update sets it every frame to cached mesh memory plus texture
        /// memory.
        /// </summary>
        public float totalUnityMemory;
        public float totalMonoMemory;
        public float usedMonoMemory;

        /// <summary>
        /// Counts refreshed together by countTimer.
        /// </summary>
        public int objectCount;
        public int lightCount;
        public int spawnerCount;
        public int meshCount;

        //////////////////////////////////
        // PRIVATE VARIABLES
        //////////////////////////////////
       
        // Update Timers

        private float vertexTimer;
        /// <summary>
        /// Staggered starts against the 1 s period: vertex data first refreshes after 1 s, texture
        /// after 0.8 s, mesh after 0.6 s, counts after 0.4 s and Mono memory after 0.2 s. This
        /// spreads the costly scene queries over separate frames.
        /// </summary>
        private float textureTimer = 0.2f;
        private float meshTimer = 0.4f;
        private float countTimer = 0.6f;
        private float memoryTimer = 0.8f;
        /// <summary>
        /// Kept private and shown only in the report text.
        /// </summary>
        private float fps = 0.0f;

        // Engine Profiler

        private EngineProfiler engineProfiler;    
  

        //////////////////////////////////
        // PUBLIC CLASS FUNCTIONS
        //////////////////////////////////

        public SpaceProfiler()
        {
            // Created once here; Init and Deinit only forward to it.
            engineProfiler = new EngineProfiler();
        }

        public void Init()
        {
            engineProfiler.init();
        }

        public void Deinit()
        {
            engineProfiler.deinit();
        }

        public void Update()
        {
            float deltaTime = Time.deltaTime;

            // No timer advances while the world is inactive, so each one resumes from its paused
            // value.
            if (Engine.world.isActive == false)
            {
                return;
            }

            vertexTimer += deltaTime;

            if (vertexTimer > PROFILER_UPDATE_TIME)
            {
                totalVertexCount = engineProfiler.getTotalVertexCount();
                spawnerVertexCount = engineProfiler.getVertexCountOfType(typeof(ObjectSpawnerBehavior));
                // Subtracting 1, which equals the 1.0 period, keeps the leftover instead of
                // zeroing it. For example, 1.03 becomes 0.03. After a frame longer than 2 s the
                // timer stays above 1 and fires again on the next frame.
                vertexTimer--;
            }                    
                
            textureTimer += deltaTime;

            if (textureTimer > PROFILER_UPDATE_TIME)
            {
                totalTextureMemory = engineProfiler.getTotalTextureMemory();
                textureTimer--;
            }

            meshTimer += deltaTime;

            if (meshTimer > PROFILER_UPDATE_TIME)
            {
                totalMeshMemory = engineProfiler.getTotalMeshMemory();
                spawnerMeshMemory = engineProfiler.getTotalMeshMemoryOfType(typeof(ObjectSpawnerBehavior));
                meshTimer--;
            }

            countTimer += deltaTime;

            if (countTimer > PROFILER_UPDATE_TIME)
            {
                objectCount = Engine.world.getObjectCount();
                lightCount = Engine.world.getTypeObjectCount(typeof(UnityEngine.Light));
                spawnerCount = Engine.world.getTypeObjectCount(typeof(ObjectSpawnerBehavior));
                meshCount = Engine.world.getTypeObjectCount(typeof(UnityEngine.MeshFilter));
                // Uses Unity's smoothed frame time; for example, 0.016 s gives 62.5.
                fps = 1.0f / Time.smoothDeltaTime;

                countTimer--;
            }

            memoryTimer += deltaTime;

            if (memoryTimer > PROFILER_UPDATE_TIME)
            {
                totalMonoMemory = engineProfiler.getTotalMonoMemory();
                usedMonoMemory = engineProfiler.getUsedMonoMemory();

                memoryTimer--;
            }

            // Runs every frame but only sums the last cached values, so it changes when either
            // group refreshes.
            totalUnityMemory = totalMeshMemory + totalTextureMemory;
        }

        public void FixedUpdate()
        {
            float deltaTime = Time.deltaTime;

            if (Engine.world.isActive == false)
            {
                return;
            }

           // The custom timer grows only between StartTimers and StopTimers.
           engineProfiler.updateTimers(deltaTime);
        }

        /// <summary>
        /// Starts the profiler timers.
        /// </summary>
        public void StartTimers()
        {
            engineProfiler.startTimers();
        }

        /// <summary>
        /// Stops the profiler timers.
        /// </summary>
        public void StopTimers()
        {
            engineProfiler.stopTimers();
        }

        public string ConstructProfileText()
        {
            // Check the engine initialization heirarchy before going any further

            if (Engine.device.IsInitialized() == false || Engine.game.IsInitialized() == false || Engine.world.IsInitialized() == false)
            {
                // Later lines query device, game and world, so the report is empty until all three
                // report initialized.
                return string.Empty;
            }

            // Counts down from the largest index. For example, with 4 sizes and a downsample of 1
            // the index is 2, while a downsample of 5 gives -2, which is clamped to 0 below.
            int itemTextureLevel = Constants.ITEM_TEXTURE_SIZES.Length - Engine.device.GetItemTextureDownsampleAmount() - 1;

            if (itemTextureLevel < 0)
            {
                itemTextureLevel = 0;
            }

            int itemSTextureSize = Constants.ITEM_TEXTURE_SIZES[itemTextureLevel];

            StringBuilder strBuilder = new StringBuilder();

            strBuilder.AppendLine("Vertex Count Total: " + totalVertexCount + " Spawners: " + spawnerVertexCount);
            strBuilder.AppendLine("Texture Memory: " + totalTextureMemory);
            strBuilder.AppendLine("Unity Memory (Estimate): " + totalUnityMemory);
            strBuilder.AppendLine("Mono Memory Used: " + usedMonoMemory + " Reserved: " + totalMonoMemory);
            strBuilder.AppendLine("Object Count: " + objectCount);
            // Queried live on each call, unlike the cached objectCount, so the two can differ.
            strBuilder.AppendLine("Unity Object Count: " + UnityEngine.Object.FindObjectsOfType(typeof(GameObject)).Length);
            strBuilder.AppendLine("Light Count: " + lightCount);
            strBuilder.AppendLine("Spawner Count: " + spawnerCount);
            // FPS is printed with two decimals.
            strBuilder.AppendLine(String.Format("FPS: {0:F2}", fps));
            strBuilder.AppendLine("Rendering Path:" + Engine.game.GetMainCamera().renderingPath.ToString());
            strBuilder.AppendLine("System Memory:" + SystemInfo.systemMemorySize);
            strBuilder.AppendLine("Challenge BG Size:" + Engine.device.GetBackgroundTextureSize());
            strBuilder.AppendLine("Challenge Skybox Size:" + Engine.device.GetSkyboxTextureSize());
            strBuilder.AppendLine("Standard Item Texture Size:" + itemSTextureSize );
            // The feed image size is derived from the current screen width.
            strBuilder.AppendLine("Challenge Feed Image Size:" + Engine.device.GetChallengeFeedImageSize(Screen.width));
            strBuilder.AppendLine("Ram Quality:" + Engine.device.GetRamQuality() + " Ram: " + SystemInfo.systemMemorySize);
            strBuilder.AppendLine("Screen Quality:" + Engine.device.GetScreenQuality() + " ScreenRes: " + Screen.height + "x" + Screen.width);
           
                

            return strBuilder.ToString();
        }
    }
}
