/*
 * Keeps the current room's objects and the prefabs loaded for it. LoadLevel has a fresh
 * LevelLoader build the room, copies its spawners, lights and transparent material into a new
 * SceneData, and sets isActive from the load's success. Objects join the list only through
 * addGameObject. UnloadLevel, which Deinit also runs, destroys them and clears the level state.
 * The type queries filter that list and skip entries Unity reports as destroyed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace com.dalvalin.space
{
    /// <summary>
    /// Holds the objects of the loaded room, which LevelLoader builds, and the cache of loaded
    /// furniture.
    /// </summary>
    public class WorldManager : BaseManager
    {
        public readonly GameCache Cache = new GameCache();

        private readonly List<GameObject> mObjects = new List<GameObject>();
        /// <summary>
        /// Keyed by resPath + prefabName. UnloadLevel leaves it alone, so cached prefabs outlive a
        /// level.
        /// </summary>
        private readonly Dictionary<string, GameObject> mPrefabs = new Dictionary<string, GameObject>();

        public SceneData SceneData { get; private set; }
        public LevelObject currentLevel { get; private set; }

        /// <summary>
        /// True while a level is loaded.
        /// </summary>
        public bool isActive { get; private set; }

        public override void Deinit()
        {
            UnloadLevel();
            base.Deinit();
        }

        public SceneData LoadLevel(LevelObject level)
        {
            LevelLoader loader = new LevelLoader();
            currentLevel = level;
            SceneData = new SceneData();
            // isActive copies this flag. After a failed load, SceneData is still returned and
            // kept, but the world reads as inactive.
            SceneData.success = loader.LoadLevel(level);
            SceneData.spawners = loader.mSpawners;
            // The loader holds light objects. An object without a Light component gives a null
            // entry here.
            SceneData.lights = loader.mLights.ConvertAll(light => light.GetComponent<Light>());
            SceneData.TransparentMaterial = loader.mTransparent;
            isActive = SceneData.success;
            return SceneData;
        }

        public void UnloadLevel()
        {
            foreach (GameObject obj in mObjects)
            {
                // Destroy takes effect at the end of the frame. Clearing the list right away stops
                // later queries from seeing these objects.
                UnityEngine.Object.Destroy(obj);
            }
            mObjects.Clear();
            SceneData = null;
            currentLevel = null;
            isActive = false;
        }

        public void addGameObject(GameObject obj)
        {
            mObjects.Add(obj);
        }

        /// <summary>
        /// Instantiates the prefab resPath + prefabName. With cachePrefab, the prefab is loaded
        /// once and kept for later calls.
        /// </summary>
        public GameObject createPrefab(string prefabName, Vector3 position, Quaternion rotation, bool cachePrefab, Vector3 scale, string resPath)
        {
            GameObject prefab;
            if (!mPrefabs.TryGetValue(resPath + prefabName, out prefab))
            {
                prefab = Resources.Load<GameObject>(resPath + prefabName);
                // Without cachePrefab, each call that finds no cached entry loads the prefab from
                // Resources again.
                if (cachePrefab)
                {
                    mPrefabs[resPath + prefabName] = prefab;
                }
            }
            return Util.Instantiate(prefab, position, rotation, scale);
        }

        public int getObjectCount()
        {
            return mObjects.Count;
        }

        public int getTypeObjectCount(Type type)
        {
            // Uses the same filter as GetObjectsOfType, so destroyed entries are left out here,
            // while getObjectCount counts them.
            return GetObjectsOfType(type).Count;
        }

        /// <summary>
        /// The world's objects that carry a component of the type.
        /// </summary>
        public List<GameObject> GetObjectsOfType(Type type)
        {
            return mObjects.FindAll(obj => obj != null && obj.GetComponent(type) != null);
        }

        public List<GameObject> getIntersectionOfTypeLists(Type type1, Type type2)
        {
            return mObjects.FindAll(obj => obj != null && obj.GetComponent(type1) != null && obj.GetComponent(type2) != null);
        }

        public List<GameObject> getListOfAllObjects()
        {
            // A copy, so callers may change it without altering the world's list.
            return new List<GameObject>(mObjects);
        }
    }
}
