namespace com.dalvalin.space
{
    /// <summary>
    /// Registered with LoadingManager, which waits until IsLoaded is true.
    /// </summary>
    public interface ILoadable
    {
        bool IsLoaded { get; }
    }
}
