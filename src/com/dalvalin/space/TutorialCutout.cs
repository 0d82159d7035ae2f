/*
 * Places a tutorial highlight over a target UI element every frame, or shows only a shadow when
 * there is no target. Presses on the cutout are forwarded to the owning TutorialPopup.
 */
using UnityEngine;
using UnityEngine.UI;

namespace com.dalvalin.space {
	public class TutorialCutout : MonoBehaviour {
		[HideInInspector]
		public TutorialPopup tutorialPopup;

		public CanvasGroup canvasGroup;
		public CanvasGroupFade fader;
		public CanvasGroup ringGroup;
		public GameObject mask;
		public RectTransform shadowOnly;
		public RectTransform center;
		public GameObject bg;
		public Vector3 offset;

		RectTransform thingToFollow;

		/// <summary>
		/// A null target hides the center cutout and shows shadowOnly. Calling Update at once
		/// positions the cutout without waiting a frame.
		/// </summary>
		public void Follow(RectTransform thing, bool showBG = true) {
			thingToFollow = thing;

			shadowOnly.gameObject.SetActive(thingToFollow == null);
			center.gameObject.SetActive(thingToFollow != null);
			bg.SetActive (showBG);

			Update();
		}

		void Update() {
			if(thingToFollow != null) {
				center.position = thingToFollow.position;
				// The offset is applied in local space after the cutout matches the target's world
				// position.
				center.localPosition += offset;
			}
		}

		public void OnButtonPressed() {
			tutorialPopup.OnCutoutPressed();
		}

		public void SetFillAlpha(float a) {
			Color fillColor = Color.black;
			fillColor.a = a;
			shadowOnly.GetComponent<Image>().color = fillColor;
		}

		public void RestoreDefaults()
		{
			offset = Vector3.zero;
			center.sizeDelta = new Vector2 (160f,160f);
		}
	}
}
