/*
 * Popup that dismisses itself when OK is pressed and then invokes every callback added through
 * SetPressedEvent, which adds handlers rather than replacing them.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class NewUpdatePopup : PopupBase
{
	Action pressedEvent;

	public override void SetData(object o)
	{

	}

	public override object GetData()
	{
		return null;
	}

	public void SetPressedEvent(Action newEvent)
	{
		pressedEvent += newEvent;
	}

	public void OnOkPressed()
	{
		PopupManager.Instance.DismissPopup();

		if (this.pressedEvent != null)
		{
			this.pressedEvent.Invoke();
		}
	}
}
