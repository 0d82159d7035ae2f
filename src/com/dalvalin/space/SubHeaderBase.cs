using UnityEngine;
using UnityEngine.UI;

namespace com.dalvalin.space
{
    /// <summary>
    /// Base of the sub-headers that SubHeaderController shows under the header for a screen.
    /// </summary>
    public abstract class SubHeaderBase : MonoBehaviour
    {
        public Text instructionsLabel;
    }
}
