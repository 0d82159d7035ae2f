using System;
using System.Collections;
using UnityEngine;

namespace com.dalvalin.space
{
    /// <summary>
    /// Sits on the main camera. A capture reads the room's square at the top of the screen at the
    /// end of a frame; RoomDesignScreen shows it in place of the live view, and a submission sends
    /// it. The bloom and lens tilt settings are the level's.
    /// </summary>
    public class ImageEffectExporter : MonoBehaviour
    {
        public bool mUseBloom;
        public Vector2 lenseTilt;

        /// <summary>
        /// Off, the live view shows instead of captures.
        /// </summary>
        public bool mUseScreenCapture = true;

        /// <summary>
        /// On, the capture is taken again every frame, as while lights are being tweaked.
        /// </summary>
        public bool mSlowScreenCapture;

        public Texture background;

        private Texture2D mCapture;

        public static void CaptureWithDelay(int frames, Action onCaptured = null)
        {
            ImageEffectExporter exporter = Engine.game.GetImageEffectExporter();
            exporter.StartCoroutine(exporter.CaptureAfter(frames, onCaptured));
        }

        private IEnumerator CaptureAfter(int frames, Action onCaptured)
        {
            for (int i = 0; i < frames; i++)
            {
                yield return null;
            }
            yield return new WaitForEndOfFrame();

            Capture();
            if (onCaptured != null)
            {
                onCaptured();
            }
        }

        private void LateUpdate()
        {
            if (mSlowScreenCapture)
            {
                StartCoroutine(CaptureAfter(0, null));
            }
        }

        private void Capture()
        {
            if (!mUseScreenCapture)
            {
                return;
            }

            int size = Screen.width;
            if (mCapture == null)
            {
                mCapture = new Texture2D(size, size, TextureFormat.RGB24, false);
            }
            mCapture.ReadPixels(new Rect(0, Screen.height - size, size, size), 0, 0);
            mCapture.Apply();
            Engine.screen.GetScreen("RoomDesignScreen").GetComponent<RoomDesignScreen>().SetScreenCap(mCapture);
        }

        /// <summary>
        /// Drops the last capture, so a room entered next never shows the previous room.
        /// </summary>
        public void ClearCapture()
        {
            if (mCapture != null)
            {
                Destroy(mCapture);
                mCapture = null;
            }
        }

        /// <summary>
        /// Puts the background on the plane behind the room.
        /// </summary>
        public void OnPreCull()
        {
            Transform plane = transform.Find("BackgroundPlane");
            if (plane != null)
            {
                plane.GetComponent<MeshRenderer>().sharedMaterial.SetTexture("_MainTex", background);
            }
        }
    }
}
