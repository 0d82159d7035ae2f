using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows progress from 0 to 1 as the fill of an image.
/// </summary>
public class UIProgressBar : MonoBehaviour
{
    public Image fill;

    private Coroutine mAnimation;

    public void Set(float progress)
    {
        if (mAnimation != null)
        {
            StopCoroutine(mAnimation);
            mAnimation = null;
        }
        fill.fillAmount = Mathf.Clamp01(progress);
    }

    /// <summary>
    /// The value's place between min and max; for example 150 between 100 and 300 is 0.25.
    /// </summary>
    public void Set(int value, int min, int max)
    {
        Set((float)(value - min) / (max - min));
    }

    public void SetAnimated(float from, float to, float duration)
    {
        Set(from);
        mAnimation = StartCoroutine(Animate(from, to, duration));
    }

    IEnumerator Animate(float from, float to, float duration)
    {
        float beginTime = Time.time;
        while (Time.time < beginTime + duration)
        {
            fill.fillAmount = Mathf.Clamp01(Mathf.Lerp(from, to, (Time.time - beginTime) / duration));
            yield return null;
        }
        fill.fillAmount = Mathf.Clamp01(to);
        mAnimation = null;
    }
}
