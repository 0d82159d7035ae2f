/*
 * Turns a score into a 0 to 1 fill, set at once or grown from empty by a coroutine; SetValue first
 * stops any running fill so only one animation drives the image.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace com.dalvalin.space
{
    /// <summary>
    /// Shows a star score out of maxValue as the fill of an image. Animated, it fills over
    /// duration seconds, divided by Speed.
    /// </summary>
    public class StarBar : MonoBehaviour
    {
        public Image fill;
        public float maxValue = 5f;
        public float duration = 1f;

        private float speed = 1f;
        private Coroutine mAnimation;

        public float Speed
        {
            set { speed = value; }
        }

        public void SetValue(float value, bool animate)
        {
            if (mAnimation != null)
            {
                StopCoroutine(mAnimation);
                mAnimation = null;
            }

            // For example, 3.5 of a maxValue of 5 gives 0.7, and values out of range clamp to 0 or
            // 1.
            float target = Mathf.Clamp01(value / maxValue);
            if (animate && gameObject.activeInHierarchy)
            {
                mAnimation = StartCoroutine(Fill(target));
            }
            else
            {
                fill.fillAmount = target;
            }
        }

        IEnumerator Fill(float target)
        {
            fill.fillAmount = 0f;
            float progress = 0f;
            while (progress < 1f)
            {
                // With duration 1 and Speed 2, progress reaches 1 in about half a second; Lerp
                // clamps, so the last frame lands on target.
                progress += Time.deltaTime * speed / duration;
                fill.fillAmount = Mathf.Lerp(0f, target, progress);
                yield return null;
            }
            mAnimation = null;
        }
    }
}
