using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Scrolling grid that keeps a fixed pool of row objects and moves them, rebinding data, as the
/// view scrolls.
/// </summary>
public class UIFixedGrid : UIContainer
{
	public static readonly Vector2 origin = new Vector2(0, 1);

	private Vector2 itemSize = Vector2.zero;
	private float ItemWidth { get { return itemSize.x; } }
	private float ItemHeight { get { return itemSize.y; } }

	private float ItemLength { get { return vertical ? itemSize.y : itemSize.x; } }

	public bool keepAspectRatio;

	public int gridCount = 3;

	//maximum number of prefabs
	// each row will have 3 items
	// Width Spacing x3

	//  _____________
	//  |    |   |   |
	//  |    |   |   |
	//  |    |   |   |
	//  |____|___|___|
	//  |    |   |   |
	//  |    |   |   |
	//  |    |   |   |
	//  |____|___|___|
	//  |    |   |   |
	//  |    |   |   |
	//  |    |   |   |
	//  ---------------


	private GameObject templateObject;
	public Vector2 ContentSize { get { return scroll.content.sizeDelta; } }
	private int instanceCount;
	public int InstanceCount { get { return instanceCount; } }

	private List<UIRowBase> realRowsList = new List<UIRowBase>();

	private IDisplayList displayList;
	public int DisplayCount { get { return displayList.Count; } }

	private bool rectIsDirty;
	private bool shouldReset;

	private RectTransform firstRowTransform;
	private RectTransform lastRowTransform;

	private string prefabName;

	protected override void Init()
	{
		mInitialized = true;

		rectIsDirty = true;
		mIsDirty = true;

		// The grid assumes a top-left anchor, as noted at SetRowPosition.
		content = scroll.content;

		if (direction == ScrollDirection.Auto)
		{
			vertical = scroll.vertical;
			horizontal = scroll.horizontal;
		}
		else
		{
			vertical = (direction == ScrollDirection.Vertical);
			horizontal = (direction == ScrollDirection.Horizontal);
		}

		if (vertical)
		{
			scrollPosition = new Vector2(1f, 1f);
		}


		// At least one item per line, so divisions by gridCount stay valid.
		gridCount = Math.Max(1, gridCount);
		templateObject = defaultLayout;
		
		if (templateObject.transform.parent != content)
		{
			// row might have been added as a child already if
			// a list is spawned from an esisting object
			templateObject = AddNewRow(defaultLayout).gameObject;
		}

		prefabName = templateObject.name;
		// The template is hidden and used only to copy rows and size them.
		templateObject.SetActive(false);
		
		SetContentPivot(content);
		content.anchoredPosition = Vector2.zero;
	}

	protected override void Update()
	{
		if (mIsDirty || rectIsDirty || shouldReset)
		{
			Refresh();
		}

	}



	// Data is not set in the awake function because the object could be
	// inactive at the moment.
	public void SetData<T>(IEnumerable<T> arg)
	{
		if (arg == null)
		{
			Debug.LogError("UIGrid cannot accept a null list");
			arg = new List<T>();
		}

		displayList = new DisplayList<T>(arg.ToList());
		SetDirty();

	}

	public void Filter<T>(Predicate<T> predicate) where T : class
	{
		displayList.Filter(predicate);
		SetToOrigin();
	}


	public void Sort<T>(Comparison<T> comparer) where T : class
	{
		displayList.Sort(comparer);
		SetToOrigin();
	}


	public void Refresh()
	{
		mIsDirty = false;

		if (!mInitialized)
		{
			Init();
		}

		if (rectIsDirty)
		{
			Resize();
		}

		if (shouldReset)
		{
			shouldReset = false;
			content.anchoredPosition = Vector2.zero;
		}

		
		SetContainerSize();
		RefreshRows();

		// Scrolling is locked when the data fits in the pool minus two lines; with 3 per line and
		// 15 instances, 9 items or fewer lock it.
		LockScroll(DisplayCount <= (instanceCount - gridCount * 2));
	}
	
