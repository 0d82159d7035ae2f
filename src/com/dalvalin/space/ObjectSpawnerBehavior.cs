using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace com.dalvalin.space
{
    /// <summary>
    /// One furniture slot of a room: a box LevelLoader places from the level data. The furniture
    /// it is given spawns with its bottom on the bottom of the box, at once when GameCache holds
    /// it, otherwise once AssetManager has loaded it. Spawners stacked on it or aligned to it
    /// follow the size of that furniture.
    /// </summary>
    public class ObjectSpawnerBehavior : MonoBehaviour
    {
        private const float RUG_HEIGHT = 0.02f;

        public event Action OnSpawnerMoved;
        public event Action OnObjectChanged;
        public event Action OnFurnitureSpawned;
        public event Action OnFurniturePurchased;

        public long category;
        public string categoriesString;
        public string categoryName;
        public string iconName;
        public string GroupName = string.Empty;
        public bool castShadows = true;

        public DecorIcon decorIcon;
        public ObjectSpawnerBehavior baseSpawner;
        public ObjectSpawnerBehavior stackSpawner;
        /// <summary>
        /// The spawners stacked on this one or aligned to it.
        /// </summary>
        public List<ObjectSpawnerBehavior> children = new List<ObjectSpawnerBehavior>();

        private FurnitureData mFurnitureData;
        private GameObject mSpawnedObject;

        public bool IsRequired { get; set; }
        public bool IsDisabled { get; set; }
        public bool AutoLoaded { get; set; }

        public Vector3 Spawnersize { get { return transform.lossyScale; } }
        /// <summary>
        /// 1 on each axis the furniture must fit, infinity on the free ones.
        /// </summary>
        public Vector3 SizeConstraint { get; set; }
        public Vector3 btnAttachmentPoint { get; private set; }

        public FurnitureData FurnitureData { get { return mFurnitureData; } }
        public GameObject SpawnedObject { get { return mSpawnedObject; } }
        public bool HasObject { get { return mFurnitureData != null; } }
        public bool HasSpawnedObject { get { return mSpawnedObject != null; } }
        public bool IsLoading { get { return HasObject && !HasSpawnedObject; } }
        public bool IsVisible { get { return gameObject.activeInHierarchy; } }
        public IconData Icon { get { return ItemManager.Instance.GetIcon(iconName); } }

        /// <summary>
        /// The size of the spawned furniture, or of the box while nothing is spawned.
        /// </summary>
        internal Vector3 OccupiedSize { get { return mSpawnedObject != null ? mFurnitureData.bounds : Spawnersize; } }

        public void SetButtonAttachPosition(Vector3 position)
        {
            btnAttachmentPoint = position;
        }

        /// <summary>
        /// A rug spawner that comes flat from the level data gets a rug's thickness above its
        /// bottom, so the rug spawned in it is not flattened.
        /// </summary>
        public void CheckRugSpawnerSize(float x, float y, float z)
        {
            if (y <= 0f && Array.IndexOf(FurnitureData.SpecialCategory, categoriesString) >= 0)
            {
                transform.localScale = new Vector3(x, RUG_HEIGHT, z);
                transform.position += transform.up * (RUG_HEIGHT / 2);
            }
        }

        /// <summary>
        /// Whether furniture here counts towards the challenge's requirements.
        /// </summary>
        public bool IsValidForRules()
        {
            return ItemManager.Instance.isValidForRequirements(category);
        }

        /// <summary>
        /// The level leaves a spawner enabled and required as its category is.
        /// </summary>
        public bool IsTheSameAsOriginal(SpawnerToolData spawnerToolData)
        {
            return !spawnerToolData.isDisabled && spawnerToolData.isRequired == ItemManager.IsCategoryRequired(category);
        }

        /// <summary>
        /// Puts the furniture in the spawner, or empties it for null. A load that a later call
        /// overtakes only fills the cache.
        /// </summary>
        public void queueObjectSpawn(FurnitureData furnitureData)
        {
            if (furnitureData != mFurnitureData)
            {
                if (mSpawnedObject != null)
                {
                    Destroy(mSpawnedObject);
                    mSpawnedObject = null;
                    Engine.world.Cache.UnloadFurniture(mFurnitureData);
                    RealignChildren();
                }

                mFurnitureData = furnitureData;
                if (furnitureData != null)
                {
                    GameObject cached = Engine.world.Cache.GetCachedFurnitureObject(furnitureData);
                    if (cached != null)
                    {
                        Spawn(cached);
                    }
                    else
                    {
                        AssetManager.LoadItem<GameObject>(furnitureData.id, (obj) => OnFurnitureLoaded(furnitureData, obj));
                    }
                }
            }
            RaiseOnObjectChanged();
        }

        private void OnFurnitureLoaded(FurnitureData furnitureData, GameObject obj)
        {
            GameCache cache = Engine.world.Cache;
            if (obj == null)
            {
                if (this != null && furnitureData == mFurnitureData)
                {
                    ChallengeManager.Instance.HandleSpawnerError(this, furnitureData);
                }
                return;
            }

            // When another spawner's load of the same furniture came first, this load's hold on
            // the bundle is not needed.
            GameObject cached = cache.GetCachedFurnitureObject(furnitureData);
            if (cached != null)
            {
                cache.DeleteAssetBundle(furnitureData);
                obj = cached;
            }

            if (this == null || furnitureData != mFurnitureData || mSpawnedObject != null)
            {
                cache.CacheFurniture(furnitureData, obj);
                cache.UnloadFurniture(furnitureData);
                return;
            }
            Spawn(obj);
            RaiseOnObjectChanged();
        }

        private void Spawn(GameObject prefab)
        {
            Engine.world.Cache.CacheFurniture(mFurnitureData, prefab);
            mSpawnedObject = Instantiate(prefab, transform.position - transform.up * (Spawnersize.y / 2), transform.rotation);
            mSpawnedObject.transform.SetParent(transform, true);
            AssetManager.FixMaterial(mSpawnedObject);
            foreach (MeshRenderer meshRenderer in mSpawnedObject.GetComponentsInChildren<MeshRenderer>())
            {
                meshRenderer.shadowCastingMode = castShadows ? ShadowCastingMode.On : ShadowCastingMode.Off;
            }

            RealignChildren();
            if (OnFurnitureSpawned != null)
            {
                OnFurnitureSpawned();
            }
        }

        private void RealignChildren()
        {
            foreach (ObjectSpawnerBehavior child in children)
            {
                child.Realign();
            }
        }

        private void Realign()
        {
            Vector3 position = GetComponent<SpawnerAlignment>().GetAlignedPosition(this);
            if (position == transform.position)
            {
                return;
            }

            transform.position = position;
            if (OnSpawnerMoved != null)
            {
                OnSpawnerMoved();
            }
            RealignChildren();
        }

        private void RaiseOnObjectChanged()
        {
            if (OnObjectChanged != null)
            {
                OnObjectChanged();
            }
        }

        /// <summary>
        /// The previewed furniture here was bought.
        /// </summary>
        internal void RaiseOnFurniturePurchased()
        {
            if (OnFurniturePurchased != null)
            {
                OnFurniturePurchased();
            }
            RaiseOnObjectChanged();
        }
    }
}
