namespace com.dalvalin.space
{
    /// <summary>
    /// One item texture packed in a uint: bits 0-13 the texture id, 14-23 the material id, 24-27
    /// the Type and 28-31 the source Size.
    /// </summary>
    public struct TextureData
    {
        /// <summary>
        /// Order matters: dif2 and later are always loaded at full size.
        /// </summary>
        public enum Type { diff, spec, norm, occl, emis, dif2, nor2 }

        /// <summary>
        /// Indexes Constants.ITEM_TEXTURE_SIZES.
        /// </summary>
        public enum Size { s32, s64, s128, s256, s512, s1024, s2048 }

        public int tex_id;
        public int mat_id;
        public Type type;
        public Size sourceTexSize;

        public uint Value
        {
            get { return (uint)tex_id | (uint)mat_id << 14 | (uint)type << 24 | (uint)sourceTexSize << 28; }
            set
            {
                tex_id = (int)(value & 0x3FFF);
                mat_id = (int)(value >> 14 & 0x3FF);
                type = (Type)(value >> 24 & 0xF);
                sourceTexSize = (Size)(value >> 28);
            }
        }
    }
}