	private void RefreshRows()
	{
		firstRowIndex = 0;

		if (vertical)
		{
			// Pixel offset of the view's top edge into the content, turned into a whole line then
			// an item index; for 100-high items, 10 spacing and pos 230, that is line 2, item 6
			// with 3 per line.
			float pos = content.localPosition.y - scroll.viewport.rect.height / 2 - top;
			pos = Math.Max(pos, 0);

			firstRowIndex = (int)((pos / (itemSize.y + spacing))) * gridCount;
		}
		else if (horizontal)
		{
			float pos = content.localPosition.x + scroll.viewport.rect.width / 2 + left;
			pos = Math.Max(pos, 0);

			firstRowIndex = (int)((pos / (itemSize.x + spacing))) * gridCount;
		}

		// Every pooled row is placed from the first visible index on; rows past the end of the
		// data are hidden.
		for (int i = 0; i < realRowsList.Count; i++)
		{
			int index = i + firstRowIndex;
			UIRowBase rowObject = realRowsList[index % realRowsList.Count];

			SetRowPosition(rowObject, index);
			SetRowData(rowObject, index);
			rowObject.name = prefabName + index;
		}

		SetRowRange();
	}

	protected override void HandleOnScrollChanged(Vector2 pos)
	{
		if (!mInitialized)
		{
			return;
		}

		// re-position the logic is used when scrolling does not trigger

		while (OnScrollForward(pos) && lastRowIndex < DisplayCount-1)
		{
			// Moves rows one at a time and stops at the last data item, so a partial final line is
			// allowed.
			for (int i = 0; i < gridCount && lastRowIndex < DisplayCount-1; i++)
			{
				//this row is the last in the list now
				// we change the first and last row index beforehand
				//because UIRow's layout can be readjusted in this pass
				firstRowIndex++;
				lastRowIndex++;

				UIRowBase rowObject = GetRow(lastRowIndex);

				SetRowPosition(rowObject, lastRowIndex);
				SetRowData(rowObject, lastRowIndex);
				rowObject.name = prefabName + lastRowIndex;

				SetRowRange();
			}
		}

		while (OnScrollBack(pos) && firstRowIndex > 0)
		{
			// Backward steps always move a whole line.
			for (int i = 0; i < gridCount && firstRowIndex > 0; i++)
			{
				firstRowIndex--;
				lastRowIndex--;

				UIRowBase rowObject = GetRow(firstRowIndex);

				SetRowPosition(rowObject, firstRowIndex);
				SetRowData(rowObject, firstRowIndex);
				rowObject.name = prefabName + firstRowIndex;
				SetRowRange();
			}
		}

		scrollPosition = pos;
	}

	private void SetRowRange()
	{
		// Pooled rows cover a contiguous range starting at firstRowIndex; index modulo pool size
		// picks the object.
		lastRowIndex = firstRowIndex + realRowsList.Count - 1;
		firstRowTransform = realRowsList[firstRowIndex % realRowsList.Count].RectTransform;
		lastRowTransform = realRowsList[lastRowIndex % realRowsList.Count].RectTransform;
	}

	private bool OnScrollForward(Vector2 pos)
	{
		if (vertical && pos.y < scrollPosition.y)
		{
			// we need to use the last item transform rect because, as I mentioned earlier, this->
			// item may not alwayse be the first row of the grid, when the row layout is changed
			return (lastRowTransform.localPosition.y + content.localPosition.y) +
										scroll.viewport.rect.height / 2 - ItemHeight > 0;
		}
		else if (horizontal && pos.x > scrollPosition.x)
		{
			return (lastRowTransform.localPosition.x + content.localPosition.x) -
											scroll.viewport.rect.width / 2 + ItemWidth < 0;
		}

		return false;
	}

