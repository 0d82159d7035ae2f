/*
 * Two named operations with no explicit values, so DisableBloom is 0 and ForceFixMaterial is 1.
 */
namespace com.dalvalin.space
{
    public enum ConfigOperation { DisableBloom, ForceFixMaterial }
}
