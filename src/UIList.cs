/*
 * Lays out a scrolling list of rows without creating them upfront. AddLayout only records a UIRect
 * with its position and size and grows the total length. HandleOnScrollChanged creates and removes
 * rows as they enter or leave the viewport. Headers are the exception: they are spawned at once.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

/// <summary>
/// List implementation of UIContainer, optimized for data driven UI lists.
/// </summary>
public class UIList : UIContainer
{
	/// <summary>
	/// Records the data and prefab only; the row's GameObject is created later in
	/// HandleOnScrollChanged when the row becomes visible.
	/// </summary>
	public override void AddLayout(object o, GameObject prefab)
	{
		if (!mInitialized)
			Init();

		if (prefab == null)
			prefab = defaultLayout;

		var rect = new UIRect();
		rect.prefab = prefab;
		rect.o = o;
		rect.anchor = GetPivot();
		rect.position = GetNextLayoutPosition(rect);
		rect.size = GetLayoutSize(prefab, o);
		uiRects.Add(rect);
		// Rects are stacked end to end: rows of size 100 then 50 are placed at 0 and 100, and the
		// container length becomes 150.
		mContainerSize += rect.size[scrollAxis];
		SetDirty();
	}

	public override void AddHeader(object o, GameObject prefab)
	{
		if (!mInitialized)
			Init();

		if (prefab == null)
			prefab = defaultHeader;

		// Unlike rows, a header is instantiated immediately and registered with headerController.
		var go = PoolManager.SpawnChild(content, prefab);
		var header = go.GetComponent<UIScrollHeader>();
		SetPivot(header.RectTransform);
		
		var size = header.RectTransform.sizeDelta;
		var pos = Vector2.zero;

		// Vertical content grows downward, so the header sits at minus the length used so far.
		pos[scrollAxis] = scrollAxis == 1 ? -mContainerSize : mContainerSize;
		mContainerSize += size[scrollAxis];

		header.RectTransform.localPosition = pos;
		header.Data = o;
		header.container = this;
		header.position = header.RectTransform.anchoredPosition;
		headerController.RegisterHeader(header);

		// A vertical list stretches the header across its width, while a horizontal list sets the
		// header's cross size to the viewport's.
		if (scrollAxis == 1)
			RectTransformUtilities.ExpandWidth(header.RectTransform);
		else
		{
			var headerSize = header.RectTransform.sizeDelta;
			headerSize[crossAxis] = scroll.viewport.rect.size[crossAxis];
			header.RectTransform.sizeDelta = headerSize;
		}
		SetDirty();
	}
	
	/// <summary>
	/// First drops rows that are fully outside the view at either end, then fills toward the scroll
	/// direction until the next rect would start beyond the view, then stores the position for the
	/// next direction check.
	/// </summary>
	protected override void HandleOnScrollChanged(Vector2 pos)
	{
		if (!mInitialized)
			return;

		var uiRectCount = uiRects.Count;
		var containerStart = ViewStart;
		var containerEnd = ViewEnd;

		while (firstRow != null && (GetRectEnd(firstRow) < containerStart && realRows.Count > 0))
		{
			PopFirst();
		}

		while (lastRow != null && (GetRectStart(lastRow) > containerEnd && realRows.Count > 0))
		{
			PopLast();
		}

		if (IsScrollingForward(content.anchoredPosition, scrollPosition))
		{
			while (lastRowIndex + 1 < uiRectCount && GetRectStart(lastRowIndex + 1) < containerEnd)
			{
				AddLast();
			}
		}

		if (IsScrollingBack(content.anchoredPosition, scrollPosition))
		{
			while (firstRowIndex > 0 && GetRectEnd(firstRowIndex - 1) > containerStart)
			{
				AddFront();
			}
		}
		scrollPosition = content.anchoredPosition;
	}

	protected override Vector2 GetNextLayoutPosition(UIRect uiRect)
	{
		var pos = Vector2.zero;
		// Only the scroll axis is set, so every rect starts at 0 on the cross axis.
		pos[scrollAxis] = mContainerSize;
		return pos;
	}

	protected override Vector2 GetLayoutSize(GameObject prefab, object data)
	{
		var size = prefab.GetComponent<UIRowBase>().GetSize(data);
		// The prefab's row decides the length along the scroll axis, but the cross size is always
		// the viewport's, so rows fill the visible width or height.
		size[crossAxis] = scroll.viewport.rect.size[crossAxis];
		return size;
	}
}
