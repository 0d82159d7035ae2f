/*
 * Drives a two-color gradient shown through a RawImage and a blend-mode effect. Start builds a 2x1
 * clamped texture with both pixels transparent, so nothing shows until data arrives. SetData
 * copies a ColorFX or ColorFXData into colorFX, and Process then pushes its blend mode, the shared
 * render mode and its two colors, both given the same alpha, into the effect and the texture.
 */
using UnityEngine;
using UnityEngine.UI;


public class ColorFXManager : MonoBehaviour
{
    public RawImage rawImage;

    public BlendModes.BlendModeEffect effect;

    public ColorFX colorFX;

    /// <summary>
    /// Static, so one value applies to every instance on its next Process call.
    /// </summary>
    public static BlendModes.RenderMode renderMode = BlendModes.RenderMode.Overlay;

    Texture2D gradientTexture;

    // Use this for initialization
    void Start()
    {
        Color empty = new Color(0, 0, 0, 0);

        gradientTexture = new Texture2D(2, 1);
        // Clamp keeps samples at the edges from wrapping around to the opposite pixel.
        gradientTexture.wrapMode = TextureWrapMode.Clamp;
        gradientTexture.SetPixel(0, 0, empty);
        gradientTexture.SetPixel(1, 0, empty);
        gradientTexture.Apply();

        rawImage.texture = gradientTexture;

    }

    // Update is called once per frame
    void Update()
    {

    }


    public void Process()
    {
        effect.BlendMode = colorFX.blendMode;
        effect.RenderMode = renderMode;

        Color color1 = colorFX.color1;
        Color color2 = colorFX.color2;

        color1.a = colorFX.alpha;
        color2.a = colorFX.alpha;

        // Skipped when SetData runs before Start has created the texture.
        if (gradientTexture)
        {
            gradientTexture.SetPixel(0, 0, color1);
            gradientTexture.SetPixel(1, 0, color2);
            // Apply uploads the SetPixel changes; without it the image keeps its old colors.
            gradientTexture.Apply();
        }

    }

    public void SetData(ColorFX data)
    {
        colorFX.Copy(data);
        Process();
    }

    public void SetData(ColorFXData data)
    {
        colorFX.Copy(data);
        Process();
    }

    public static void SpawnStaticUnder(string targetObject)
    {
    }

}
