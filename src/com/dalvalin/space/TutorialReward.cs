using UnityEngine.UI;

namespace com.dalvalin.space
{
    /// <summary>
    /// The popup that ends the new user tutorial; its close button dismisses it.
    /// </summary>
    public class TutorialReward : PopupBase
    {
        public Button closeButton;

        public override void Awake()
        {
            base.Awake();
            closeButton.onClick.AddListener(OnExitPressed);
        }
    }
}
