/*
 * Turns the pressed flag of the required InputController into tap, hold and release callbacks, and
 * tints a set of graphics to match. Update polls the controller each frame and compares it with
 * last frame's wasPressed to find press and release edges. While held it advances heldTimer, and
 * it crossfades every entry in Graphics to the ColorBlock colour for the pressed or normal state.
 * heldTimer is -1 whenever no hold is in progress, and OnEnable clears the edge state so a
 * re-enabled button cannot report a release from before it was disabled.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;


[RequireComponent(typeof(InputController))]
public class ButtonBase : MonoBehaviour , IPointerExitHandler
{
    public enum State { Normal, Highlighted, Pressed, Disabled};

    public ColorBlock colors;

	protected InputController controller;
	protected bool wasPressed = false;
	/// <summary>
	/// -1 means "not held"; it is set to 0 on the press frame and grows by Time.deltaTime on each
	/// later held frame.
	/// </summary>
	protected float heldTimer = -1.0f;

	public Action OnTapped;
	public Action<float> OnHeld;
	public Action OnMaxHeldReached;
	public Action OnRelease;

	public Graphic[] Graphics;
	
	public float HeldTime
	{ 
		get { return heldTimer; } 
	}
	

	//--- Functions -------------------------------
	protected virtual void Awake()
	{
		controller = GetComponent<InputController>();
	}

    private void OnEnable()
    {
        wasPressed = false;
        heldTimer = -1.0f;
    }
    public virtual void OnPointerExit(PointerEventData data)
    {
        heldTimer = -1.0f;
    }

    protected void Update()
	{
		bool isPressed = controller.IsPressed;
		DoStateTransition(isPressed ? State.Pressed : State.Normal, false);

		if (isPressed)
		{
			// Check for tap
			if (!wasPressed)
			{
				heldTimer = 0.0f;
				RaiseOnTapped();
			}
			else
			{
				heldTimer += Time.deltaTime;

                RaiseOnHeld();
			}
		}
		else 
		{
			// Check for release
			if (wasPressed)
			{
				// A release that the controller marked as consumed skips OnRelease, but the timer
				// is still reset.
				if (!controller.IsConsumed)
				{
					RaiseOnRelease();
				}
				heldTimer = -1.0f;
			}
		}
        // Raised every frame with the current timer, so listeners also receive -1 while nothing is
        // held.
        RaiseOnHeld();

        wasPressed = isPressed;
	}

    public virtual void RaiseOnTapped()
    {
        if (OnTapped != null) { OnTapped(); }
    }

    public virtual void RaiseOnHeld()
    {
        if (OnHeld != null) { OnHeld(heldTimer); }
    }

    public void RaiseMaxHeldEvent()
    {
        if(OnMaxHeldReached != null) { OnMaxHeldReached(); }
    }

    public void RaiseOnRelease()
    {
        if (OnRelease != null) {OnRelease(); }
    }

	protected void DoStateTransition(State state, bool instant)
    {
        Color color;
        switch (state)
		{
		case State.Normal:		color = colors.normalColor; break;
        case State.Highlighted: color = colors.highlightedColor; break;
		case State.Pressed:		color = colors.pressedColor; break;
		case State.Disabled:	color = colors.disabledColor; break;
		default:				color = Color.black; break;
        }
        if (gameObject.activeInHierarchy)
        {
            // Skipped while the object is inactive in the hierarchy; the state colour is scaled by
            // colorMultiplier before fading.
            ColorTween(color * colors.colorMultiplier, instant);
        }
    }
	
    void ColorTween(Color targetColor, bool instant)
    {
        foreach (var item in Graphics)
        {
            // Zero duration when instant, otherwise fadeDuration; the fade ignores Time.timeScale
            // and also fades alpha.
            item.CrossFadeColor(targetColor, instant ? 0f : colors.fadeDuration, true, true);
        }
    }
    void Reset()
    {
        colors = ColorBlock.defaultColorBlock;
    }
}
