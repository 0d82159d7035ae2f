using UnityEngine;
using UnityEngine.UI;
using com.dalvalin.space;

/// <summary>
/// Fades the decor icons under this object that are active now; inactive icons are left as they
/// are.
/// </summary>
public class FadeActiveDecorIconsOnly : MonoBehaviour
{
    public float duration = 0.3f;

    public void FadeIn()
    {
        Fade(1f);
    }

    public void FadeOut()
    {
        Fade(0f);
    }

    private void Fade(float alpha)
    {
        foreach (DecorIcon icon in GetComponentsInChildren<DecorIcon>())
        {
            foreach (Graphic graphic in icon.GetComponentsInChildren<Graphic>())
            {
                graphic.CrossFadeAlpha(alpha, duration, true);
            }
        }
    }
}
