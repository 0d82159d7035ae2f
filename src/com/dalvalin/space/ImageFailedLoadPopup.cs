/*
 * Shown when an image fails to load. It darkens the image loader's preload block while visible,
 * restores the lighter tint when hidden, and refreshes the loader's cache once dismissal ends.
 */
using UnityEngine;
using UnityEngine.UI;

namespace com.dalvalin.space
{
    public class ImageFailedLoadPopup : EmbeddedPopup
    {
        public ImageLoader imageLoader;
        public override void SetData(object o)
        {
            
        }

        public override object GetData()
        {
            return null;
        }

        public override void Awake()
        {
            base.Awake();
            // Sets the light tint at startup so the block has its hidden-state colour before any
            // OnDisable.
            SafeSet.SetColor(imageLoader.preloadImageBlock, new Color(1,1,1,0.6f));
        }

        void OnEnable()
        {
            if (imageLoader != null)
            {
                SafeSet.SetColor(imageLoader.preloadImageBlock, new Color(0, 0, 0, 0.6f));
            }
        }

        void OnDisable()
        {
            if (imageLoader != null)
            {
                SafeSet.SetColor(imageLoader.preloadImageBlock, new Color(1, 1, 1, 0.6f));
            }
        }

        public override void OnDismissEnded()
        {
            base.OnDismissEnded();
            imageLoader.RefreshCache();
        }
    }
}
