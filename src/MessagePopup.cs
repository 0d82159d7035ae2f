/*
 * Popup that holds a header text field and a body text field.
 */
using UnityEngine;
using UnityEngine.UI;

public class MessagePopup : PopupBase
{
	public Text headerLabel;
	public Text bodyLabel;


	public override void SetData(object o)
	{

	}

	public override object GetData()
	{
		return null;
	}
}
