/*
 * Static helpers for UI images: a MovementEffects coroutine that fades a graphic and text in,
 * holds them and fades them out, sizing of a RectTransform to a texture's aspect, and reading and
 * applying JPEG EXIF orientation. ExtractExifOrentation walks the JPEG segments to the Exif block
 * and reads its orientation tag, which is the value RotatePixels takes to turn a bottom-up pixel
 * buffer upright.
 */
using System.Collections.Generic;
using System.Text;
using MovementEffects;
using UnityEngine;
using UnityEngine.UI;

namespace com.dalvalin.space
{
    public static class ImageUtilities
    {
        /// <summary>
        /// Fades graphic and text in over fadeTime, holds them for duration, then fades them back
        /// to their start alphas.
        /// </summary>
        public static IEnumerator<float> _ShowTemporarily(float fadeTime, float duration, Graphic graphic, float graphicFrom, float graphicTo, Text text, float textFrom, float textTo)
        {
            float start = Timing.LocalTime;
            // Fade in, hold, then fade out; a fadeTime of 0.5 and a duration of 2 give 3 seconds.
            float total = fadeTime * 2f + duration;
            for (float elapsed = 0f; elapsed < total; elapsed = Timing.LocalTime - start)
            {
                // k rises from 0 to 1 over the first fadeTime, stays at 1, then falls over the
                // last; at 2.8 of 3 seconds with a fadeTime of 0.5, min(2.8, 0.2) / 0.5 gives 0.4.
                float k = Mathf.Clamp01(Mathf.Min(elapsed, total - elapsed) / fadeTime);
                SetAlpha(graphic, Mathf.Lerp(graphicFrom, graphicTo, k));
                SetAlpha(text, Mathf.Lerp(textFrom, textTo, k));
                yield return Timing.WaitForOneFrame;
            }
            // The last frame can leave k above 0, so the start alphas are set exactly once the
            // time is up.
            SetAlpha(graphic, graphicFrom);
            SetAlpha(text, textFrom);
        }

        static void SetAlpha(Graphic graphic, float alpha)
        {
            // Graphic.color is a struct, so it is copied, changed and assigned back.
            Color color = graphic.color;
            color.a = alpha;
            graphic.color = color;
        }

        /// <summary>
        /// Keeps the width and sets the height to the texture's aspect.
        /// </summary>
        public static void AdjustRectHeightToTexture(RectTransform rect, Texture texture)
        {
            if (texture != null)
            {
                // A 300-wide rect and a 1024 × 768 texture give a height of 300 × 768 / 1024 =
                // 225.
                rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, rect.rect.width * texture.height / texture.width);
            }
        }

        /// <summary>
        /// Keeps the height and sets the width to the texture's aspect.
        /// </summary>
        public static void AdjustRectWidthToTexture(RectTransform rect, Texture texture)
        {
            if (texture != null)
            {
                rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, rect.rect.height * texture.width / texture.height);
            }
        }

        /// <summary>
        /// The EXIF orientation (1 to 8) of JPEG bytes; 1, upright, when there is none.
        /// </summary>
        public static int ExtractExifOrentation(byte[] jpeg)
        {
            // Skips the two-byte start-of-image marker; each segment starts with 0xFF, and the
            // walk stops at start of scan (0xDA).
            int pos = 2;
            while (pos + 10 <= jpeg.Length && jpeg[pos] == 0xFF && jpeg[pos + 1] != 0xDA)
            {
                // An APP1 segment holding "Exif" after its marker and length has its TIFF header
                // 10 bytes in.
                if (jpeg[pos + 1] == 0xE1 && Encoding.ASCII.GetString(jpeg, pos + 4, 4) == "Exif")
                {
                    return ReadOrientation(jpeg, pos + 10);
                }
                // The big-endian segment length counts its own two bytes, so the next marker is at
                // pos + 2 + length.
                pos += 2 + (jpeg[pos + 2] << 8 | jpeg[pos + 3]);
            }
            return 1;
        }

        static int ReadOrientation(byte[] data, int tiff)
        {
            // "II" marks little-endian TIFF data; anything else is read big-endian.
            bool little = data[tiff] == 'I';
            System.Func<int, int, int> read = (at, size) =>
            {
                int value = 0;
                // A read past the end gives 0.
                if (at + size > data.Length) return 0;
                for (int i = 0; i < size; i++)
                {
                    value |= data[at + i] << 8 * (little ? i : size - 1 - i);
                }
                return value;
            };
            // The first IFD's offset is counted from the start of the TIFF header.
            int ifd = tiff + read(tiff + 4, 4);
            int count = read(ifd, 2);
            // Each IFD entry is 12 bytes: tag, type, count and value.
            for (int entry = ifd + 2; entry < ifd + 2 + count * 12 && entry + 10 <= data.Length; entry += 12)
            {
                if (read(entry, 2) == 0x0112)
                {
                    // Orientation is a two-byte value at the start of the entry's value field.
                    return read(entry + 8, 2);
                }
            }
            return 1;
        }

        /// <summary>
        /// Turns bottom-up pixel rows so that an image with EXIF orientation 3 (180°), 6 (90°
        /// clockwise) or 8 (90° anticlockwise) shows upright; other orientations are left alone.
        /// </summary>
        public static void RotatePixels(ref Color[] pixels, ref int width, ref int height, int orientation)
        {
            if (orientation != 3 && orientation != 6 && orientation != 8)
            {
                return;
            }
            // A quarter turn swaps width and height.
            int newWidth = orientation == 3 ? width : height;
            Color[] rotated = new Color[pixels.Length];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int nx = orientation == 3 ? width - 1 - x : orientation == 6 ? y : height - 1 - y;
                    // For a 4 × 2 image with orientation 6, pixel (0, 0) goes to (0, 3) in the new
                    // 2 × 4 image.
                    int ny = orientation == 3 ? height - 1 - y : orientation == 6 ? width - 1 - x : x;
                    rotated[ny * newWidth + nx] = pixels[y * width + x];
                }
            }
            pixels = rotated;
            // Height is set first because it reads the old width.
            height = orientation == 3 ? height : width;
            width = newWidth;
        }
    }
}
