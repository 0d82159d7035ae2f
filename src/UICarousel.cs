/*
 * Lays out pages that share one size, the size of the scroll viewport, one after another along the
 * scroll axis, and spawns pooled rows only near the visible range. AddLayout appends a record at
 * the running content length and marks the container dirty, so the base class's next Update
 * rebuilds rows. Scrolling then recycles and adds rows synchronously. Headers are spawned at once
 * at the current content length and handed to the header controller.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UICarousel : UIContainer
{
    /// <summary>
    /// Captured once in Init from the viewport rect, so a later viewport resize does not change
    /// page size.
    /// </summary>
    Vector2 layoutSize;

    protected override void Init ()
    {
        base.Init ();
        layoutSize = scroll.viewport.rect.size;
    }

    public override void AddLayout(object o, GameObject prefab = null)
    {
        if (!mInitialized) Init();
        
        if (prefab == null) prefab = defaultLayout;
        
        var uiRow = new UIRect();
        uiRow.prefab = prefab;
        uiRow.o = o;
        uiRow.anchor = GetPivot();
        // The position is the content length so far, so with a 300-unit viewport the pages land at
        // 0, 300 and 600 along the scroll axis.
        uiRow.position = GetNextLayoutPosition(uiRow);
        uiRow.size = layoutSize;
        
        uiRects.Add(uiRow);
        
        mContainerSize += uiRow.size[scrollAxis];
        
        SetDirty();
    }

    public override void AddHeader (object o, GameObject prefab = null)
    {
        if (!mInitialized) Init();
        
        if (prefab == null) prefab = defaultHeader;

        GameObject child = PoolManager.SpawnChild(content, prefab);
        UIScrollHeader header = child.GetComponent<UIScrollHeader>();
        
        header.RectTransform.pivot = new Vector2(0, 1);
        header.RectTransform.SetAnchor(new Vector2(0, 1), new Vector2(0, 1));
        header.RectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, layoutSize[scrollAxis]);
        
        Vector2 pos = Vector2.zero;
        // The header sits at the current end of content and does not add to mContainerSize, so the
        // next page starts at the same offset.
        pos[scrollAxis] = mContainerSize;
        header.RectTransform.anchoredPosition = pos;
        
        header.Data = o;
        header.container = this;
        
        headerController.RegisterHeader(header);

        SetDirty();
    }

    //over ride HandleOnScrollChanged as we don't want any aysnc loading
    protected override void HandleOnScrollChanged (Vector2 pos)
    {
        if (!mInitialized) return;

        int count = uiRects.Count;
        
        var viewStart = ViewStart;
        var viewEnd = ViewEnd;

        // Destroy rows that are not in view
        while(firstRow != null &&
              (GetRectEnd(firstRow) < viewStart - layoutSize[scrollAxis] &&
               realRows.Count > 0))
            PopFirst();

        // Rows are kept for one page beyond each edge of the view: with 300-unit pages and a view
        // starting at 900, a first row ending before 600 is recycled.
        while(lastRow != null &&
              (GetRectStart(lastRow) > viewEnd + layoutSize[scrollAxis] &&
               realRows.Count > 0))
            PopLast();

        // If scrolling forward, spawn rows at the end as necessary
        if (IsScrollingForward(content.anchoredPosition, scrollPosition))
        {
            while(lastRowIndex+1 < count
                  && GetRectStart(lastRowIndex+1) < viewEnd + layoutSize[scrollAxis])
                 AddLast();
        }

        // If scrolling back, spawn rows at the front as necessary
        if (IsScrollingBack(content.anchoredPosition, scrollPosition))
        {
            while(firstRowIndex > 0 &&
                  GetRectEnd(firstRowIndex-1) > viewStart - layoutSize[scrollAxis])
                 AddFront();
        }

        scrollPosition = content.anchoredPosition;
    }

    protected override Vector2 GetNextLayoutPosition(UIRect uiRect)
    {
        Vector2 pos = Vector2.zero;
        pos[scrollAxis] = mContainerSize;
        return pos;
    }

    protected override Vector2 GetLayoutSize(GameObject prefab, object data)
    {
        return layoutSize;
    }
}
