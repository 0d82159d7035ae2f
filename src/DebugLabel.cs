using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A named value on the debug overlay, read from SetText every frame.
/// </summary>
public class DebugLabel : MonoBehaviour
{
    public Text nameLabel;
    public Text valueLabel;
    public Func<string> SetText;

    void Update()
    {
        valueLabel.text = SetText();
    }
}
