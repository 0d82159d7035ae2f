using System;
using System.Linq;

namespace com.dalvalin.space
{
    public static class RoomUtilities
    {
        public static ObjectSpawnerBehavior FindFreeSpawner(RoomData roomData, Func<ObjectSpawnerBehavior, bool> match)
        {
            return roomData.FindFreeSpawner(spawner => match(spawner));
        }

        /// <summary>
        /// The oldest preview spawner that the match accepts.
        /// </summary>
        public static ObjectSpawnerBehavior FindPreviewSpawner(RoomData roomData, Func<ObjectSpawnerBehavior, bool> match)
        {
            return roomData.previewSpawners.FirstOrDefault(match);
        }

        /// <summary>
        /// How many spawners show the piece, placed or borrowed; previews are not counted.
        /// </summary>
        public static int GetCount(RoomData roomData, int itemId)
        {
            return roomData.Spawners.Count(spawner => spawner.HasObject && spawner.FurnitureData.id == itemId && !roomData.previewSpawners.Contains(spawner));
        }

        public static int GetBorrowCount(RoomData roomData, int itemId)
        {
            return roomData.GetBorrowedItems.Count(borrow => borrow.itemId == itemId);
        }

        /// <summary>
        /// Whether a required spawner shows a piece that is not bought yet.
        /// </summary>
        public static bool ContainsUnpurchased(RoomData roomData)
        {
            return roomData.previewSpawners.Any(spawner => spawner.IsRequired);
        }

        public static bool ContainsOptionalUnpurchased(RoomData roomData)
        {
            return roomData.previewSpawners.Any(spawner => !spawner.IsRequired);
        }

        /// <summary>
        /// Whether an enabled required spawner has no placed piece; a preview does not count.
        /// </summary>
        public static bool IsMissingItems(RoomData roomData)
        {
            return roomData.Items.Any(pair => !pair.Key.IsDisabled && pair.Key.IsRequired && pair.Value == null);
        }
    }
}
