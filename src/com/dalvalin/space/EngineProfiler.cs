using System;
using System.Collections.Generic;
using UnityEngine;

namespace com.dalvalin.space
{
    /// <summary>
    /// Reads vertex counts and memory sizes from Engine.world object lists and Unity's Profiler,
    /// plus one timer. Megabyte values divide bytes by 1024·1024, e.g. 2,097,152 bytes gives 2.0.
    /// </summary>
    public class EngineProfiler
    {
        private float customTimer;
        private bool customTimerActive;

        public EngineProfiler()
        {

        }

        public void init()
        {
        }

        public void deinit()
        {

        }

        /// <summary>
        /// Starts the profiling timers.
        /// </summary>
        public void startTimers()
        {
            // Restarting resets the accumulated time to zero.
            customTimer = 0;

            customTimerActive = true;
        }

        /// <summary>
        /// Stops the profiling timers.
        /// </summary>
        public void stopTimers()
        {
            // The accumulated value stays readable through getCustomTimer after stopping.
            customTimerActive = false;
        }

        /// <summary>
        /// Updates the profiling timers.
        /// </summary>
        public void updateTimers(float deltaTime)
        {
            // Time is added only between startTimers and stopTimers.
            if (customTimerActive)
            {
                customTimer += deltaTime;
            }
        }

        /// <summary>
        /// Gets the main profile timer.
        /// </summary>
        public float getCustomTimer()
        {
            return customTimer;
        }

        //////////////////////////////////
        // VERTEX PROFILING
        //////////////////////////////////

        /// <summary>
        /// Gets the total vertex count of the mesh objects in the scene
        /// </summary>
        /// <returns>The total vertex count.</returns>
        public int getTotalVertexCount()
        {
            List<GameObject> objectList = Engine.world.GetObjectsOfType(typeof(MeshFilter));

            return getVertexCount(objectList);
        }

        /// <summary>
        /// Gets the vertex count of the specified object type.
        /// </summary>
        /// <returns>The vertex count of the type.</returns>
        /// <param name="type">Type.</param>
        public int getVertexCountOfType(System.Type type)
        {
            // Same count as the total, over the list Engine.world returns for MeshFilter together
            // with the given type.
            List<GameObject> objList = Engine.world.getIntersectionOfTypeLists(typeof(MeshFilter), type);

            return getVertexCount(objList);
        }

        //////////////////////////////////
        // MEMORY PROFILING
        //////////////////////////////////

        /// <summary>
        /// Gets the total texture memory used by unity.
        /// </summary>
        /// <returns>The total texture memory in megabytes.</returns>
        public float getTotalTextureMemory()
        {
            // Resources.FindObjectsOfTypeAll also returns loaded textures that are not in the
            // scene, so this covers every loaded texture.
            Texture[] textureList = Resources.FindObjectsOfTypeAll(typeof(Texture)) as Texture[];
            float totalMemory = 0;

            foreach (Texture t in textureList)
            {
                // Each texture is converted to megabytes before summing.
                totalMemory += Profiler.GetRuntimeMemorySize(t) / (1024f * 1024f);
            }

            return totalMemory;
        }

        /// <summary>
        /// Gets the total texture memory used by custom typed objects
        /// </summary>
        /// <returns>The total texture memory of custom type.</returns>
        public float getTotalTextureMemoryOfType(Type type)
        {
           List<GameObject> list = Engine.world.getIntersectionOfTypeLists(typeof(Renderer), type);
           float total = 0;

            foreach (GameObject obj in list)
            {
                Renderer rend = obj.GetComponent<Renderer>();
                Texture text = (rend != null && rend.sharedMaterial != null) ? rend.sharedMaterial.mainTexture : null;

                if (text == null)
                {
                    continue;
                }

                total += Profiler.GetRuntimeMemorySize(text);
            }

            return total;
        }

        /// <summary>
        /// Gets the total mesh memory used by objects in the current scene in megabytes.
        /// </summary>
        /// <returns>The total mesh memory in megabytes.</returns>
        public float getTotalMeshMemory()
        {
            List<GameObject> objectList = Engine.world.GetObjectsOfType(typeof(MeshFilter));

            return getMeshMemory(objectList);
        }

