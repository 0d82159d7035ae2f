/*
 * Drives a Slider from a ScrollRect's scroll position and fades the slider's handle out once
 * scrolling stops. Each scroll change sets the slider value, kills the coroutine tagged
 * "FadeScroll" and starts a fresh one. The handle therefore returns to fullyOpaqueAlphaValue and
 * the wait before fading starts over. The coroutine is cancelled along with this GameObject.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using MovementEffects;

[RequireComponent(typeof(Slider))]
public class FadeScrollWhenNotInUse : MonoBehaviour 
{
	public ScrollRect scrollRect;

	public ScrollDirection direction = ScrollDirection.Vertical;
	public float timeBeforeFade = 0.2f;
	public float fadeDuration = 0.5f;
	public float fullyOpaqueAlphaValue = 0.4f;
	
	private Slider slider;
	private Image sliderHandle;

	void Awake()
	{
		scrollRect.onValueChanged.AddListener(HandleOnScrollChanged);
		slider = GetComponent<Slider>();
		sliderHandle = slider.handleRect.GetComponent<Image>();
	}

	void Start()
	{
		Timing.RunCoroutine(_FadeScrollOut().CancelWith(this.gameObject), "FadeScroll");
	}


	// Make sure the slider handle is fully opaque, wait, then fade it out over time.
	private void HandleOnScrollChanged(Vector2 pos)
	{
		slider.value = (direction == ScrollDirection.Vertical ? pos.y : pos.x);
		Timing.KillCoroutines("FadeScroll");
		Timing.RunCoroutine(_FadeScrollOut().CancelWith(this.gameObject), "FadeScroll");
	}

	private IEnumerator<float> _FadeScrollOut()
	{
		Color sliderColor = sliderHandle.color;
		sliderColor.a = fullyOpaqueAlphaValue;
		sliderHandle.color = sliderColor;

		yield return Timing.WaitForSeconds(timeBeforeFade);

		float StartTime = Time.time;

		while(Time.time - StartTime <= fadeDuration)
		{
			// Alpha falls linearly from fullyOpaqueAlphaValue to 0; with the defaults 0.4 and 0.5
			// s, 0.25 s into the fade gives alpha 0.2.
			sliderColor.a = Mathf.Lerp(fullyOpaqueAlphaValue, 0, (Time.time-StartTime)/fadeDuration);
			sliderHandle.color = sliderColor;
			yield return 0;
		}
	}
}
