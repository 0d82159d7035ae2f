/*
 * Keeps a row of toggle tabs in step with a matching array of screens, pairing each tab with the
 * screen at the same index. Awake gives every tab the shared colors, switches on tab 0 and shows
 * only screen 0. Afterwards, a toggle turning on finds the tab that is on, moves the selector to
 * it and shows only its screen.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent (typeof (ToggleGroup))]
public class TabController : MonoBehaviour {

	//Script is for toggle tabs: applying colors on state change
	//and selecting state of toggle when window/tab is changed

	public ToggleColors toggleColors;
	public UITab[] tabs;
	public GameObject[] screens;

	public Selector selector;

	void Awake()
	{
		for (int i = 0; i < tabs.Length; ++i)
		{
			if(tabs[i] != null)
			{
				tabs[i].Colors = toggleColors;
			}
		}

		// Only index 0 starts on, and its colors are set here directly rather than left to the
		// toggle's state change.
		for(int i = 0; i < tabs.Length; ++i)
		{
			if(tabs[i] != null)
			{
				bool isOn = i == 0;
				tabs[i].Toggle.isOn = isOn;
				tabs[i].SetBGColor(isOn);
				tabs[i].SetTextColor(isOn);
			}
		}

		for(int i = 0; i < screens.Length; ++i)
		{
			SafeSet.SafeSetActive(screens[i], i == 0);

		}
	}

	//Set Toggle
	public void Set(int index)
	{
		tabs[index].Toggle.isOn = true;
	}

	//Change Window
	public void OnTogglePressedHandler(bool b)
	{
		if(b)
		{
			// Stays -1 if no toggle is on, and then every screen is hidden. If several are on, the
			// last one wins.
			int temp = -1;
			for (int i = 0; i < tabs.Length; ++i)
			{
				if(tabs[i].Toggle.isOn)
				{
					temp = i;
				}
			}

			if(selector)
			{
				selector.MoveIndicator(temp, 1000f, false);
			}

			for (int i = 0; i < screens.Length; ++i)
			{

                SafeSet.SafeSetActive(screens[i], i == temp);
			}
		}


	}

}
