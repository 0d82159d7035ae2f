/*
 * Displays a count badge: Refresh reads the virtual GetCount, hides the whole object at zero or
 * below, and otherwise shows the count capped at 99. Subclasses supply GetCount and send change
 * notifications to EventHandler or Refresh.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class BadgeBase : MonoBehaviour
{
	public Text BG;
	public Text counter;
	public const string kCircle = "\ue097";
	public const string kPill = "\ue102";
	public const int kMaxCount = 99;

	public virtual int GetCount()
	{
		return 0;
	}

	void OnEnable()
	{
		Refresh();
	}

	public virtual void Refresh()
	{
		int count = GetCount();

		if (count <= 0)
		{
			SafeSet.SetText(BG, string.Empty);
			SafeSet.SetText(counter, string.Empty); 	//  gross. This would be easier with a shader.
			gameObject.SetActive(false);
		}
		else
		{
			gameObject.SetActive(true); 
			
			count = Mathf.Clamp(count, 0, kMaxCount);
			// For example, 150 is clamped to 99 and gets the pill glyph, while 7 gets the circle
			// glyph.
			bool isDoublePlusGood = (count > 9);
			string bg = isDoublePlusGood ? kPill : kCircle;

			SafeSet.SetText(BG, bg);

			counter.text = count.ToString();
		}
	}


	protected virtual void EventHandler(object o)
	{
		Refresh();
	}

}
