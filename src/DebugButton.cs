using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Only holds references to the parts of a debug overlay button; the overlay sets them up.
/// </summary>
public class DebugButton : MonoBehaviour
{
    public Button button;
    public Text nameLabel;
    public Image image;
}
