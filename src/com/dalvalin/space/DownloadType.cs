/*
 * Names where a texture comes from; ImageLoader loads WWW keys as File.
 */
namespace com.dalvalin.space
{
    public enum DownloadType { WWW, File, Resources, ServerRender }
}
