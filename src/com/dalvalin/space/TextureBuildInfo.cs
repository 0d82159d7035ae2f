namespace com.dalvalin.space
{
    public static class TextureBuildInfo
    {
        /// <summary>
        /// Shader texture properties by the index an item's texture map names, in the order of
        /// TextureData.Type: diff, spec, norm, occl, emis, dif2, nor2.
        /// </summary>
        public static readonly string[] propertyNames = { "_MainTex", "_SpecGlossMap", "_BumpMap", "_OcclusionMap", "_EmissionMap", "_DetailAlbedoMap", "_DetailNormalMap" };
    }
}
