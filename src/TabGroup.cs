/*
 * Keeps track of the Tab children directly under this object and fires their activated or
 * deactivated events so that one tab is active at a time.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Represents a single set of tab buttons.
/// Manages the activation state/events of its children.
/// </summary>
[RequireComponent(typeof(ToggleGroup))]
public class TabGroup : MonoBehaviour {
    private List<Tab> tabs = new List<Tab>();
    /// <summary>
    /// Holds -1 until a toggle is set. It is public and serialized, but writing to the ActiveToggle
    /// property goes through SetToggle with force set.
    /// </summary>
    public int activeToggle = -1;
	public int ActiveToggle {
		get {
			return activeToggle;
		}
		set {
			SetToggle(value, true);
		}
	}
	/// <summary>
	/// Only direct children with a Tab component are registered, and each gets its position in the
	/// list as its index.
	/// </summary>
	void Awake() {
		foreach(Transform t in this.transform) {
			Tab tab = t.GetComponent<Tab>();
			if (tab!=null) {
				tab.SetGroup(this);
				tab.SetIndex(tabs.Count);
				tabs.Add(tab);
			}
		}
	}

	public void Refresh() {
		SetToggle(activeToggle, true);
	}

	public void SetToggle(int index, bool force = false) {
		// Negative values clamp to 0. An index equal to the tab count matches no tab, so every tab
		// is deactivated and activeToggle keeps its old value.
		index = Mathf.Clamp(index, 0, tabs.Count);

		// Selecting the tab that is already active forwards the press to the parent UIScrollHeader
		// instead of firing events again.
		if(activeToggle == index && !force) {
            GetComponentInParent<UIScrollHeader>().OnPressed();
            return;
        }

		int count = tabs.Count;
		for (int i = 0; i < count; i++)
		{
			var isActive = i == index;
			
			if (isActive) {
				activeToggle = i;
				tabs[i].OnActivated.Invoke();
				continue;
			}
			tabs[i].OnDeactivated.Invoke();
		}
	}
}
