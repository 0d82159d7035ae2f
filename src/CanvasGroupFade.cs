using System.Collections;
using UnityEngine;

/// <summary>
/// Fades the CanvasGroup on this object. Fading in activates the object first; faded out, the
/// group stays active but lets input through.
/// </summary>
[RequireComponent(typeof(CanvasGroup))]
public class CanvasGroupFade : MonoBehaviour
{
    private Coroutine fade;

    public void FadeIn(float duration)
    {
        gameObject.SetActive(true);
        Fade(1f, duration);
    }

    public void FadeOut(float duration)
    {
        Fade(0f, duration);
    }

    public void SetState(bool visible, bool instant, float duration = 0.3f)
    {
        if (visible)
        {
            FadeIn(instant ? 0f : duration);
        }
        else
        {
            FadeOut(instant ? 0f : duration);
        }
    }

    /// <summary>
    /// Waits delay seconds, then fades to the state. Stopping the coroutine first cancels it.
    /// </summary>
    public IEnumerator SetWithDelay(bool visible, float delay)
    {
        yield return new WaitForSeconds(delay);
        SetState(visible, false);
    }

    private void Fade(float alpha, float duration)
    {
        if (fade != null)
        {
            StopCoroutine(fade);
            fade = null;
        }

        CanvasGroup group = GetComponent<CanvasGroup>();
        group.blocksRaycasts = alpha > 0f;
        if (duration <= 0f || !gameObject.activeInHierarchy)
        {
            group.alpha = alpha;
            return;
        }
        fade = StartCoroutine(FadeTo(group, alpha, duration));
    }

    IEnumerator FadeTo(CanvasGroup group, float alpha, float duration)
    {
        float from = group.alpha;
        float beginTime = Time.time;
        while (Time.time < beginTime + duration)
        {
            group.alpha = Mathf.Lerp(from, alpha, (Time.time - beginTime) / duration);
            yield return null;
        }
        group.alpha = alpha;
        fade = null;
    }
}
