using System;
using UnityEngine;

namespace com.dalvalin.space
{
    /// <summary>
    /// AssetManager's cache entry for one texture: where it comes from, the texture once loaded,
    /// and who waits for it or still shows it. Entries with a referenceCount of 0 may be unloaded
    /// when texture memory runs over its limit.
    /// </summary>
    public class TextureWrapper
    {
        public string key;
        public DownloadType source;
        public bool isPending;
        public int referenceCount;

        /// <summary>
        /// Called once when the load finishes, with null if it failed.
        /// </summary>
        public Action<Texture> callback;

        /// <summary>
        /// Bytes the texture takes, counted as 4 per pixel; 0 while there is none.
        /// </summary>
        public int size;

        private Texture2D mTexture;

        public Texture2D texture
        {
            get { return mTexture; }
            set
            {
                mTexture = value;
                size = value != null ? value.width * value.height * 4 : 0;
            }
        }

        public TextureWrapper(string key, DownloadType source, Action<Texture> cb = null)
        {
            this.key = key;
            this.source = source;
            callback = cb;
        }
    }
}
