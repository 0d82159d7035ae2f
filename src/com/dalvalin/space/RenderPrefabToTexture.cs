using System;
using UnityEngine;
using UnityEngine.UI;

namespace com.dalvalin.space
{
    /// <summary>
    /// Renders a UI prefab, such as the design info image, to a texture. Setup builds the prefab on
    /// a canvas of its own, width units wide. Once its content has loaded, the prefab sets its
    /// height and calls TriggerOnRenderReady, which captures the canvas into Result and raises
    /// OnRenderReady.
    /// </summary>
    public static class RenderPrefabToTexture
    {
        public static event Action OnRenderReady;

        public static Canvas RenderCanvas { get; private set; }
        public static Texture2D Result { get; private set; }

        private static int sWidth;
        private static float sHeight;

        /// <summary>
        /// The prefab receives SetSize(size), the image size to load, then SetData(data).
        /// </summary>
        public static void Setup(GameObject prefab, EntryData data, int width, int size)
        {
            CleanUp();

            GameObject canvasObject = new GameObject("RenderCanvas");
            RenderCanvas = canvasObject.AddComponent<Canvas>();
            canvasObject.AddComponent<CanvasScaler>().referenceResolution = new Vector2(width, width);
            sWidth = width;
            sHeight = width;

            GameObject instance = canvasObject.transform.AddChild(prefab);
            instance.SendMessage("SetSize", size);
            instance.SendMessage("SetData", data);
        }

        public static void SetHeight(float height)
        {
            sHeight = height;
        }

        /// <summary>
        /// Reads the rendered canvas, width by the height set, from the bottom left of the screen.
        /// </summary>
        public static void TriggerOnRenderReady()
        {
            Canvas.ForceUpdateCanvases();
            int height = Mathf.CeilToInt(sHeight);
            Result = new Texture2D(sWidth, height, TextureFormat.RGB24, false);
            Result.ReadPixels(new Rect(0, 0, sWidth, height), 0, 0);
            Result.Apply();

            if (OnRenderReady != null)
            {
                OnRenderReady();
            }
        }

        /// <summary>
        /// Destroys the render canvas. Result is only let go, since whoever took it now owns it.
        /// </summary>
        public static void CleanUp()
        {
            if (RenderCanvas != null)
            {
                UnityEngine.Object.Destroy(RenderCanvas.gameObject);
            }
            RenderCanvas = null;
            Result = null;
        }
    }
}
