/*
 * A popup where the player types a name, pre-filled with the current one. Every edit is filtered
 * through TextFormat.ValidateName, and the result is submitted through UserManager.SetUserName.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using MovementEffects;

namespace com.dalvalin.space {
	public class TutorialNameEntry : PopupBase
	{
		public InputField inputField;

		private void Start ()
		{
			inputField.text = UserManager.UserName;
			inputField.ActivateInputField ();
			inputField.onValueChanged.AddListener(OnInputFieldChanged);
		}
		
		public void OnSubmitName(string s)
		{
			s = s.Trim();

			// A blank or all-space entry puts the current name back in the field, and SetUserName
			// still receives the trimmed value s.
			if(string.IsNullOrEmpty(s))
			{
				inputField.text = UserManager.UserName;
				OnInputFieldChanged (UserManager.UserName);
			}
			UserManager.SetUserName(inputField, s, false);
		}

		void OnDestroy () {
			inputField.onValueChanged.RemoveListener(OnInputFieldChanged);
		}
		
		public void OnInputFieldChanged(string s)
		{
			string sNew = TextFormat.ValidateName(s);

			// Writes back only when validation changed the text, because setting text raises
			// onValueChanged and re-enters this method.
			if (s != sNew) {
				inputField.text = sNew;
			}
		}
		
	}
}
