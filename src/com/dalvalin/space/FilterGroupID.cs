using System;

namespace com.dalvalin.space
{
    /// <summary>
    /// A group searched by a number, like a brand id. Its values are FilterValueID.
    /// </summary>
    public class FilterGroupID : FilterGroup
    {
        /// <summary>
        /// Returns true when the item matches the given key.
        /// </summary>
        public Func<long, FurnitureData, bool> ItemsMatch;
    }
}
