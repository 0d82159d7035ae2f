/*
 * Keeps a label showing the slider's value to at most two decimals, so 1.234 shows as 1.23.
 */
using UnityEngine;
using UnityEngine.UI;

public class DebugSlider : MonoBehaviour
{
	public Slider slider;
	public Text nameLabel;
	public Text valueLabel;

	void Awake() 
	{
		slider.onValueChanged.AddListener(UpdateValueLabel);
	}

	void UpdateValueLabel(float f)
	{
		valueLabel.text = f.ToString("0.##");
	}
}
