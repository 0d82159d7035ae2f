/*
 * Shows one suggestion string in a dropdown row. A click passes that string to the nearest parent
 * UIDropdown's OnOptionClicked.
 */
using UnityEngine;
using UnityEngine.UI;

public class FilterSuggestion : UIRowBase 
{
	public Text label;
	
	// Data.
	private string mData;
	
	protected override object GetData ()
	{
		return mData;
	}
	
	protected override void SetData (object o)
	{
		mData = o as string;
		label.text = mData;
	}
	
	public void OnClicked()
	{
		Util.FindComponentInParents<UIDropdown>(gameObject).OnOptionClicked(mData);
	}
}
