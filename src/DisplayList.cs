using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// mData holds every item; mDisplay is the filtered and sorted view that rows and the indexer read.
/// </summary>
public class DisplayList<T> : IEnumerable, IDisplayList
{
	public string Header{get;set;}
	public List<T> mData = new List<T>();
	public List<T> mDisplay = new List<T>();
	private Comparison<T> mComparison;

	// Use when you want everything to have just one default behaviour. i.e. standard scroll list
	// Will be filtered by nothing and sorted by nothing
	public DisplayList(){}
	
	public DisplayList (List<T> arg)
	{
		// Both fields share arg, so Sort reorders the caller's list until Filter replaces
		// mDisplay.
		this.mData = arg;
		this.mDisplay = arg;
	}

	public object this[int i]
	{
		get{return this.mDisplay[i];}
	}
	
	public int Count
	{
		get {return mDisplay.Count;}
	}
	private System.Action OnListChanged = null;

	public void SetRow(UIRowBase row, int index)
	{
		//Intentionally setting data only.
		row.Data = mDisplay[index];
	}

	public void Filter(object o)
	{
		var parameter = o as Predicate<T>;
		if(o == null)
		{
			// A null filter shows everything, using the same list instance as mData.
			mDisplay = mData;
		}
		else if(parameter == null)
		{ 
			Debug.LogError ("Cannot cast argument of type " + o.GetType() + " to predicate of type " + typeof(T));
		}
		else
		{
			// FindAll returns a new, unsorted list. mComparison is cleared, so a later Sort with the
			// same comparison sorts the new list.
			mDisplay = mData.FindAll(parameter);
			this.mComparison = null;
		}
	}

	public void Sort(object o)
	{
		if(o == null) return;
		var comparison = o as Comparison<T>;
		// Delegate equality. Passing the comparison already applied skips the sort.
		if(comparison == this.mComparison) return;
		if(comparison == null)
		{
			Debug.LogError("Cannot cast argument of type " + o.GetType() + " to predicate of type " + typeof(T));
		}
		else
		{
			this.mComparison = comparison;
			mDisplay.Sort(comparison);
		}
	}


	public IEnumerator GetEnumerator ()
	{
		return this.mDisplay.GetEnumerator();
	}
}
