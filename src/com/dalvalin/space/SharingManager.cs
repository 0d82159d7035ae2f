/*
 * Prepares and sends share images. Awake keeps the watermark texture from EngineConfig, and
 * ModifyImageForSharing crops the top of an image and stamps the watermark in a corner.
 * SaveExistingTextureOnDevice writes the result as a JPG, and Share passes that path to the
 * platform share options through a Java call. ShareCompleted and ShareClosed raise the same
 * sharing-completed event, and only ShareCompleted logs the platform.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

namespace com.dalvalin.space
{
    public class SharingManager : MonoBehaviour
    {
        /// <summary>
        /// Binds to functions linked into the native app binary itself.
        /// </summary>
        [DllImport("__Internal")]
        extern static void _TAG_ShareSimpleText(string message);
        [DllImport("__Internal")]
        extern static void _TAG_ShareTextWithImage(string path, string message);
        
        [DllImport("__Internal")]
        extern static void _TAG_ShareFeature(string Path);

        [HideInInspector]
        public static SharingManager Instance;

        public Texture2D watermarkImage;
        public Color32[] watermarkImagePixels;

        void Awake()
        {
            if (Instance != null)
            {
                Debug.LogError("DUPLICATE MANAGER ERROR " + this);
                return;
            }

            Instance = this;

            //Store the watermark
            EngineConfig engineConfig = GetComponent<EngineConfig>();

            if (engineConfig != null)
            {
                watermarkImage = engineConfig.watermarkImage;

                // 32 bit CPUs don't have enough memory to be able to handle GetPixels reliably on watermark, compute once and store the result
                if (Util.Is32BitArchitecture())
                {
                    // The pixels are read once here, only on 32-bit devices, and
                    // ModifyImageForSharing passes them back on its 32-bit path.
                    watermarkImagePixels = watermarkImage.GetPixels32();
                }
            }
        }

        public void LoadReadableCopyOfTexture(string url, Action<Texture> textureLoadedCallback)
        {
            // The texture is fetched as a ServerRender download, and the callback receives it once
            // it has loaded.
            TextureWrapper textureWrapper = new TextureWrapper(url, DownloadType.ServerRender, textureLoadedCallback);
            AssetManager.LoadTexture(textureWrapper, true);
        }

        public Texture2D ModifyImageForSharing(Texture2D shareImage)
        {
            if (Util.Is32BitArchitecture())
            {
                // The 32-bit path allocates an image already shortened by the same top fraction
                // the 64-bit path crops, rounded up to whole pixels, and builds it from the
                // source.
                Debug.Log("ModifyImage 32bit path");
                // INSTRUCTION: Sharing image won't have alpha because GetPixels32 runs out of memory on 32bit
                ImageCombiner.StartNewImage32(shareImage.width, shareImage.height - Mathf.CeilToInt(shareImage.height * Mathf.Clamp01(.13333334f)), shareImage);
                // The offsets place the watermark flush with the far corner: a 1080-wide result
                // and a 200-wide watermark give x = 880, and the same subtraction on height aligns
                // it vertically.
                ImageCombiner.AddElement32(ImageCombiner.Width32 - watermarkImage.width, ImageCombiner.Height32 - watermarkImage.height, watermarkImage, watermarkImagePixels);
                shareImage = ImageCombiner.Result32;
            }
            else
            {
                Debug.Log("ModifyImage 64bit path");
                // On a 64bit OS we have enough memory to run the full blown image processing pipeline
                ImageCombiner.StartNewImage(shareImage);
                ImageCombiner.CropTop(.13333334f);
                ImageCombiner.AddElement(ImageCombiner.Width - watermarkImage.width, ImageCombiner.Height - watermarkImage.height, watermarkImage);
                shareImage = ImageCombiner.Result;
                // CleanUp runs only after Result has been read into shareImage.
                ImageCombiner.CleanUp();
            }

            return shareImage;
        }

        public string SaveExistingTextureOnDevice(Texture2D shareImage)
        {   
            // Every call overwrites the same file, and File.WriteAllBytes does not create the
            // images folder, so that folder must already exist.
            string path = Application.persistentDataPath + "/images/shareimage.jpg";

            // in addition to file I/0 the use of encode to JPG is a significant cost
            // 100 quality setting seems to be the same speed as lower so just use 100 and keep consistent
            File.WriteAllBytes(path, shareImage.EncodeToJPG(100));
            return path;
        }

        public void Share(string sharePath)
        {        
            const string SHARE_MESSAGE = "Created with Design Home! Download and let’s play: https://download.example/app";
            // Only the image flag is set, and the same message fills every text slot of the Java
            // share call.
            int flags = (int)NanigansAPI.SharingFlags.Image;
            NanigansAPI.Instance.javaClass.CallStatic("showShareOptions", 
                flags, 
                SHARE_MESSAGE, 
                sharePath,
                SHARE_MESSAGE,
                SHARE_MESSAGE,
                SHARE_MESSAGE,
                SHARE_MESSAGE,
                SHARE_MESSAGE);                     

            Dictionary<string, string> data = new Dictionary<string, string>();
            data["action_item"] = "share";
            // Logs a share action, then a crash-log breadcrumb with the uptime.
            PixlogManager.Instance.LogAction("Event", data, "https://pixel.example/0s.gif");

            CrashManager.Log("[SharingManager] - Share() Uptime:" + Time.realtimeSinceStartup + " seconds");
        }

        public void ShareCompleted(string platformShared)
        {
            EventManager.Invoke(GameEvent.OnSharingCompleted, null);

            Dictionary<string, string> data = new Dictionary<string, string>();
            data["action_item"] = "shareCompleted";            
            data["platform"] = platformShared;
            PixlogManager.Instance.LogAction("Event", data, "https://pixel.example/0s.gif");

            CrashManager.Log("[SharingManager] - ShareCompleted()  Uptime:" + Time.realtimeSinceStartup + " seconds");
		}
        
        public void ShareClosed()
        {
            // Closing the share options raises the same event as completing a share, without any
            // logging.
            EventManager.Invoke(GameEvent.OnSharingCompleted, null);
        }
    }
}
