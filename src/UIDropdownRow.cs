/*
 * A dropdown row finds its nearest UIDropdown parent once and caches it. It shows its data through
 * DisplayItem, leaving the label unchanged without one, and hands the data to OnClicked on click.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIDropdownRow : UIRowBase
{
	public Text label;
	
	private object mData;
	private UIDropdown dropdown;
	
	protected override object GetData()
	{
		return mData;
	}
	
	protected override void SetData(object o)
	{
		if (dropdown == null)
		{
			dropdown = Util.FindComponentInParents<UIDropdown>(gameObject);
		}

		mData = o;

		if (dropdown != null && dropdown.DisplayItem != null)
		{
			label.text = dropdown.DisplayItem(mData);
		}
	}
	
	public void OnClicked()
	{
		if (dropdown != null && dropdown.OnClicked != null)
		{
			dropdown.OnClicked(mData);
			dropdown.ToggleDropDown(false);
		}
	}
}
