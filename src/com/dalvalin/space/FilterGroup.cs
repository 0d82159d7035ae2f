using System.Collections.Generic;

namespace com.dalvalin.space
{
    /// <summary>
    /// A kind of filter furniture can be searched by. Groups are compared by reference.
    /// </summary>
    public class FilterGroup
    {
        public string groupName;
        public bool showInFilterList;
        /// <summary>
        /// The values the group offers, from the game data.
        /// </summary>
        public List<FilterValue> values = new List<FilterValue>();
    }
}
