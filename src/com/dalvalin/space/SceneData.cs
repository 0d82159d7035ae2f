using System.Collections.Generic;
using UnityEngine;

namespace com.dalvalin.space
{
    /// <summary>
    /// What loading a level put in the world.
    /// </summary>
    public class SceneData
    {
        public bool success;
        public List<ObjectSpawnerBehavior> spawners;
        public List<Light> lights;
        /// <summary>
        /// The material of the shadow-catching geometry, which shows the background through it.
        /// </summary>
        public Material TransparentMaterial;

        public void SetBGTexture(Texture2D texture)
        {
            TransparentMaterial.SetTexture("_BackgroundGrab", texture);
        }
    }
}
