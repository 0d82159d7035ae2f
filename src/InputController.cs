/*
 * Tracks pointer state for a UI element and forwards drag and scroll events to an optional
 * ScrollRect, so a control inside a scroll view can still scroll it. Pointer down, up, enter and
 * exit set flags that combine into IsPressed. The potential-drag event records the origin, and
 * each drag computes its offset from that origin and raises OnDeltaChanged. ConsumeInput marks the
 * current press as used until the next pointer down clears it, which lets handlers such as swipe
 * detection fire once per press.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;
using UnityEngine.UI;

public class InputController : MonoBehaviour, IPointerExitHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IInitializePotentialDragHandler, IScrollHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler
{
	private bool isConsumed = false;
	private bool pointerDown = false;
	private bool pointerInsideButton = false;
	private bool mIsDragging = false;

	protected Vector2 origin;
	protected Vector2 delta;

	public bool interactable = true;
	public ScrollRect scrollRect;

	public bool IsConsumed { get { return isConsumed; }}
	public bool PointerInsideButton { get { return pointerInsideButton; }}
	/// <summary>
	/// True only while the pointer went down and is still over the element, so moving outside
	/// during a press makes it false.
	/// </summary>
	public bool IsPressed { get { return interactable && pointerDown && pointerInsideButton; }}
	public bool IsDragging { get { return interactable && mIsDragging; }}
	public Vector2 Origin { get { return origin; }}
	public Vector2 Delta { get { return delta; }}

	public Action<Vector2> OnDeltaChanged;

	/// <summary>
	/// Clears any leftover press flags so a re-enabled control does not start out pressed.
	/// </summary>
	void OnEnable()
	{
		pointerDown = false;
		pointerInsideButton = false;
	}
	
	// IPointerDownHandler
	public virtual void OnPointerDown(PointerEventData data)
	{
		isConsumed = false;
		pointerDown = true;
	}
	
	// IPointerUpHandler
	public virtual void OnPointerUp(PointerEventData data)
	{
		pointerDown = false;
	}

	// IPointerExitHandler
	public virtual void OnPointerExit(PointerEventData data)
	{
		pointerInsideButton = false;
	}
	
	// IPointerEnterHandler
	public virtual void OnPointerEnter(PointerEventData data)
	{
		pointerInsideButton = true;
	}

	// IBeginDragHandler
	public virtual void OnBeginDrag(PointerEventData data)
	{
		if(scrollRect != null) {
			scrollRect.OnBeginDrag(data);
		}
		mIsDragging = true;
	}

	// IEndDragHandler
	public virtual void OnEndDrag(PointerEventData data)
	{
		if(scrollRect != null) {
			scrollRect.OnEndDrag(data);
		}
		mIsDragging = false;
	}

	// any input controller that consumes it's input should have this called
	public virtual void ConsumeInput()
    {
		isConsumed = true;
	}

	// IDragHandler
	public virtual void OnDrag(PointerEventData data)
	{
		// The offset is measured from the origin set in OnInitializePotentialDrag, not from the
		// previous frame; for example, origin (100,100) and pointer (130,90) give (30,-10).
		delta = data.position - origin;
		if(scrollRect != null) {
			scrollRect.OnDrag(data);
		}
		RaiseOnPositionChanged(delta);
	}

	// IScrollHandler
	public virtual void OnScroll(PointerEventData data)
	{
		if(scrollRect != null) {
			scrollRect.OnScroll(data);
		}
	}

	// IInitializePotentialDragHandler
	public virtual void OnInitializePotentialDrag(PointerEventData data)
	{
		if(scrollRect != null) {
			scrollRect.OnInitializePotentialDrag(data);
		}
		origin = data.position;
	}

	public virtual void RaiseOnPositionChanged(Vector2 delta)
	{
		if(OnDeltaChanged != null) {
			OnDeltaChanged(delta);
		}
	}
}
