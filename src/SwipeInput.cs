/*
 * Turns drags on the same object into one-shot swipe callbacks, using the InputController's
 * pressed and consumed state. Each drag's per-frame movement is compared with dragThreshold. The
 * first direction that exceeds it fires and consumes the controller's input, so later drags in the
 * same press raise nothing.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(InputController))]
public class SwipeInput : MonoBehaviour, IDragHandler, IInitializePotentialDragHandler, IPointerDownHandler
{
	protected Animator animator;
	protected bool pointerDown = false;
	protected bool pointerInsideButton = false;
	public static float dragThreshold = 20;
	public Action OnSwipeLeft, OnSwipeRight, OnSwipeUp, OnSwipeDown;
	public Action<Vector2> OnDeltaChanged;
	protected Vector2 origin;
	protected Vector2 delta;
	public InputController controller;
	
	public Vector2 Origin{ get {return origin;} }
	
	// IInitializePotentialDragHandler
	public virtual void OnInitializePotentialDrag(PointerEventData data)
	{
		origin = data.position;
	}
	
	// IDragHandler
	public virtual void OnDrag(PointerEventData data)
	{
		delta = data.position - origin;
		OnDragHandler(data.delta);
	}
	
	// IPointerDownHandler
	public virtual void OnPointerDown(PointerEventData data)
	{
		origin = Vector2.zero;
	}
	
	/// <summary>
	/// Horizontal movement is checked before vertical, so a movement of (25,-30) reports right, not
	/// down.
	/// </summary>
	public void OnDragHandler(Vector2 delta)
	{
		if(controller.IsPressed && !controller.IsConsumed)
		{
			if(delta.x > dragThreshold) {
				RaiseSwipeEvent(OnSwipeRight);
			}
			else if(delta.x < -dragThreshold) {
				RaiseSwipeEvent(OnSwipeLeft);
			}
			else if(delta.y < -dragThreshold) {
				RaiseSwipeEvent(OnSwipeDown);	
			}
			else if(delta.y > dragThreshold) {
				RaiseSwipeEvent(OnSwipeUp);
			}
		}
	}
	
	public virtual void RaiseSwipeEvent(Action action)
	{
		controller.ConsumeInput();
		
		if(action != null) {
			action();
		}
	}
}
