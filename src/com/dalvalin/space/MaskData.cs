/*
 * Holds two shared filter groups, Category and Brand, both shown in the filter list, each matching
 * items with a RuleEvaluation comparison.
 */
namespace com.dalvalin.space
{
    public static class MaskData
    {
        /// <summary>
        /// The RuleEvaluation call takes the item first, then the group's mask.
        /// </summary>
        public static readonly FilterGroup Categories = new FilterGroupMask
        {
            groupName = "Category",
            showInFilterList = true,
            ItemsMatch = (mask, item) => RuleEvaluation.CompareCategory(item, mask)
        };

        public static readonly FilterGroup Brands = new FilterGroupID
        {
            groupName = "Brand",
            showInFilterList = true,
            ItemsMatch = (id, item) => RuleEvaluation.CompareBrand(item, id)
        };
    }
}
