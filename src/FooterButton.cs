/*
 * Footer tab button that hands itself to the Footer controller when pressed. If its active image
 * is showing, it first flashes that image's text toward the inactive text colour, pauses, and
 * fades back.
 */
using UnityEngine;
using System.Collections;
using MovementEffects;
using System.Collections.Generic;
using com.dalvalin.space;
using UnityEngine.UI;
using com.dalvalin.space.WebData;

public class FooterButton : MonoBehaviour
{
	public Footer footerController;
	public GameObject activeImage;
	public GameObject inactiveImage;

	public void OnFooterButtonPressed()
	{


		// The flash coroutine is tagged with this object's instance ID as its singleton key, so
		// each button has its own flash.
		if(activeImage.activeSelf)
			Timing.RunCoroutineSingleton(_FlashColor(activeImage.GetComponent<Text>(), 0.2f, 0.1f,  inactiveImage.GetComponent<Text>().color), gameObject.GetInstanceID(), false);

		footerController.OnFooterButtonPressed(this);

	}

	private IEnumerator<float> _FlashColor(Text item, float time,float pauseTime, Color target)
	{
		if (item == null)
			yield break;

		float startTime = Timing.LocalTime;
		Color startColor = item.color;

		while (Timing.LocalTime < startTime + time)
		{
			// Linear fade: with time 0.2, at 0.1 seconds elapsed the colour is halfway to the
			// target.
			item.color = Color.Lerp(startColor, target, (Timing.LocalTime - startTime) / time);
			yield return Timing.WaitForOneFrame;
		}
		yield return Timing.WaitForSeconds(pauseTime);
		startTime = Timing.LocalTime;

		while (Timing.LocalTime < startTime + time)
		{
			yield return Timing.WaitForOneFrame;
			item.color = Color.Lerp(target, startColor, (Timing.LocalTime - startTime) / time);

		}
	}
}
