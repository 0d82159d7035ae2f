// Stand-in for Unity's Standard Assets image effect Bloom: holds its values; nothing is rendered.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class Bloom : MonoBehaviour
    {
        public float bloomIntensity;
    }
}
