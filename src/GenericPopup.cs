/*
 * Shows a popup with a title, body text, optional bold text, optional close button and a row of
 * buttons. A Message is either filled in by hand or parsed from a dictionary. SetData copies it
 * onto the labels and fills the button slots in order.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using com.dalvalin.space;

public class GenericPopup : PopupBase
{
    public class Message
    {
        public string title;
        public string text;
        public string boldText;        
        public GenericButton.Data[] buttonDatas;
        public bool showCloseButton;
        public bool parseSuccess;
        public Message() { }
		/// <summary>
		/// With null data no field is set. Otherwise one button is made whose press calls
		/// PopupManager.Instance.DismissPopup.
		/// </summary>
		public Message(Dictionary<string, object> data) {
			if (data != null) {
				title = Util.GetString(data, "title", string.Empty);
				boldText = Util.GetString(data, "boldText", string.Empty);
				text = Util.GetString(data, "text", string.Empty);
				var buttonText = Util.GetString(data, "buttonText", "CONTINUE \uE005");
				buttonDatas = new GenericButton.Data[] {
					new GenericButton.Data(buttonText, PopupManager.Instance.DismissPopup)
				};
			}
		}
    }

	public GameObject closeButton;
	public Text headerLabel;
    public Text boldBodyLabel;
	public Text bodyLabel;
	public GenericButton[] buttons;

	private Message mData;

    public override void SetData(object o)
    {
        mData = o as Message;
        if (mData == null) return;

        SafeSet.SetText(headerLabel, mData.title.ToUpper());
        SafeSet.SetText(bodyLabel, mData.text);
        if (!string.IsNullOrEmpty(mData.boldText))
        {
            SafeSet.SetText(boldBodyLabel, mData.boldText);
        }
        SafeSet.SafeSetActive(boldBodyLabel, !string.IsNullOrEmpty(mData.boldText));
        SafeSet.SafeSetActive(closeButton, mData.showCloseButton);

		SetButtons(mData.buttonDatas);
    }

    public override object GetData()
    {
        return mData;
    }

	/// <summary>
	/// Slot i gets buttonDatas[i] if there is one and is hidden otherwise. The divider shows on
	/// every filled slot but the last. For example, two datas and three slots put a divider on slot
	/// 0 only and hide slot 2.
	/// </summary>
	private void SetButtons (GenericButton.Data[] buttonDatas) {
		for (int i = 0; i < buttons.Length; ++i) {
			if (buttonDatas != null && buttonDatas.Length > i) {
				buttons[i].SetData( buttonDatas[i]);
				SafeSet.SafeSetActive(buttons[i].divider, i != buttonDatas.Length-1);
			} else {
				buttons[i].gameObject.SetActive(false);
			}
		}
	}
}
