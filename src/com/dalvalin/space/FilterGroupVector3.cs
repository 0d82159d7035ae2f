using System;
using UnityEngine;

namespace com.dalvalin.space
{
    public class FilterGroupVector3 : FilterGroup
    {
        /// <summary>
        /// Returns true when the item matches the given box.
        /// </summary>
        public Func<Vector3, FurnitureData, bool> ItemsMatch;
    }
}
