using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace com.dalvalin.space
{
    /// <summary>
    /// The game data's furniture as FurnitureData, and the filter groups it is searched by. Each
    /// category, color, material, pattern and style has the mask bit 1 &lt;&lt; (id - 1), and its
    /// inclusive mask adds the bits of every value below it (naming it as parent, or naming such a
    /// value). A piece carries the bit of its group's category and the bits of the colors,
    /// materials, patterns and styles it names. Icons come from the table Tables/IconData.
    /// </summary>
    public class ItemManager : MonoBehaviour
    {
        public static ItemManager Instance;

        /// <summary>
        /// The enabled pieces whose store date has come.
        /// </summary>
        public static List<FurnitureData> availableItems = new List<FurnitureData>();

        private static readonly Dictionary<int, FurnitureData> sItems = new Dictionary<int, FurnitureData>();

        private static readonly List<FilterGroup> sFilterGroups = new List<FilterGroup>
        {
            MaskData.Categories,
            MaskData.Brands,
            new FilterGroupMask { groupName = "Color", showInFilterList = true, ItemsMatch = (mask, item) => RuleEvaluation.CompareColor(item, mask) },
            new FilterGroupMask { groupName = "Material", showInFilterList = true, ItemsMatch = (mask, item) => RuleEvaluation.CompareMaterial(item, mask) },
            new FilterGroupMask { groupName = "Pattern", showInFilterList = true, ItemsMatch = (mask, item) => RuleEvaluation.ComparePattern(item, mask) },
            new FilterGroupMask { groupName = "Style", showInFilterList = true, ItemsMatch = (mask, item) => RuleEvaluation.CompareStyle(item, mask) },
            new FilterGroupID { groupName = "ItemID", ItemsMatch = (id, item) => RuleEvaluation.CompareItemID(item, id) },
            new FilterGroupID { groupName = "GroupID", ItemsMatch = (id, item) => RuleEvaluation.CompareGroupID(item, id) },
            new FilterGroupVector3 { groupName = "FitsInsideBoundingBox", ItemsMatch = Fits },
            // Owned pieces pass whatever their size; a piece to buy has to fit.
            new FilterGroupVector3 { groupName = "FitsInsideBoundingBoxAndUnowned", ItemsMatch = (box, item) => UserManager.ItemIsOwned(item) || Fits(box, item) }
        };

        public bool usingDemoData;

        private Dictionary<string, IconData> mIcons;

        public static IEnumerable<FilterGroup> SearchTerms
        {
            get { return sFilterGroups; }
        }

        private void Awake()
        {
            Instance = this;
            GameDataBlob data = Engine.GameData;
            mIcons = CSVParser.LoadDefinitions<IconData>("Tables/IconData");

            MaskData.Brands.values = new List<FilterValue>(data.brands);
            SetMaskValues(MaskData.Categories, new List<FilterValue>(data.item_categories));
            Dictionary<string, long> colors = SetMaskValues(GetFilterGroup("Color"), data.colors);
            Dictionary<string, long> materials = SetMaskValues(GetFilterGroup("Material"), data.materials);
            Dictionary<string, long> patterns = SetMaskValues(GetFilterGroup("Pattern"), data.patterns);
            Dictionary<string, long> styles = SetMaskValues(GetFilterGroup("Style"), data.styles);

            sItems.Clear();
            availableItems = new List<FurnitureData>();
            foreach (ItemData item in data.items)
            {
                FurnitureData furniture = new FurnitureData(item);
                ItemCategory category;
                if (data.itemCategoryDict.TryGetValue(furniture.category, out category))
                {
                    furniture.categoryMask = category.mask;
                }
                furniture.colorMask = GetMask(colors, item.colors);
                furniture.materialMask = GetMask(materials, item.materials);
                furniture.patternMask = GetMask(patterns, item.patterns);
                furniture.styleMask = GetMask(styles, item.styles);

                Vector3 size;
                if (data.collisionBoxes.TryGetValue(item.id, out size))
                {
                    furniture.bounds = size;
                }
                if (data.collisionSurfaces.TryGetValue(item.id, out size))
                {
                    furniture.SetCollisionSurface(size);
                }

                sItems[item.id] = furniture;
                if (item.enabled_b && furniture.StartInStore())
                {
                    availableItems.Add(furniture);
                }
            }
        }

        private void OnDestroy()
        {
            Instance = null;
        }

        /// <summary>
        /// Gives the group its values and each value its masks. Returns the values' own masks by
        /// name.
        /// </summary>
        private static Dictionary<string, long> SetMaskValues(FilterGroup group, List<FilterValue> values)
        {
            group.values = values;
            List<FilterValueMask> masks = values.Cast<FilterValueMask>().ToList();
            foreach (FilterValueMask value in masks)
            {
                value.mask = 1L << (value.id - 1);
                value.inclusiveMask = value.mask;
            }

            Dictionary<string, long> byName = new Dictionary<string, long>();
            foreach (FilterValueMask value in masks)
            {
                byName[value.name] = value.mask;
                for (FilterValueMask parent = masks.Find(p => p.name == value.parent); parent != null; parent = masks.Find(p => p.name == parent.parent))
                {
                    parent.inclusiveMask |= value.mask;
                }
            }
            return byName;
        }

        private static long GetMask(Dictionary<string, long> masks, string[] names)
        {
            long mask = 0;
            if (names != null)
            {
                foreach (string name in names)
                {
                    long bit;
                    masks.TryGetValue(name, out bit);
                    mask |= bit;
                }
            }
            return mask;
        }

        private static bool Fits(Vector3 box, FurnitureData item)
        {
            return item.bounds.x <= box.x && item.bounds.y <= box.y && item.bounds.z <= box.z;
        }

        public static FurnitureData GetByItemID(int id)
        {
            FurnitureData furniture;
            sItems.TryGetValue(id, out furniture);
            return furniture;
        }

        public static FilterGroup GetFilterGroup(string groupName)
        {
            return sFilterGroups.Find(group => group.groupName == groupName);
        }

        public static List<FilterValue> GetAllValidSearchTerms(FilterGroup group)
        {
            return new List<FilterValue>(group.values);
        }

        /// <summary>
        /// The group's value with this mask (its own or inclusive) or id, or null.
        /// </summary>
        public static FilterValue GetFilterForKey(FilterGroup group, long key)
        {
            return group.values.Find(value => value is FilterValueMask
                ? (value as FilterValueMask).mask == key || (value as FilterValueMask).inclusiveMask == key
                : (value as FilterValueID).id == key);
        }

        public static List<FurnitureData> GetMatchingValueList(FilterGroup group, long id, bool invert, List<FurnitureData> items)
        {
            FilterGroupID idGroup = (FilterGroupID)group;
            return items.FindAll(item => idGroup.ItemsMatch(id, item) != invert);
        }

        public static List<FurnitureData> GetMatchingValueList(FilterGroup group, Vector3 box, bool invert, List<FurnitureData> items)
        {
            FilterGroupVector3 boxGroup = (FilterGroupVector3)group;
            return items.FindAll(item => boxGroup.ItemsMatch(box, item) != invert);
        }

        public static int GetMatchingValueCount(FilterGroup group, long id)
        {
            return GetMatchingValueList(group, id, false, availableItems).Count;
        }

        public static bool CompareCategory(long mask1, long mask2)
        {
            return (mask1 & mask2) != 0;
        }

        /// <summary>
        /// A spawner's type names one category, or several separated by commas. Each brings its
        /// inclusive mask.
        /// </summary>
        public static long GetCategoryMask(string type)
        {
            long mask = 0;
            foreach (string name in type.Split(','))
            {
                ItemCategory category;
                if (Engine.GameData.itemCategoryDict.TryGetValue(name.Trim(), out category))
                {
                    mask |= category.inclusiveMask;
                }
            }
            return mask;
        }

        public static bool IsCategoryRequired(long mask)
        {
            return Engine.GameData.item_categories.Exists(category => category.isRequired && (category.mask & mask) != 0);
        }

        /// <summary>
        /// Whether a category in the mask is restrictable: requirements and the filters other than
        /// category apply to it.
        /// </summary>
        public bool isValidForRequirements(long mask)
        {
            return Engine.GameData.item_categories.Exists(category => category.restrictable && (category.mask & mask) != 0);
        }

        public IconData GetIcon(string iconName)
        {
            IconData icon;
            mIcons.TryGetValue(iconName, out icon);
            return icon;
        }

        /// <summary>
        /// Loads the new-user pieces while the tutorial challenge loads. They wait among the cache's
        /// unused entries, so the tutorial room fills at once.
        /// </summary>
        public void DownloadTutorialItems(GameObject level)
        {
            foreach (FurnitureData item in availableItems.FindAll(item => item.contentType == FurnitureData.ContentType.NUF))
            {
                AssetManager.LoadItem<GameObject>(item.id, (obj) =>
                {
                    if (obj != null)
                    {
                        Engine.world.Cache.CacheFurniture(item, obj);
                        Engine.world.Cache.UnloadFurniture(item);
                    }
                });
            }
        }
    }
}
