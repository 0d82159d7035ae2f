using System;
using UnityEngine;
using UnityEngine.UI;

namespace com.dalvalin.space
{
    /// <summary>
    /// Shows a texture that AssetManager loads into its RawImage. While it loads, the default
    /// image, the preload block and the spinner show; the texture then fades in over
    /// mFadeDuration. A failed load keeps the block and shows failedLoadPopup, whose dismissal
    /// calls RefreshCache. The loader holds a reference on its wrapper until it is cleared or
    /// destroyed, so a shown texture is not unloaded.
    /// </summary>
    public class ImageLoader : MonoBehaviour
    {
        public RawImage image;
        public Texture defaultImage;
        public Graphic preloadImageBlock;
        public GameObject spinner;
        public ImageFailedLoadPopup failedLoadPopup;
        public float mFadeDuration = 0.3f;

        public TextureWrapper textureWrapper;

        /// <summary>
        /// Raised when a load finishes, with the texture or, if it failed, the default image shown.
        /// </summary>
        public event Action OnImageChanged;

        private Material mSaturationMaterial;

        void OnDestroy()
        {
            Release();
            Destroy(mSaturationMaterial);
        }

        public void SetData(string url, DownloadType type)
        {
            Clear();
            if (url == null) return;
            // Asset server keys are kept as local files, which AssetManager loads as File.
            textureWrapper = AssetManager.GetTexture(url, type == DownloadType.WWW ? DownloadType.File : type);
            textureWrapper.referenceCount++;

            if (textureWrapper.texture != null)
            {
                Show(textureWrapper.texture);
                return;
            }

            SetLoading();
            textureWrapper.callback += OnTextureLoaded;
            AssetManager.CheckCacheAndLoad(textureWrapper);
        }

        public void SetLoading()
        {
            SafeSet.SafeSetActive(preloadImageBlock, true);
            SafeSet.SafeSetActive(spinner, true);
        }

        /// <summary>
        /// Lets go of the texture and shows the default image.
        /// </summary>
        public void Clear()
        {
            Release();
            image.texture = defaultImage;
            SafeSet.SafeSetActive(preloadImageBlock, false);
            SafeSet.SafeSetActive(spinner, false);
            SafeSet.SafeSetActive(failedLoadPopup, false);
        }

        /// <summary>
        /// The default image also shows at once while no texture is loaded.
        /// </summary>
        public void SetDefaultImage(Texture texture)
        {
            defaultImage = texture;
            if (textureWrapper == null || textureWrapper.texture == null)
            {
                image.texture = texture;
            }
        }

        public void SetTexture(Texture2D texture)
        {
            image.texture = texture;
            SafeSet.SafeSetActive(preloadImageBlock, false);
            SafeSet.SafeSetActive(spinner, false);
        }

        /// <summary>
        /// 1 shows full colour and 0 grey. The image gets its own copy of its material, so other
        /// images sharing the material keep their colour.
        /// </summary>
        public void SetSaturation(float saturation)
        {
            if (mSaturationMaterial == null)
            {
                mSaturationMaterial = new Material(image.material);
                image.material = mSaturationMaterial;
            }
            mSaturationMaterial.SetFloat("_Saturation", saturation);
        }

        public int GetImageWidth()
        {
            return Mathf.RoundToInt(image.rectTransform.rect.width);
        }

        /// <summary>
        /// Drops the cached texture and its local copy, then loads it again.
        /// </summary>
        public void RefreshCache()
        {
            string key = textureWrapper.key;
            DownloadType source = textureWrapper.source;
            Clear();
            AssetManager.RemoveTexture(key);
            AssetManager.DeleteLocalCache(source == DownloadType.ServerRender ? AssetManager.ConvertHTTPToLocal(key) : key);
            SetData(key, source);
        }

        private void OnTextureLoaded(Texture texture)
        {
            Show(texture);
            image.CrossFadeAlpha(0f, 0f, true);
            image.CrossFadeAlpha(1f, mFadeDuration, true);
        }

        private void Show(Texture texture)
        {
            image.texture = texture != null ? texture : defaultImage;
            SafeSet.SafeSetActive(preloadImageBlock, texture == null);
            SafeSet.SafeSetActive(spinner, false);
            SafeSet.SafeSetActive(failedLoadPopup, texture == null);
            if (OnImageChanged != null)
            {
                OnImageChanged();
            }
        }

        private void Release()
        {
            if (textureWrapper != null)
            {
                textureWrapper.callback -= OnTextureLoaded;
                textureWrapper.referenceCount--;
                textureWrapper = null;
            }
        }
    }
}
