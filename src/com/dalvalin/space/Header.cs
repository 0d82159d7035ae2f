using UnityEngine;
using UnityEngine.UI;

namespace com.dalvalin.space
{
    /// <summary>
    /// The header overlay. Its help button opens the help popup; the tutorial hides the content
    /// while it runs.
    /// </summary>
    public class Header : MonoBehaviour
    {
        public GameObject content;
        public Button helpButton;

        void Awake()
        {
            helpButton.onClick.AddListener(OnHelpPressed);
        }

        public void ShowContent(bool show)
        {
            content.SetActive(show);
        }

        private void OnHelpPressed()
        {
            PopupManager.Instance.QueuePopup("HelpPopup", popup => popup.SetData(null));
        }
    }
}
