/*
 * One term in a chain of furniture filters, also shown as a text label. resultList is computed
 * lazily. It starts from the previous term's results, or from sourceList or
 * ItemManager.availableItems for the first term. It is narrowed by each constraint in the order
 * added, then by the optional bounding box, and cached until a setter or SetDirty raises
 * _resultsHaveChanged. A change to the previous term does not mark this term dirty by itself;
 * SetDirty covers that case.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace com.dalvalin.space {
public class FilterButton : MonoBehaviour
{
	#region Unity Inspector
	public Text label;
	public Button button;
	public Text endSymbol;

	public bool disabled;

	public List<FurnitureData> sourceList;
	public SearchBar.FilterDataSeed mySeed;
	#endregion
	
	#region Variable Declarations
    const string ENDING_TEXT = " |\uE007 ";
    readonly List<Constraint> _searchConstraints = new List<Constraint>();
	FilterGroup _boundingBoxGroup;
	Vector3 _boundingBox = Vector3.zero;

	readonly List<string> _displayElements = new List<string>();

	float _maximumWidth = 0;

	/// <summary>
	/// Starts true, so the first read of resultList always computes.
	/// </summary>
	bool _resultsHaveChanged = true;
	List<FurnitureData> _resultList = new List<FurnitureData>();

	FilterButton _previousTerm = null;
	#endregion
	
	#region Public API
	public FilterButton(){}
	public FilterButton(string display)
	{
		AddDisplayElement(display);
	}

	public FilterButton(FilterGroup searchGroup, long searchID, bool invert, string display=null)
	{
		_searchConstraints.Add(new Constraint(){SearchGroup=searchGroup, ID=searchID, IsInverted=invert});
		AddDisplayElement(display);
	}

	public float maximumWidth
	{
		get { return _maximumWidth; }
		set
		{
			_maximumWidth = value;
			UpdateDisplayString();
		}
	}

	public FilterButton previousTerm
	{
		get { return _previousTerm; }
		set 
		{
			_resultsHaveChanged = true;
			_previousTerm = value;
		}
	}
	
	public List<FurnitureData> resultList
	{
		get
		{
			if(_resultsHaveChanged)
			{
				if(previousTerm == null)
					CalculateResults(sourceList??ItemManager.availableItems);
				else
					CalculateResults(previousTerm.resultList);
				_resultsHaveChanged = false;
			}
			return _resultList;
		}
	}

	public void AddConstraint(SearchBar.FilterDataSeed seed)
	{
		_resultsHaveChanged = true;
		_searchConstraints.Add(new Constraint(){SearchGroup=seed.FilterGroup, ID=seed.FilterMask, IsInverted=seed.IsInverted});
		AddDisplayElement(seed.Display);
	}

	public void SetBoundingBoxConstraint(FilterGroup searchGroup, Vector3 boundingBox)
	{
		_resultsHaveChanged = true;
		// Replaces any earlier bounding box; a null group turns the box filter off.
		_boundingBoxGroup = searchGroup;
		_boundingBox = boundingBox;
	}

	public void AddDisplayElement(string display)
	{
		if(string.IsNullOrEmpty(display))
			return;

		_displayElements.Add(display);
		UpdateDisplayString();
	}
	#endregion

    #region Helper Functions
	void UpdateDisplayString()
	{
		if(label != null && _displayElements.Count > 0)
		{
			// For example, the elements "Red" and "Chair" give " Red, Chair "; a maximumWidth of 1
			// or less shows the string untruncated.
			string displayString = " " + _displayElements[0];
			for(int i = 1; i < _displayElements.Count; i++)
			{
				displayString += ", " + _displayElements[i];
			}
			displayString += " ";
			if(maximumWidth > 1)
			{
				SafeSet.SetTextTruncated(label, displayString, maximumWidth, string.Empty);
			}
			else
			{
				label.text = displayString;
			}
		}
	}

	void CalculateResults(List<FurnitureData> source)
	{
		if(source == null)
		{
			throw new System.ArgumentNullException();
		}
		// When disabled, the source list comes back unfiltered and is the same list object as the
		// source.
		_resultList = source;
		if(!disabled)
		{
			for(int i = 0; i < _searchConstraints.Count; i++)
			{
				_resultList = ItemManager.GetMatchingValueList( _searchConstraints[i].SearchGroup,
				                                               _searchConstraints[i].ID,
				                                               _searchConstraints[i].IsInverted,
				                                               _resultList
				                                              );
			}

			if(_boundingBoxGroup != null)
			{
				// The bounding box filter is applied last and is never inverted.
				_resultList = ItemManager.GetMatchingValueList(_boundingBoxGroup,
				                                               _boundingBox, 
				                                               false, 
				                                               _resultList);
			}
		}
	}
	#endregion

	public void SetDirty()
	{
		_resultsHaveChanged = true;
	}
	

	public void SetEndSymbol(string newSymbol)
	{
		// Padded with a space on each side, like the label text.
		endSymbol.text = " " + newSymbol + " ";
	}

	private class Constraint
	{
		public FilterGroup SearchGroup;
		public long ID;
		public bool IsInverted;
	}
}
}
