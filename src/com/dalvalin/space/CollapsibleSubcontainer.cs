using UnityEngine;

namespace com.dalvalin.space
{
    /// <summary>
    /// A section of a ToggleGroupSwitchable whose panel opens and closes.
    /// </summary>
    public class CollapsibleSubcontainer : MonoBehaviour
    {
        public GameObject panel;

        public void setPanelOpen(bool open)
        {
            panel.SetActive(open);
        }
    }
}