        /// <summary>
        /// Gets the total mesh memory used by objects of the specified type.
        /// </summary>
        /// <returns>The total mesh memory of the custom type used.</returns>
        /// <param name="type">Type.</param>
        public float getTotalMeshMemoryOfType(Type type)
        {
            List<GameObject> objList = Engine.world.getIntersectionOfTypeLists(typeof(MeshFilter), type);

            return getMeshMemory(objList);
        }

        /// <summary>
        /// Gets the total material memory used by unity in megabytes.
        /// </summary>
        /// <returns>The total material memory.</returns>
        public float getTotalMaterialMemory()
        {
            List<GameObject> objectList = Engine.world.GetObjectsOfType(typeof(Renderer));
            return getMaterialMemory(objectList);
        }

        /// <summary>
        /// Gets the total material memory of the specified custom-type.
        /// </summary>
        /// <returns>The total material memory of custom type.</returns>
        /// <param name="type">Type.</param>
        public float getTotalMaterialMemoryOfType(Type type)
        {
            List<GameObject> objList = Engine.world.getIntersectionOfTypeLists(typeof(Renderer), type);

            return getMaterialMemory(objList);
        }

        /// <summary>
        /// Gets the total unity-reported memory used of all game objects in the scene.
        /// </summary>
        /// <returns>The total unity memory.</returns>
        public float getTotalUnityMemory()
        {
            List<GameObject> objectList = Engine.world.getListOfAllObjects();

            float memoryUsed = 0;

            foreach (GameObject item in objectList)
            {
                memoryUsed += Profiler.GetRuntimeMemorySize(item);
            }

            return memoryUsed;
        }

        /// <summary>
        /// Gets the total mono heap size in megabytes
        /// </summary>
        /// <returns>The total mono memory.</returns>
        public float getTotalMonoMemory()
        {
            // Reserved heap, including space not yet in use; getUsedMonoMemory gives the portion
            // in use.
            return Profiler.GetMonoHeapSize() / (1024f * 1024f);
        }

        /// <summary>
        /// Gets the used mono memory in megabytes.
        /// </summary>
        /// <returns>The used mono memory.</returns>
        public float getUsedMonoMemory()
        {
            return Profiler.GetMonoUsedSize() / (1024f * 1024f);
        }

        //////////////////////////////////
        // PRIVATE FUNCTIONS
        //////////////////////////////////

        private int getVertexCount(List<GameObject> list)
        {
            int vertexCount = 0;

            foreach (GameObject obj in list)
            {
                // Skips entries that compare to null, which includes destroyed Unity objects.
                if (obj == null)
                {
                    continue;
                }

                MeshFilter filter = obj.GetComponent<MeshFilter>();

                if (filter != null)
                {
                    // sharedMesh reads the asset without the per-object copy that .mesh would
                    // create.
                    Mesh mesh = filter.sharedMesh;

                    if (mesh != null)
                    {
                        // A mesh shared by several objects is counted once per object: 10 objects
                        // on a 500-vertex mesh give 5000.
                        vertexCount += mesh.vertexCount;
                    }
                }
            }

            return vertexCount;
        }

        private float getMeshMemory(List<GameObject> list)
        {
            float total = 0;
            // Tracks meshes already measured so a shared mesh counts once; Contains is a linear
            // search, so cost grows with the square of distinct meshes.
            List <Mesh> meshList = new List<Mesh>();

            foreach (GameObject obj in list)
            {
                // Every entry must be a live object with a MeshFilter; nulls are not skipped here.
                Mesh m = obj.GetComponent<MeshFilter>().sharedMesh;

                if (!meshList.Contains(m))
                {
                    meshList.Add(m);
                    total += Profiler.GetRuntimeMemorySize(m) / (1024f * 1024f);
                }
            }

            return total;
        }

        private float getMaterialMemory(List<GameObject> list)
        {
            float total = 0;
            // As with meshes, a material seen twice is measured once.
            List<Material> materialList = new List<Material>();

            foreach (GameObject obj in list)
            {
                Material m = obj.GetComponent<Renderer>().sharedMaterial;

                if (!materialList.Contains(m))
                {
                    materialList.Add(m);
                    total += Profiler.GetRuntimeMemorySize(m) / (1024f * 1024f);
                }
            }

            return total;
        }
    }
}
