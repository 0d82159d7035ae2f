using UnityEngine;

namespace com.dalvalin.space
{
    /// <summary>
    /// Builds an image from a base texture and elements drawn over it, as the share image with its
    /// watermark. Coordinates start at the bottom left, so the top is the last rows. The plain calls
    /// work on a pixel buffer; the 32 calls write straight into a texture, which needs less memory.
    /// </summary>
    public static class ImageCombiner
    {
        private static Color[] pixels;

        public static int Width { get; private set; }
        public static int Height { get; private set; }

        public static Texture2D Result32 { get; private set; }

        public static int Width32
        {
            get { return Result32.width; }
        }

        public static int Height32
        {
            get { return Result32.height; }
        }

        /// <summary>
        /// A new texture holding the image so far.
        /// </summary>
        public static Texture2D Result
        {
            get
            {
                Texture2D result = new Texture2D(Width, Height, TextureFormat.RGBA32, false);
                result.SetPixels(pixels);
                result.Apply();
                return result;
            }
        }

        public static void StartNewImage(Texture2D image)
        {
            pixels = image.GetPixels();
            Width = image.width;
            Height = image.height;
        }

        /// <summary>
        /// Cuts that fraction of the height off the top; 0.1333 of 750 rows cuts 100.
        /// </summary>
        public static void CropTop(float fraction)
        {
            Height -= Mathf.CeilToInt(Height * Mathf.Clamp01(fraction));
            System.Array.Resize(ref pixels, Width * Height);
        }

        /// <summary>
        /// Draws the element with its bottom left corner at x, y, blended by its alpha.
        /// </summary>
        public static void AddElement(int x, int y, Texture2D element)
        {
            Color[] elementPixels = element.GetPixels();
            for (int j = 0; j < element.height; j++)
            {
                for (int i = 0; i < element.width; i++)
                {
                    int index = (y + j) * Width + x + i;
                    Color over = elementPixels[j * element.width + i];
                    pixels[index] = Color.Lerp(pixels[index], over, over.a);
                }
            }
        }

        public static void CleanUp()
        {
            pixels = null;
        }

        /// <summary>
        /// Starts a width x height image from the bottom left of the source, so a smaller height
        /// crops the top. It has no alpha.
        /// </summary>
        public static void StartNewImage32(int width, int height, Texture2D image)
        {
            Result32 = new Texture2D(width, height, TextureFormat.RGB24, false);
            Result32.SetPixels(image.GetPixels(0, 0, width, height));
            Result32.Apply();
        }

        /// <summary>
        /// As AddElement, with the element's pixels already read.
        /// </summary>
        public static void AddElement32(int x, int y, Texture2D element, Color32[] elementPixels)
        {
            Color[] area = Result32.GetPixels(x, y, element.width, element.height);
            for (int i = 0; i < area.Length; i++)
            {
                Color over = elementPixels[i];
                area[i] = Color.Lerp(area[i], over, over.a);
            }
            Result32.SetPixels(x, y, element.width, element.height, area);
            Result32.Apply();
        }
    }
}
