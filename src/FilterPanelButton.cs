/*
 * Holds a filter-menu row's two labels and its owning main-row button.
 */
using UnityEngine;
using UnityEngine.UI;

public class FilterPanelButton : MonoBehaviour
{
    public Text mainText;
    public Text rightText;
    [HideInInspector]
    public Button parentButton;
}
