using System;

using UnityEngine;

/// <summary>
/// Switching work so much easier if we; Have methods take bool to get appropriate color. Write bool log without requiring us to write a longer if statement
/// </summary>
[Serializable]
public class ToggleColors
{
    public Color textActiveColor = Color.white;
    public Color BGActiveColor = Color.white;
    public Color textInactiveColor = Color.white;
    public Color BGInactiveColor = Color.white;

    /// <summary>
    /// True returns the active color and false the inactive one. All four colors are white until
    /// set in the inspector.
    /// </summary>
    public Color GetTextColor(bool b)
    {
        if( b ) {
            return textActiveColor;
        }

        return textInactiveColor;
    }

    public Color GetBGColor(bool b)
    {
        if(b) {
            return BGActiveColor;
        }

        return BGInactiveColor;
    }
}
