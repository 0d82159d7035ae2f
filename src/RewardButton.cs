/*
 * Drives a free-reward store button that can show an enabled or a "not available" state. SetData
 * fills the labels, image and press callback, then calls EnableDisableButton. That method switches
 * saturation, text colours, the dim overlay and whether the button can be clicked. Other callers
 * can flash the overlay text, force the overlay state, or schedule an enable or disable after a
 * delay through a tracked coroutine. SetData and WaitThenEnableDisableButton both cancel any
 * pending delayed toggle first.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections;

using com.dalvalin.space;

public class RewardButton : StoreButton {
    public Button rewardButton;
    public Image notAvailableOverlay;
    public Text notAvailableText;
    public Button overlayButton;

    private readonly Color disabledColor = new Color(155f / 255f, 155f / 255f, 155f / 255f);
    private readonly Color enabledColor = Color.black;
    private readonly float fullOverlayAlpha = 0.85f;
    /// <summary>
    /// Holds the overlay alpha seen at the last SetData. EnableDisableOverlayText restores this
    /// value when it hides the overlay text.
    /// </summary>
    private float orgOverlayAlpha;

    private Coroutine enableCoroutine;

    public void SetData(string imagePath, string rewardLabelString, string priceLabelString, System.Action onPressed,
        bool enabled, string notAvailText = "", string overlayText = "NOT\nAVAILABLE")
    {
        // Cancels a pending delayed toggle so it cannot override the state set from the new data.
        if (enableCoroutine != null) {
            StopCoroutine(enableCoroutine);
        }

        rewardButton.onClick.RemoveAllListeners();
        rewardLabels[0].text = rewardLabelString;
        priceLabel.text = priceLabelString;
        // With the button disabled and a non-empty notAvailText, the reward label is blanked and
        // the price label shows that text. An empty notAvailText leaves both labels unchanged.
        if (!enabled) {
            if(!string.IsNullOrEmpty(notAvailText)) {
                rewardLabels[0].text = string.Empty;
            }
            if (!string.IsNullOrEmpty(notAvailText)) {
                priceLabel.text = notAvailText;
            }
        }
        image.SetData(imagePath, DownloadType.WWW);
        if(onPressed != null) {
            rewardButton.onClick.AddListener(delegate { onPressed(); });
        }
        // This must be read before any flash changes the overlay colour, or the raised alpha would
        // be stored as the original.
        orgOverlayAlpha = notAvailableOverlay.color.a;
        notAvailableText.text = overlayText;
        EnableDisableButton(enabled);
        // Replaces the base data with a bare StoreData whose key is "free". The two overrides
        // below make this button skip the expiry-label and end-time paths of StoreButton.
        mData = new StoreData {
            key = "free"
        };
    }

    public override void UpdateTimeRemainingLabel() {}

    public override bool CheckTime(long currentTime) {
        return false;
    }

    /// <summary>
    /// The enabled flag here means "overlay text shown", so it is inverted for the button. The
    /// order of the steps matters: EnableDisableButton always hides the overlay text and, when
    /// disabling, adds an overlay listener. This method then removes that listener and turns the
    /// text back on.
    /// </summary>
    public void EnableDisableOverlayText(string overlayText, bool enabled) {
        EnableDisableButton(!enabled);
        if (enabled) {
            overlayButton.onClick.RemoveAllListeners();
            OnNotAvailabledOverlayPressed(1000);
        } else {
            notAvailableOverlay.color = new Color(notAvailableOverlay.color.r, notAvailableOverlay.color.g, notAvailableOverlay.color.b, orgOverlayAlpha);
        }
        notAvailableText.gameObject.SetActive(enabled);
        notAvailableText.text = overlayText;
    }
    /// <summary>
    /// Runs the shared show-temporarily routine on the overlay and its text. It starts from the
    /// current alpha and targets 0.85, is keyed by this object's instance ID, and is cancelled with
    /// the game object.
    /// </summary>
    public void OnNotAvailabledOverlayPressed(float duration) {
        MovementEffects.Timing.RunCoroutineSingleton(ImageUtilities._ShowTemporarily(0.2f, duration, notAvailableOverlay, 
            notAvailableOverlay.color.a, fullOverlayAlpha, notAvailableText, 0f, fullOverlayAlpha).CancelWith(this.gameObject), 
            this.gameObject.GetInstanceID(), false);
    }
    /// <summary>
    /// Disabling desaturates the image to 0.2, greys both labels, shows the overlay and makes the
    /// overlay clickable with a flash of 4. Enabling reverses each of these and clears the overlay
    /// listeners.
    /// </summary>
    public void EnableDisableButton(bool enabled) {
        if (!enabled) {
            image.SetSaturation(0.2f);
            rewardLabels[0].color = disabledColor;
            priceLabel.color = disabledColor;
            overlayButton.onClick.AddListener(delegate { OnNotAvailabledOverlayPressed(4); });
        } else {
            image.SetSaturation(1f);
            rewardLabels[0].color = enabledColor;
            priceLabel.color = enabledColor;
            overlayButton.onClick.RemoveAllListeners();
        }

        notAvailableOverlay.gameObject.SetActive(!enabled);
        notAvailableText.gameObject.SetActive(false);
        // Only the Button component is toggled, so the object stays visible while clicks are
        // ignored.
        rewardButton.enabled = enabled;
    }

    /// <summary>
    /// Only one delayed toggle can be pending at a time, and a new call replaces the old one.
    /// </summary>
    public void WaitThenEnableDisableButton(float duration, bool enabled) {
        if (enableCoroutine != null) {
            StopCoroutine(enableCoroutine);
        }

        enableCoroutine = StartCoroutine(DelayEnableDisableButton(duration, enabled));
    }

    private IEnumerator DelayEnableDisableButton(float duration, bool enabled) {
        yield return new WaitForSeconds(duration);
        // If the object was deactivated during the wait, the toggle is dropped rather than applied
        // to a hidden button.
        if (gameObject.activeInHierarchy) {
            EnableDisableButton(enabled);
        }
    }

}
