/*
 * Rate-app prompt whose three buttons all close the popup; No also stops future prompts, and Yes
 * launches the rating flow through RateAppManager.
 */
using UnityEngine;

namespace com.dalvalin.space
{
    /// <summary>
    /// rate app popup
    /// </summary>
    public class RateAppPopup : PopupBase
    {
        public void OnNoPressed()
        {
            RateAppManager.Instance.DontPromptAnyMore();
            OnExitPressed();
        }

        public void OnYesPressed()
        {
            RateAppManager.Instance.LaunchRateApp();
            OnExitPressed();
        }

        public void OnRemindMeLaterPressed()
        {
            OnExitPressed();
        }
    }
}
