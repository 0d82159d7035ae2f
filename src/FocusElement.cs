/*
 * Snaps a scroll view to a row after the user lets go of a drag. OnEndDrag only sets a flag.
 * Update then waits until the speed on the scroll axis drops under 2000 and calls CenterElement
 * once. CenterElement picks the qualifying row nearest the content origin and asks the UIContainer
 * to animate there.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;

[RequireComponent(typeof(UIContainer))]
public class FocusElement : MonoBehaviour, IEventSystemHandler, IEndDragHandler
{
	public float speed = 300;
	public UIContainer uiContainer;
	public ScrollRect scrollRect;
	private int scrollAxis = 1;
	private int crossAxis;
	private bool stopOnNext = false;
	private Coroutine autoScroll;
	
	private void Awake()
	{
		// The axes index Vector2 components: a vertical scroll uses 1 (y), otherwise 0 (x).
		crossAxis = scrollRect.vertical ? 0 : 1;
		scrollAxis = scrollRect.vertical ? 1 : 0;
	}

	public virtual void OnEndDrag(PointerEventData data)
	{
		stopOnNext = true;
	}
	
	private void CenterElement()
	{
		LinkedList<UIRowBase> elementList = uiContainer.Instances;
		
		RectTransform closestTransform = null;
		float closestValue = float.MaxValue;
		RectTransform mRectTransform = scrollRect.content;
		var sign = Mathf.Sign(scrollRect.velocity[scrollAxis]);
		foreach(UIRowBase element in elementList)
		{
			RectTransform elementRectTransform = element.RectTransform;
			float axisValue = mRectTransform.anchoredPosition[scrollAxis] + elementRectTransform.anchoredPosition[scrollAxis];
			if(Mathf.Abs (axisValue) < Mathf.Abs(closestValue))
			{
				// A closer row is taken only if it is within 50 units of the origin or its
				// offset's sign differs from the velocity's sign.
				if(Mathf.Abs(axisValue) < 50f || Mathf.Sign(axisValue) != sign)
				{
					closestValue = axisValue; 
					closestTransform = elementRectTransform;
				}
			}
		}

		if(closestTransform != null)
		{	
			Vector2 pos = Vector2.zero;
			pos[scrollAxis] = closestTransform.anchoredPosition[scrollAxis];
			// The current absolute speed on the scroll axis is passed as the animation's second
			// argument.
			uiContainer.ScrollToPositionAnimated(pos, Mathf.Abs(scrollRect.velocity[scrollAxis]));
		}
	}

	void Update()
	{
		if(stopOnNext)
		{
			if(Mathf.Abs(scrollRect.velocity[scrollAxis]) < 2000)
			{
				CenterElement();
				stopOnNext = false;

			}
		}
	}
}
