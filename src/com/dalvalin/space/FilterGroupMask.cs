namespace com.dalvalin.space
{
    /// <summary>
    /// A group searched by a bit mask: an item matches when it shares a bit with the mask. Its
    /// values are FilterValueMask.
    /// </summary>
    public class FilterGroupMask : FilterGroupID
    {
    }
}
