using UnityEngine;

/// <summary>
/// A colour grade: a two-colour gradient blended over the view.
/// </summary>
[System.Serializable]
public class ColorFX
{
    public BlendModes.BlendMode blendMode;
    public Color color1;
    public Color color2;
    public float alpha;

    public void Copy(ColorFX other)
    {
        blendMode = other.blendMode;
        color1 = other.color1;
        color2 = other.color2;
        alpha = other.alpha;
    }

    public void Copy(ColorFXData data)
    {
        blendMode = data.blendMode;
        color1 = data.color1;
        color2 = data.color2;
        alpha = data.alpha;
    }
}
