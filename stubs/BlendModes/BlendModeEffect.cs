// Stand-in for the BlendModes plug-in: the effect component holds its blend and render modes;
// nothing is rendered.
using UnityEngine;

namespace BlendModes
{
    public enum BlendMode { Normal, Darken, Multiply, ColorBurn, LinearBurn, DarkerColor, Lighten, Screen, ColorDodge, LinearDodge, LighterColor, Overlay, SoftLight, HardLight, VividLight, LinearLight, PinLight, HardMix, Difference, Exclusion, Subtract, Divide, Hue, Saturation, Color, Luminosity }

    public enum RenderMode { Overlay, Grab, Framebuffer }

    public class BlendModeEffect : MonoBehaviour
    {
        public BlendMode BlendMode { get; set; }
        public RenderMode RenderMode { get; set; }
    }
}
