using UnityEngine;

namespace com.dalvalin.space
{
    /// <summary>
    /// A downloaded bundle and the number of loads that still use it.
    /// </summary>
    public class LoadedAssetBundle
    {
        public AssetBundle m_AssetBundle;
        public int m_ReferencedCount;

        public LoadedAssetBundle(AssetBundle assetBundle)
        {
            m_AssetBundle = assetBundle;
        }
    }
}