	private bool OnScrollBack(Vector2 pos)
	{
		if (vertical && pos.y > scrollPosition.y)
		{
			return (firstRowTransform.localPosition.y + content.localPosition.y) -
					scroll.viewport.rect.height / 2 < 0;
		}
		else if (horizontal && pos.x < scrollPosition.x)
		{
			return (firstRowTransform.localPosition.x + content.localPosition.x) +
									scroll.viewport.rect.width / 2 > 0;
		}

		return false;
	}

	// We do not want to instantiate one to one for every data on the list
	// instead we create a few rows, send the offset data to them, and making it move
	// when the parent scroll
	private UIRowBase GetRow(int index)
	{
		// Indices past the data have no row; callers must handle null.
		if (index >= displayList.Count)
		{
			return null;
		}

		// mod count to reuse existing rows
		// also, if there are more instances of rows than are displayed

		return realRowsList[index % realRowsList.Count];
	}

	private void SetRowData(UIRowBase row, int i)
	{
		if (i < displayList.Count)
		{
			row.gameObject.SetActive(true);

			// dispatch list data
			displayList.SetRow(row, i);
			
			if (OnSetRow != null)
			{
				OnSetRow(row);
			}
		}
		else
		{
			row.gameObject.SetActive(false);
		}
	}
	
	//This function assumes that the anchor is 0,1
	
	private void SetRowPosition(UIRowBase row, int index)
	{
		Vector3 pos = Vector3.zero;

		if (vertical)
		{
			//Add position relative to the index
			pos.x = (index % gridCount) * (ItemWidth + spacing) - (gridCount - 1) * (ItemWidth  + spacing) / 2;
			pos.y = -(index / gridCount) * (ItemHeight + spacing) - top;
		}
		else if (horizontal)
		{
			//flip width and height
			pos.x = (index / gridCount) * (ItemWidth + spacing) + left;
			pos.y = -(index % gridCount) * (ItemHeight + spacing) + (gridCount - 1) * (ItemHeight  + spacing)/ 2;
		}

		row.SetPosition(pos);
	}
	
	//This function assumes that the anchor is 0,1
	private Vector3 GetRowPosition(UIRowBase row, int index)
	{
		Vector3 pos = Vector3.zero;
		
		if (vertical)
		{
			//Add position relative to the index
			pos.x = (index % gridCount) * (ItemWidth + spacing) - (gridCount - 1) * (ItemWidth  + spacing) / 2;
			pos.y = -(index / gridCount) * (ItemHeight + spacing) - top;
		}
		else if (horizontal)
		{
			//flip width and height
			pos.x = (index / gridCount) * (ItemWidth + spacing) + left;
			pos.y = -(index % gridCount) * (ItemHeight + spacing) + (gridCount - 1) * (ItemHeight  + spacing)/ 2;
		}

		return pos;
	}

	protected override void SetPivot(RectTransform t)
	{
		if (vertical)
		{
			// set the pivot to 0.5, 1
			t.pivot = new Vector2(0.5f, 1f);
			
			//Set anchor in the middle of the top pivot
			RectTransformUtilities.SetAnchor(t, new Vector2(0.5f, 1f), new Vector2(0.5f, 1f));
		}
		else
		{
			t.pivot = new Vector2(0f, 0.5f);
			RectTransformUtilities.SetAnchor(t, new Vector2(0f, 0.5f), new Vector2(0f, 0.5f));
			
		}
	}

	protected override void SetContainerSize()
	{
		var all = scroll.viewport.sizeDelta;

		int axis = vertical ? 1 : 0;
		// Lines are rounded up, so 7 items at 3 per line need 3 lines.
		int rowCount = Mathf.CeilToInt((float)DisplayCount / gridCount);

		float axisSpacing = vertical ? (top + bottom) : (left + right);

		float itemTotalSpacing = (rowCount) * spacing + axisSpacing;
		// Content length is lines times item size plus one spacing per line and the two edge
		// paddings.
		all[axis] = rowCount * ItemLength + itemTotalSpacing;

		content.sizeDelta = all;
	}

	private void SetRectDirty()
	{
		rectIsDirty = true;
	}

