// Stand-in for the Unity engine: Texture and Texture2D. Pixels are kept in memory (rows from the
// bottom, as Unity keeps them); LoadImage decodes PNG and JPEG with StbImageSharp and
// EncodeToPNG/EncodeToJPG encode with StbImageWriteSharp. Nothing is uploaded to a GPU, so Apply
// only marks the texture; ReadPixels reads a blank screen.
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14, PVRTC_RGB4 = 32, PVRTC_RGBA4 = 33, ETC_RGB4 = 34, ETC2_RGB = 45, ETC2_RGBA8 = 47 }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum FilterMode { Point, Bilinear, Trilinear }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public int anisoLevel { get; set; } = 1;
        public float mipMapBias { get; set; }
    }

    public class Texture2D : Texture
    {
        Color32[] pixels;
        int mWidth, mHeight;
        public TextureFormat format { get; private set; }
        public int mipmapCount { get; private set; } = 1;
        public bool isReadable { get; private set; } = true;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height, format, mipmap, false) { }

        /// <summary>
        /// The mipmap and linear arguments are ignored, so mipmapCount stays 1; in Unity a texture
        /// made with mipmaps has 1 + floor(log2(largest side)) levels, 9 for 256 by 256.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear)
        {
            this.format = format;
            SetBlank(width, height);
        }

        public override int width { get { return mWidth; } set { } }
        public override int height { get { return mHeight; } set { } }

        internal void SetBlank(int w, int h)
        {
            mWidth = Math.Max(1, w);
            mHeight = Math.Max(1, h);
            pixels = new Color32[mWidth * mHeight];
        }

        internal override void OwnCopies() { pixels = (Color32[])pixels.Clone(); }

        public bool LoadImage(byte[] data) { return LoadImage(data, false); }

        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            if (data == null || data.Length == 0) return false;
            ImageResult image;
            // StbImageSharp also decodes formats such as BMP, TGA and GIF, so this returns true
            // for them, while Unity's LoadImage reads PNG, JPG and EXR and fails on the others.
            try { image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { return false; }
            if (image == null) return false;
            mWidth = image.Width;
            mHeight = image.Height;
            pixels = new Color32[mWidth * mHeight];
            for (int y = 0; y < mHeight; y++)
            {
                int src = (mHeight - 1 - y) * mWidth * 4;
                for (int x = 0; x < mWidth; x++, src += 4)
                    pixels[y * mWidth + x] = new Color32(image.Data[src], image.Data[src + 1], image.Data[src + 2], image.Data[src + 3]);
            }
            // Every decoded image becomes RGBA32 here, whereas Unity gives a texture loaded from a
            // JPG the RGB24 format.
            format = TextureFormat.RGBA32;
            isReadable = !markNonReadable;
            return true;
        }

        byte[] TopDownRgba()
        {
            var data = new byte[mWidth * mHeight * 4];
            for (int y = 0; y < mHeight; y++)
            {
                int dst = (mHeight - 1 - y) * mWidth * 4;
                for (int x = 0; x < mWidth; x++, dst += 4)
                {
                    var c = pixels[y * mWidth + x];
                    data[dst] = c.r; data[dst + 1] = c.g; data[dst + 2] = c.b; data[dst + 3] = c.a;
                }
            }
            return data;
        }

        public byte[] EncodeToPNG()
        {
            using (var stream = new MemoryStream())
            {
                new ImageWriter().WritePng(TopDownRgba(), mWidth, mHeight, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
                return stream.ToArray();
            }
        }

        public byte[] EncodeToJPG() { return EncodeToJPG(75); }

        public byte[] EncodeToJPG(int quality)
        {
            using (var stream = new MemoryStream())
            {
                new ImageWriter().WriteJpg(TopDownRgba(), mWidth, mHeight, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream, quality);
                return stream.ToArray();
            }
        }

        public Color GetPixel(int x, int y)
        {
            // Out-of-range coordinates always clamp to the edge here, ignoring wrapMode; Unity
            // clamps or repeats them by the wrap mode, so with Repeat x = -1 reads the last column
            // there.
            x = Mathf.Clamp(x, 0, mWidth - 1);
            y = Mathf.Clamp(y, 0, mHeight - 1);
            return pixels[y * mWidth + x];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= mWidth || y >= mHeight) return;
            pixels[y * mWidth + x] = color;
        }

        public Color[] GetPixels() { return GetPixels(0, 0, mWidth, mHeight); }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var result = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    result[j * blockWidth + i] = pixels[(y + j) * mWidth + x + i];
            return result;
        }

        public Color32[] GetPixels32() { return (Color32[])pixels.Clone(); }

        public void SetPixels(Color[] colors) { SetPixels(0, 0, mWidth, mHeight, colors); }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            if (colors == null || colors.Length < blockWidth * blockHeight) throw new ArgumentException("Array size must be at least width*height");
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    SetPixel(x + i, y + j, colors[j * blockWidth + i]);
        }

        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length < pixels.Length) throw new ArgumentException("Array size must be at least width*height");
            Array.Copy(colors, pixels, pixels.Length);
        }

        public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors)
        {
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    SetPixel(x + i, y + j, colors[j * blockWidth + i]);
        }

        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { if (makeNoLongerReadable) isReadable = false; }

        /// <summary>As Unity's Resize: new dimensions, undefined (here blank) pixels.</summary>
        public bool Resize(int w, int h) { SetBlank(w, h); return true; }
        public bool Resize(int w, int h, TextureFormat f, bool hasMipMap) { format = f; SetBlank(w, h); return true; }

        /// <summary>There is no rendered screen: the pixels read are blank.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int j = 0; j < (int)source.height; j++)
                for (int i = 0; i < (int)source.width; i++)
                    SetPixel(destX + i, destY + j, Color.clear);
        }

        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) { ReadPixels(source, destX, destY); }

        public static Texture2D whiteTexture { get { var t = new Texture2D(4, 4); t.SetPixels(Fill(16, Color.white)); return t; } }
        public static Texture2D blackTexture { get { var t = new Texture2D(4, 4); t.SetPixels(Fill(16, Color.black)); return t; } }

        static Color[] Fill(int n, Color c) { var a = new Color[n]; for (int i = 0; i < n; i++) a[i] = c; return a; }
    }
}
