/*
 * Only holds references to a toggle and its name label.
 */
using UnityEngine;
using UnityEngine.UI;

public class DebugToggle : MonoBehaviour 
{
	public Text nameLabel;
	public Toggle toggle;
}