	private void SetToOrigin()
	{
		shouldReset = true;
	}

	// get top data after a filter
	public override object GetTopData()
	{
		return displayList.Count > 0 ? displayList[0] : null;
	}

	private void Resize()
	{
		rectIsDirty = false;

		SetContentPivot(content);

		var tt = templateObject.GetComponent<RectTransform>();
		itemSize = tt.rect.size;
		// Height-to-width ratio of the template, used when keepAspectRatio is set.
		var ratio = itemSize.y / itemSize.x;

		if (vertical)
		{
			var totalHorISpacing = spacing * (gridCount - 1) + left + right;
			// Width splits what is left after gaps and side padding evenly; 330 wide, 10 spacing,
			// 3 per line, no padding gives 103.3.
			itemSize.x = (scroll.viewport.rect.width - totalHorISpacing) / gridCount;

			if (keepAspectRatio)
				itemSize.y = itemSize.x * ratio;
		}
		else
		{
			var totalVertSpacing = spacing * (gridCount - 1) + top + bottom;
			itemSize.y = (scroll.viewport.rect.height - totalVertSpacing) / gridCount;

			if (keepAspectRatio)
				itemSize.x = itemSize.y / ratio;
		}

		SetPivot(tt);
		tt.sizeDelta = itemSize;

		// calculate how many elements the grid can hold[width in rows * height in rows]
		if (vertical)
		{
			// Enough lines to fill the viewport plus one extra line; 500 high with 110-pitch lines
			// gives 5 lines, times 3 plus 3 is 18 rows.
			instanceCount = Mathf.CeilToInt(scroll.viewport.rect.height / (ItemHeight + spacing)) * gridCount + gridCount;
		}
		else
		{
			instanceCount = Mathf.CeilToInt(scroll.viewport.rect.width / (ItemWidth + spacing)) * gridCount + gridCount;
		}



		//we only need instanceCount for the all grid
		for (int i = realRowsList.Count; i < instanceCount; i++)
		{
			UIRowBase newRow = AddNewRow(templateObject);
			realRowsList.Add(newRow);
		}
		
		for (int i = 0; i < realRowsList.Count; i++)
		{
			ResizeItem(realRowsList[i]);
		}
	}

	// Used for items that are changed often
	public void ClearGrid()
	{

		// Destroys the pool and forces Init to run again on the next refresh.
		mInitialized = false;
		//Destroy all realRows
		for (int i = realRowsList.Count - 1; i >= 0; i--)
		{
			Destroy(realRowsList[i].gameObject);
		}

		realRowsList.Clear();
		
	}

	public void SetData<T>(IEnumerable<T> list, GameObject _prefab)
	{
		defaultLayout = _prefab;

		ClearGrid();

		SetData(list);
	}

	public UIRowBase AddNewRow(GameObject objToCopy)
	{
		GameObject newObject = Util.AddChild(content, objToCopy);

		UIRowBase newRow = newObject.GetComponent<UIRowBase>();
		newRow.container = this;
		newRow.scrollRect = scroll;

		return newRow;
	}

	//this is called once per template when the scroll view is expanded
	//this assumes that scroll views are fixed in sizes
	public void ResizeItem(UIRowBase rowBase)
	{
		rowBase.RectTransform.sizeDelta = itemSize;
	}

	//this function is intended to be an override because maybe multiple lists
	//need to be supported in the future

	public override void AddList<T>(IEnumerable<T> list, GameObject prefab = null)
	{
		// prefab should already be set as default
		SetData(list);
	}

	// these functions are used in UIScroll. But since we're not using UIScroll, I made them into dummy functions
	public override void AddHeader(object o, GameObject prefab)
	{
	}

	public override void AddLayout(object o, GameObject prefab)
	{
	}

	protected override Vector2 GetNextLayoutPosition(UIRect uiRect)
	{
		return Vector2.zero;
	}

	protected override Vector2 GetLayoutSize(GameObject prefab, object data)
	{
		return Vector2.zero;
	}



}
