/*
 * A FilterGroup whose match test for a string value and an item is a settable delegate.
 */
using System;
using UnityEngine;

namespace com.dalvalin.space
{
    public class FilterGroupString : FilterGroup
    {
        public Func <string, FurnitureData, bool> ItemsMatch;
    }
}
