/*
 * Shows, positions and labels a button and re-enables it. It removes runtime click listeners
 * before adding the new action, so repeated calls don't stack handlers, and a null action leaves
 * no runtime handler.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace com.dalvalin.space
{
	public class SpawnerSaveButton : MonoBehaviour 
	{
		public Text buttonText;
		public Button button;
		public RectTransform rectTrans;
		
		public void SetData(Vector3 position, string text, Action onClicked)
		{
			gameObject.SetActive(true);
			button.interactable = true;
			rectTrans.anchoredPosition = position;
			button.onClick.RemoveAllListeners();
			if(onClicked != null)
				button.onClick.AddListener(() => {onClicked();});
			buttonText.text = text;
		}
	}
}
