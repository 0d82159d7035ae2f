/*
 * Extends Button so each state change also tints every graphic in graphics with the matching
 * ColorBlock colour.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A button whose state colours reach every graphic listed, not only its target graphic.
/// </summary>
public class MultiImageButton : Button
{
    public Graphic[] graphics;

    protected override void DoStateTransition(SelectionState state, bool instant)
    {
        base.DoStateTransition(state, instant);

        Color color;
        // Any state not listed, Normal included, takes normalColor.
        switch (state)
        {
            case SelectionState.Highlighted: color = colors.highlightedColor; break;
            case SelectionState.Pressed: color = colors.pressedColor; break;
            case SelectionState.Disabled: color = colors.disabledColor; break;
            default: color = colors.normalColor; break;
        }

        foreach (Graphic graphic in graphics)
        {
            // The fade ignores time scale and includes alpha, and it runs over fadeDuration unless
            // instant.
            graphic.CrossFadeColor(color * colors.colorMultiplier, instant ? 0f : colors.fadeDuration, true, true);
        }
    }
}
