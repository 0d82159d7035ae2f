/*
 * Filters a string list as the user types and reports the chosen entry. SetData keeps the full
 * list and fills the grid. Each edit of the input field installs a row-highlight callback, opens
 * the content and rebuilds the grid from the entries that contain the trimmed text. OnSubmit
 * passes the top remaining row to OnValueSubmit, then clears the field and closes.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class UIDropdown : MonoBehaviour
{
	public static readonly string searchGroupString = "<color=#0D7990FF>{0}:</color> {1}";

	public GameObject dropdownRowPrefab;
	public Toggle dropdownToggle;
	public InputField inputField;
	
	public System.Action<string> OnValueSubmit;
	
	public GameObject content;
	public UIGrid grid;
	
	public System.Action<object> OnClicked;
	public Func<object, string> DisplayItem;
	private bool mInitialized = false;
	private RectTransform rectTransform;
	private List<string> mList;
	public GameObject divider;
	
	/// <summary>
	/// Runs once, because SetData guards it with mInitialized, so the edit listener is never added
	/// twice.
	/// </summary>
	private void Init()
	{
		if (rectTransform == null)
		{
			rectTransform = GetComponent<RectTransform>();
		}

		if (this.inputField != null)
		{
			this.inputField.onValueChanged.AddListener(OnInputFieldEdit);
		}
	}

	public void SetData(List<string> list)
	{
		if (!mInitialized)
		{
			mInitialized = true;
			Init();

		}
		
		mList = list;
		grid.AddList(list, dropdownRowPrefab);

		grid.Refresh();
	}

	public void SetGroupData(List<object> groups){

	}
	
	public void ToggleDropDown(bool b)
	{
		content.SetActive(b);
	}
	
	public void OnInputFieldEdit(string s)
	{
		// Replaces any earlier callback and captures the current text s; Replace colours every
		// exact-case copy of the first match, so "Apple pie" with s "p" colours both lowercase
		// p's.
		grid.OnSetRow = (row) =>
			{
				var label = row.GetComponent<UIDropdownRow>().label;
				var content = label.text;

				if (!string.IsNullOrEmpty(s) && !string.IsNullOrEmpty(content))
				{
					Match m = Regex.Match(content, Regex.Escape(s), RegexOptions.IgnoreCase);
					if (m.Success)
					{
						int strartIndex = m.Index;
						
						string color = content.Substring(strartIndex, s.Length);
						
						content = content.Replace(color, "<color=#000000ff>" + color + "</color>");
						label.text = content;
					}
				}
			};
		
		ToggleDropDown(true);
		Refresh();
	}
	
	private void Refresh()
	{
		var input = inputField.text.Trim();

		// Case-insensitive containment: the input " ab " trims to "ab" and keeps "CAB"; empty
		// input keeps everything.
		Predicate<string> predicate = (rowData) =>
		{
			return string.IsNullOrEmpty(input) || rowData.ToUpper().Contains(input.ToUpper());
		};

		grid.Clear();
		
		var filteredList = mList.FindAll(predicate);
		grid.AddList(filteredList, dropdownRowPrefab);
	}

	public void OnSubmit()
	{
		// The as cast yields null when the top data is not a string.
		var topRow = grid.GetTopData() as string;
		OnOptionClicked(topRow);
	}

	public void OnOptionClicked(string s)
	{
		if (OnValueSubmit != null)
		{
			OnValueSubmit(s);
		}
		
		// Clearing the text can raise onValueChanged, which reopens the dropdown, so
		// ToggleDropDown(false) must come after it.
		inputField.text = string.Empty;
		ToggleDropDown(false);
	}
}
