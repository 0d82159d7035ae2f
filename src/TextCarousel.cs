/*
 * Scrolls a string across two copies of one text element in a loop. Each copy is moved left one
 * unit per frame, and a copy that has scrolled far enough is moved behind the other. The coroutine
 * handle is shared by the start and stop paths, so at most one scroll runs. Stopping, or disabling
 * the object, puts both copies back at their starting x positions.
 */
using com.dalvalin.space;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TextCarousel : MonoBehaviour
{
    public Text headText;
    public Text tailText;
    private RectTransform headRect;
    private RectTransform tailRect;

	private Coroutine textMoveCoroutine;

	/// <summary>
	/// Lazy lookups guard against use before Awake has cached the rects.
	/// </summary>
	private RectTransform HeadRect
	{
		get
		{
			if(headRect == null)
				headRect = headText.GetComponent<RectTransform> ();
			
			return headRect;
		}
	}

	private RectTransform TailRect
	{
		get
		{
			if(tailRect == null)
				tailRect = tailText.GetComponent<RectTransform> ();
			
			return tailRect;
		}
	}

	private void Awake()
	{
		headRect = headText.GetComponent<RectTransform> ();
		tailRect = tailText.GetComponent<RectTransform> ();
	}

	public void EnableDisableTextCarousel(string displayString, bool enable)
	{
		// The object is activated before the coroutine starts, because Unity cannot start a
		// coroutine on an inactive object. Turning it off also triggers OnDisable, which stops the
		// carousel.
		SafeSet.SafeSetActive(gameObject, enable);
		if(enable)
		{
			StartCarousel(displayString);
		}
		else
		{
			StopCarousel();
		}
	}

	public void StartCarousel(string displayString)
	{
		// The trailing spaces make a gap between one copy's end and the next copy's start.
		headText.text = displayString + "           ";
		tailText.text = displayString + "           ";

		if (textMoveCoroutine != null) 
		{
			StopCoroutine (textMoveCoroutine);
		}
		textMoveCoroutine = StartCoroutine (MoveText());
	}
	
	public void StopCarousel()
	{
		if (textMoveCoroutine != null) 
		{
			StopCoroutine (textMoveCoroutine);
		}

		if (HeadRect != null) 
		{
			HeadRect.anchoredPosition = new Vector2 (0f, HeadRect.anchoredPosition.y);
		}

		if (TailRect != null) 
		{
			// The tail is put back at x 700 and the head at 0, the same layout MoveText starts
			// from.
			TailRect.anchoredPosition = new Vector2 (700f, TailRect.anchoredPosition.y);
		}
	}


	/// <summary>
	/// After one second at rest, the tail is placed one text width to the right of the head. The
	/// loop stops once the object is no longer active in the hierarchy.
	/// </summary>
	private IEnumerator MoveText()
	{
		Vector2 orgPos = new Vector2 (0f, HeadRect.anchoredPosition.y);
		HeadRect.anchoredPosition = orgPos;
		TailRect.anchoredPosition = new Vector2 (700f, TailRect.anchoredPosition.y);

		yield return new WaitForSeconds (1.0f);

		float width = headRect.sizeDelta.x;

		var pos = new Vector2(width, tailRect.anchoredPosition.y);
		tailRect.anchoredPosition = pos;

		var h = headRect;
		var t = tailRect;



		while(gameObject.activeInHierarchy == true)
		{
			var newPos = new Vector2(h.anchoredPosition.x - 1, h.anchoredPosition.y);
			var otherNewPos = new Vector2(t.anchoredPosition.x - 1, t.anchoredPosition.y);

			h.anchoredPosition = newPos;
			t.anchoredPosition = otherNewPos;

			// With width 400 the limit is -(400 + 200 - 50) = -550. The tail is then at -150, so
			// the head jumps to 250, behind the tail, and the roles swap.
			if(h.anchoredPosition.x <= -(width + (width/2) - 50))
			{
				h.anchoredPosition = new Vector2(t.anchoredPosition.x + width, h.anchoredPosition.y);

				var temp = h;
				h = t;
				t = temp;
			}

			yield return null;
		}
	}

	private void OnDisable()
	{
		StopCarousel ();
	}
}
