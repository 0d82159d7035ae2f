/*
 * Reads one named colour grade from a game-data dictionary into fields of the same shape as
 * ColorFX, which copies them over with its Copy overload.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A named colour grade from game data, see ColorFX.
/// </summary>
public class ColorFXData
{
    public string fx_name;
    public BlendModes.BlendMode blendMode;
    public Color color1;
    public Color color2;
    public float alpha;

    public ColorFXData(Dictionary<string, object> data)
    {
        fx_name = Util.GetString(data, "fx_name");
        blendMode = Util.GetEnum<BlendModes.BlendMode>(data, "blend_mode");
        // A missing colour key falls back to opaque white before parsing.
        ColorUtility.TryParseHtmlString(Util.GetString(data, "color1_c", "#FFFFFFFF"), out color1);
        ColorUtility.TryParseHtmlString(Util.GetString(data, "color2_c", "#FFFFFFFF"), out color2);
        alpha = Util.GetFloat(data, "alpha_f");
    }
}
