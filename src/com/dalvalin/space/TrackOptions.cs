namespace com.dalvalin.space
{
    /// <summary>
    /// How ScrollTracking picks the current section: from each grid's size (the default) or from
    /// the header positions.
    /// </summary>
    public enum TrackOptions { IndexBasedOnGridSize, IndexBasedOnHeader }
}
