using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Class to switch toggle state using a 2-spritesheet spritesheet.
/// Won't work with a single spritesheet, because Unity just greys it out for the inactive state
/// when using the provided toggle prefab, which is undesired.
/// </summary>
public class SwapToggle : MonoBehaviour
{
	/// <summary>
	/// The sprite to swap to when the toggle is on.
	/// </summary>
	public Graphic active;

	/// <summary>
	/// The sprite to swap to when the toggle is off.
	/// </summary>
	public Graphic inactive;

	/// <summary>
	/// Called when the toggle changes.
	/// </summary>
	public Toggle.ToggleEvent OnToggleChanged;

	/// <summary>
	/// Starts off; OnEnable pushes this state to the graphics and listeners.
	/// </summary>
	private bool mState;

	private void OnEnable() 
	{
		SetState();
	}

	public bool IsOn
	{
		get
		{
			return mState;
		}

		set 
		{
			// Same value does nothing, so OnToggleChanged fires only on a real change (or on
			// enable or an explicit SetState).
			if (mState == value)
				return;

			mState = value;
			SetState();
		}
	}

	/// <summary>
	/// Shows exactly one of the two graphics and always raises OnToggleChanged, even when nothing
	/// changed.
	/// </summary>
	public void SetState() 
	{
		active.gameObject.SetActive(mState);
		inactive.gameObject.SetActive(!mState);

		OnToggleChanged.Invoke(mState);
	}
	
	public void Toggle() 
	{
		IsOn = !mState;
	}
}
