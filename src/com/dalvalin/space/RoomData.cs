using System;
using System.Collections.Generic;
using System.Linq;

namespace com.dalvalin.space
{
    /// <summary>
    /// The player's design of a loaded room. Items holds every spawner the player fills, with the
    /// furniture placed there: owned or borrowed, or null when empty or only previewed. An unowned
    /// piece is previewed: it shows in its spawner but is not placed until bought.
    /// </summary>
    public class RoomData
    {
        public event Action OnDataChanged;

        private readonly List<ObjectSpawnerBehavior> mSpawners;
        private readonly Dictionary<ObjectSpawnerBehavior, FurnitureData> mItems = new Dictionary<ObjectSpawnerBehavior, FurnitureData>();
        /// <summary>
        /// Oldest preview first.
        /// </summary>
        private readonly List<ObjectSpawnerBehavior> mPreviewSpawners = new List<ObjectSpawnerBehavior>();
        private readonly Dictionary<ObjectSpawnerBehavior, BorrowData> mBorrows = new Dictionary<ObjectSpawnerBehavior, BorrowData>();

        /// <summary>
        /// Spawners the level fills by itself are part of the room, not of the design.
        /// </summary>
        public RoomData(SceneData sceneData)
        {
            mSpawners = sceneData.spawners.FindAll(spawner => !spawner.AutoLoaded);
            foreach (ObjectSpawnerBehavior spawner in mSpawners)
            {
                mItems.Add(spawner, null);
            }
        }

        public Dictionary<ObjectSpawnerBehavior, FurnitureData> Items { get { return mItems; } }
        public List<ObjectSpawnerBehavior> Spawners { get { return mSpawners; } }
        public ICollection<ObjectSpawnerBehavior> previewSpawners { get { return mPreviewSpawners; } }
        public List<BorrowData> GetBorrowedItems { get { return mBorrows.Values.ToList(); } }

        public int FurntitureCount { get { return mItems.Values.Count(item => item != null); } }
        public bool IsEmpty { get { return !mSpawners.Any(spawner => spawner.HasObject); } }
        public bool InProgress { get { return !IsEmpty; } }

        /// <summary>
        /// Every enabled required spawner shows furniture, placed or previewed.
        /// </summary>
        public bool IsFull { get { return mSpawners.All(spawner => spawner.IsDisabled || !spawner.IsRequired || spawner.HasObject); } }

        /// <summary>
        /// Every enabled spawner shows furniture.
        /// </summary>
        public bool IsComplete { get { return mSpawners.All(spawner => spawner.IsDisabled || spawner.HasObject); } }

        public void SetItem(ObjectSpawnerBehavior spawner, FurnitureData furnitureData)
        {
            Place(spawner, furnitureData);
            RaiseOnDataChanged();
        }

        public void ClearItem(ObjectSpawnerBehavior spawner)
        {
            SetItem(spawner, null);
        }

        public void ClearItems(List<ObjectSpawnerBehavior> spawners)
        {
            if (spawners.Count == 0) return;
            foreach (ObjectSpawnerBehavior spawner in spawners)
            {
                Place(spawner, null);
            }
            RaiseOnDataChanged();
        }

        public void Clear()
        {
            ClearItems(mSpawners);
        }

        public void ClearAnyBorrowedItems()
        {
            ClearItems(mBorrows.Keys.ToList());
        }

        /// <summary>
        /// Empties disabled spawners and spawners stacked on an empty one.
        /// </summary>
        public void RemoveAnyItemsInInvalidSpawners()
        {
            ClearItems(mSpawners.FindAll(spawner => spawner.HasObject
                && (spawner.IsDisabled || (spawner.baseSpawner != null && !spawner.baseSpawner.HasObject))));
        }

        /// <summary>
        /// The first enabled empty spawner that the match accepts, leaving out spawners stacked on
        /// an empty one.
        /// </summary>
        public ObjectSpawnerBehavior FindFreeSpawner(Predicate<ObjectSpawnerBehavior> match)
        {
            return mSpawners.Find(spawner => !spawner.IsDisabled && !spawner.HasObject
                && (spawner.baseSpawner == null || spawner.baseSpawner.HasObject) && match(spawner));
        }

