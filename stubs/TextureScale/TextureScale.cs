// Stand-in for the TextureScale script: Bilinear resizes a Texture2D's pixels with bilinear
// filtering.
using UnityEngine;

public static class TextureScale
{
    public static void Bilinear(Texture2D tex, int newWidth, int newHeight)
    {
        int w = tex.width, h = tex.height;
        Color[] src = tex.GetPixels(), dst = new Color[newWidth * newHeight];
        float sx = newWidth > 1 ? (w - 1f) / (newWidth - 1) : 0f, sy = newHeight > 1 ? (h - 1f) / (newHeight - 1) : 0f;
        for (int y = 0; y < newHeight; y++)
        {
            float fy = y * sy;
            int y0 = (int)fy, y1 = Mathf.Min(y0 + 1, h - 1);
            for (int x = 0; x < newWidth; x++)
            {
                float fx = x * sx;
                int x0 = (int)fx, x1 = Mathf.Min(x0 + 1, w - 1);
                Color bottom = Color.Lerp(src[y0 * w + x0], src[y0 * w + x1], fx - x0);
                Color top = Color.Lerp(src[y1 * w + x0], src[y1 * w + x1], fx - x0);
                dst[y * newWidth + x] = Color.Lerp(bottom, top, fy - y0);
            }
        }
        tex.Resize(newWidth, newHeight);
        tex.SetPixels(dst);
        tex.Apply();
    }
}
