using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A tab toggle of a TabController, coloured by its state whenever the toggle changes.
/// </summary>
[RequireComponent(typeof(Toggle))]
public class UITab : MonoBehaviour
{
    public Graphic background;
    public Text label;

    private ToggleColors colors;

    public ToggleColors Colors
    {
        set { colors = value; }
    }

    public Toggle Toggle
    {
        get { return GetComponent<Toggle>(); }
    }

    void Awake()
    {
        Toggle.onValueChanged.AddListener(isOn =>
        {
            SetBGColor(isOn);
            SetTextColor(isOn);
        });
    }

    public void SetBGColor(bool isOn)
    {
        background.SetColor(colors.GetBGColor(isOn));
    }

    public void SetTextColor(bool isOn)
    {
        label.SetColor(colors.GetTextColor(isOn));
    }
}