        /// <summary>
        /// Fills every enabled spawner with a random piece of its category that fits it.
        /// </summary>
        public void Shuffle()
        {
            FilterGroupVector3 fits = (FilterGroupVector3)ItemManager.GetFilterGroup("FitsInsideBoundingBox");
            foreach (ObjectSpawnerBehavior spawner in mSpawners.FindAll(spawner => !spawner.IsDisabled))
            {
                UnityEngine.Vector3 box = UnityEngine.Vector3.Scale(spawner.Spawnersize, spawner.SizeConstraint);
                List<FurnitureData> candidates = ItemManager.availableItems.FindAll(item =>
                    ItemManager.CompareCategory(item.categoryMask, spawner.category) && fits.ItemsMatch(box, item));
                if (candidates.Count > 0)
                {
                    Place(spawner, candidates[UnityEngine.Random.Range(0, candidates.Count)]);
                }
            }
            RaiseOnDataChanged();
        }

        /// <summary>
        /// Shows an unowned piece in the spawner. With ChallengeManager's limit on, the oldest
        /// other preview makes way once the limit is reached, and with registerWithUndo an undo
        /// step can bring it back.
        /// </summary>
        public void PreviewItem(ObjectSpawnerBehavior spawner, FurnitureData furnitureData, bool registerWithUndo)
        {
            if (furnitureData == null)
            {
                ClearItem(spawner);
                return;
            }

            ChallengeManager challengeManager = ChallengeManager.Instance;
            List<ObjectSpawnerBehavior> others = mPreviewSpawners.FindAll(other => other != spawner);
            if (challengeManager.limitPreviews && others.Count >= challengeManager.maxPreviews)
            {
                ObjectSpawnerBehavior oldest = others[0];
                if (registerWithUndo)
                {
                    challengeManager.undoService.RegisterEvent(new UndoService.SelectionEvent()
                    {
                        Spawner = oldest,
                        Item = oldest.FurnitureData,
                        SpecialHandling = UndoService.Handling.RestorePreviewItem
                    });
                }
                Place(oldest, null);
            }

            RestoreRemovedPreviewItem(spawner, furnitureData);
        }

        public void RestoreRemovedPreviewItem(ObjectSpawnerBehavior spawner, FurnitureData furnitureData)
        {
            Place(spawner, furnitureData, true);
            RaiseOnDataChanged();
        }

        public FurnitureData GetPreview(ObjectSpawnerBehavior spawner)
        {
            return mPreviewSpawners.Contains(spawner) ? spawner.FurnitureData : null;
        }

        /// <summary>
        /// The previewed piece was bought, so it becomes placed.
        /// </summary>
        public void ConfirmPreview(ObjectSpawnerBehavior spawner, FurnitureData furnitureData)
        {
            if (GetPreview(spawner) != furnitureData)
            {
                return;
            }

            mPreviewSpawners.Remove(spawner);
            mItems[spawner] = furnitureData;
            spawner.RaiseOnFurniturePurchased();
            RaiseOnDataChanged();
        }

        /// <summary>
        /// Places a friend's piece. Null empties the spawner.
        /// </summary>
        public void BorrowItem(ObjectSpawnerBehavior spawner, FurnitureData furnitureData, UserData friend)
        {
            Place(spawner, furnitureData);
            if (furnitureData != null)
            {
                mBorrows[spawner] = new BorrowData { userId = friend.user_id, itemId = furnitureData.id };
            }
            RaiseOnDataChanged();
        }

        public BorrowData GetBorrowData(ObjectSpawnerBehavior spawner)
        {
            BorrowData borrowData = null;
            if (spawner != null)
            {
                mBorrows.TryGetValue(spawner, out borrowData);
            }
            return borrowData;
        }

        public bool IsBorrowItem(ObjectSpawnerBehavior spawner)
        {
            return GetBorrowData(spawner) != null;
        }

        /// <summary>
        /// A preview goes last in the preview order and leaves the spawner without a placed item.
        /// </summary>
        private void Place(ObjectSpawnerBehavior spawner, FurnitureData furnitureData, bool preview = false)
        {
            mPreviewSpawners.Remove(spawner);
            mBorrows.Remove(spawner);
            if (preview)
            {
                mPreviewSpawners.Add(spawner);
            }
            mItems[spawner] = preview ? null : furnitureData;
            spawner.queueObjectSpawn(furnitureData);
        }

        private void RaiseOnDataChanged()
        {
            if (OnDataChanged != null)
            {
                OnDataChanged();
            }
        }
    }
}
