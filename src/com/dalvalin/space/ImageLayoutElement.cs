using UnityEngine;
using UnityEngine.UI;

namespace com.dalvalin.space
{
    /// <summary>
    /// Sizes a room image area. Room images show cropped to CanvasLayers.imageRatio of their
    /// height, and the LayoutElement's minimum height follows the area's width.
    /// </summary>
    [RequireComponent(typeof(LayoutElement))]
    public class ImageLayoutElement : MonoBehaviour
    {
        /// <summary>
        /// The height shown for an image of the given size; a 750 x 750 render shows 650 high.
        /// </summary>
        public float GetHeight(Vector2 size)
        {
            return size.y * CanvasLayers.imageRatio;
        }

        void OnRectTransformDimensionsChange()
        {
            float width = ((RectTransform)transform).rect.width;
            GetComponent<LayoutElement>().minHeight = GetHeight(new Vector2(width, width));
        }
    }
}
