/*
 * Configures a reusable UI button from a plain Data value (label text, button and text colours,
 * and an optional press callback), then makes the button visible.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class GenericButton : MonoBehaviour {
    public struct Data {        
        public string buttonName;
        public Color buttonColor;
        public Color textColor;
        public Action OnPressed;

		/// <summary>
		/// Defaults give a white button with black text and no callback when none is passed.
		/// </summary>
		public Data(string _buttonName = "", Action _OnPressed = null) {
			buttonName = _buttonName;
			OnPressed = _OnPressed;
			buttonColor = Color.white;
			textColor = Color.black;
		}

		public Data(string _buttonName, Action _OnPressed, Color _buttonColor, Color _textColor) {
			buttonName = _buttonName;
			OnPressed = _OnPressed;
			buttonColor = _buttonColor;
			textColor = _textColor;
        }
    }

	public Button button;
	public Text buttonLabel;
	public GameObject divider;

	public void SetData(Data data) {
		button.image.color = data.buttonColor;
		SafeSet.SetText(buttonLabel, data.buttonName);
		buttonLabel.color = data.textColor;
		// Listeners are cleared first so a reused button never also fires a callback from an
		// earlier SetData.
		button.onClick.RemoveAllListeners();
		if (data.OnPressed != null) {
			SafeSet.AddListener(button, () => data.OnPressed());
		}
		gameObject.SetActive(true);
	}
}
