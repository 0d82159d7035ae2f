using UnityEngine;

namespace com.dalvalin.space
{
    /// <summary>
    /// A room as loaded from its bundles: the level data LevelLoader reads, the light probe data,
    /// the shadow-catching geometry and the background and environment maps.
    /// </summary>
    public class LevelObject : ScriptableObject
    {
        public TextAsset levelData;
        public TextAsset shData;
        public GameObject[] geometry;
        public Texture background;
        public Cubemap cubemap;
        public Cubemap reflectionMap;
    }
}
