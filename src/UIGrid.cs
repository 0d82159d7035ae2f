/*
 * Arranges the items of a scroll container into rows of gridCount equal-width cells (equal-height
 * when horizontal), with headers placed between rows. AddLayout and AddHeader extend rows and
 * rowHeights together and push mContainerSize forward, so each new row begins where the content
 * currently ends. Layout items only get a UIRect holding size and position, while headers are
 * spawned at once and registered with the header controller. Cell sizes are cached in Init, so
 * UpdateSize must run after the content rect changes.
 */
#region

using UnityEngine;
using System.Collections.Generic;

#endregion

public class UIGrid : UIContainer
{
    #region Instance variables

    private float cachedCellHeight;
    private float cachedCellWidth;
    public bool keepAspectRatio = true;
    /// <summary>
    /// Cells per row; it divides the free width or height in GetCellWidth and GetCellHeight, so it
    /// must be at least 1.
    /// </summary>
    public int gridCount = 1;
    /// <summary>
    /// Start offset along the scroll axis of each row, kept at the same index as that row in rows.
    /// </summary>
    private List<float> rowHeights = new List<float>();
    private List<List<UIRect>> rows = new List<List<UIRect>>();

    #endregion

    #region Instance methods

    private int GetRowIndex(int index)
    {
        return uiRects.Count/gridCount;
    }

    private int GetColumnIndex(int index)
    {
        return uiRects.Count%gridCount;
    }

    /**
     * Add layout to the grid
     */
    public override void AddLayout(object o, GameObject prefab = null)
    {
        if (!mInitialized)
        {
            Init();
        }

        if (prefab == null)
        {
            prefab = defaultLayout;
        }

        //When the existing row is already filled with grid count, create
        // new row
        if ((rows.Count == 0) || (rows[rows.Count - 1].Count >= gridCount))
        {
            // A row is opened when none exists or the last one is full, starting at the current
            // container size; e.g. after a 190-unit row that began at 0, the next row starts at
            // 190.
            rowHeights.Add(mContainerSize);
            rows.Add(new List<UIRect>());
        }

        var rowIndex = rows.Count - 1;
        // create a rect defined by the size
        var uiRect = new UIRect();

        //Assign layout prefab
        uiRect.prefab = prefab;

        uiRect.o = o;
        uiRect.anchor = GetPivot();
        uiRect.size = GetLayoutSize(prefab, o);
        //Set the actual position of the rect
        uiRect.position = GetNextLayoutPosition(uiRect);

        // The rect joins the current row before the row is measured, so GetRowSize includes it;
        // the container size is then rebuilt from the row start instead of accumulated, so a
        // taller later cell grows the row without counting earlier cells twice.
        uiRects.Add(uiRect);
        rows[rowIndex].Add(uiRect);

        //Adjust the total size of the list
        mContainerSize = rowHeights[rowIndex] + GetRowSize(rowIndex);

        SetDirty();
    }

    /**
     * Add header
     */
    public override void AddHeader(object o, GameObject prefab = null)
    {
        if (!mInitialized)
        {
            Init();
        }

        if (prefab == null)
        {
            prefab = defaultHeader;
        }

        var instance = PoolManager.SpawnChild(content, prefab);

        var uiScrollHeader = instance.GetComponent<UIScrollHeader>();
        //Set the pivot
        SetPivot(uiScrollHeader.RectTransform);

        var size = uiScrollHeader.RectTransform.sizeDelta;
        var position = Vector2.zero;

        if (vertical)
        {
            // The header sits at the current end of the content and the container grows by its
            // height (width when horizontal).
            position.y = -mContainerSize - top - 2;
            mContainerSize += size.y;
            instance.GetComponent<RectTransform>().ExpandWidth();
        }
        else
        {
            position.x = mContainerSize + left;
            mContainerSize += size.x;
            instance.GetComponent<RectTransform>().ExpandHeight();
        }
        uiScrollHeader.RectTransform.localPosition = position;
        uiScrollHeader.Data = o;
        uiScrollHeader.container = this;
        uiScrollHeader.position = uiScrollHeader.RectTransform.anchoredPosition;

        //Register the header to the controller
        headerController.RegisterHeader(uiScrollHeader);

        // Opens an empty row beginning after the header, so the next AddLayout fills this row
        // instead of the one above and no row spans a header.
        rowHeights.Add(mContainerSize);
        rows.Add(new List<UIRect>());

        SetDirty();
    }

    /**
     * Clear and make it ready for a new source
     */
    public override void Clear()
    {
        base.Clear();
        rows = new List<List<UIRect>>();
        rowHeights = new List<float>();
    }

    #endregion

    #region Virtual / Abstract methods implementation

    protected override void HandleOnScrollChanged(Vector2 pos)
    {
        if (!mInitialized)
        {
            return;
        }
        var size = uiRects.Count;

        var viewStart = ViewStart;
        var viewEnd = ViewEnd;

        // Rows ending before the view start are released from the front and rows starting past the
        // view end from the back, while any displayed rows remain.
        while ((firstRow != null) && (GetRectEnd(firstRow) < viewStart) && (realRows.Count > 0))
        {
            PopFirst();
        }
        while ((lastRow != null) && (GetRectStart(lastRow) > viewEnd) && (realRows.Count > 0))
        {
            PopLast();
        }
        // Rows are added only in the scrolling direction, judged against the position saved at the
        // end of the previous call.
        if (IsScrollingForward(content.anchoredPosition, scrollPosition))
        {
            while (((lastRowIndex + 1) < size) && (GetRectStart(lastRowIndex + 1) < viewEnd))
            {
                AddLast();
            }
        }
        if (IsScrollingBack(content.anchoredPosition, scrollPosition))
        {
            while ((firstRowIndex > 0) && (GetRectEnd(firstRowIndex - 1) > viewStart))
            {
                AddFront();
            }
        }
        scrollPosition = content.anchoredPosition;
    }

    protected override void Init()
    {
        base.Init();
        cachedCellHeight = GetCellHeight();
        cachedCellWidth = GetCellWidth();
    }

    protected override void SetPivot(RectTransform t)
    {
        if (vertical)
        {
            t.pivot = new Vector2(0.5f, 1f);
            t.SetAnchor(new Vector2(0.5f, 1f), new Vector2(0.5f, 1f));
        }
        else
        {
            t.pivot = new Vector2(0, 0.5f);
            t.SetAnchor(new Vector2(0, 0.5f), new Vector2(0, 0.5f));
        }
    }

    private float GetCellWidth()
    {
        var containerWidth = content.rect.width;
        var totalSpace = (gridCount - 1)*spacing;
        // Example: width 1000, left and right 10, spacing 20, gridCount 3 gives (1000 - 20 - 40) /
        // 3 ≈ 313.3.
        var cellWidth = (containerWidth - left - right - totalSpace)/gridCount;
        return cellWidth;
    }

    private float GetCellHeight()
    {
        var containerHeight = content.rect.height;
        var totalSpace = (gridCount - 1)*spacing;
        var cellHeight = (containerHeight - top - bottom - totalSpace)/gridCount;
        return cellHeight;
    }

    protected override Vector2 GetNextLayoutPosition(UIRect uiRect)
    {
        var position = new Vector2();

        var rowIndex = rows.Count - 1;
        var columnIndex = rows[rows.Count - 1].Count;

        if (vertical)
        {
            var cellW = cachedCellWidth;
            position.y = rowHeights[rowIndex] + 1*top + spacing;
            // x is measured from the content center: column 1 with the 313.3 example cell gives
            // -500 + 333.3 + 156.7 + 10 = 0.
            position.x = -content.rect.width/2 + columnIndex*(cellW + spacing) + cellW/2 + left;
        }
        else
        {
            var cellH = cachedCellHeight;
            position.x = rowHeights[rowIndex] + 1*left + spacing;
            position.y = -content.rect.height/2 + columnIndex*(cellH + spacing) + cellH/2 + top;
        }

        return position;
    }

    protected override Vector2 GetLayoutSize(GameObject prefab, object data)
    {
        var rect = prefab.GetComponent<RectTransform>().rect;
        var size = rect.size;

        if (vertical)
        {
            // The cell width is forced; with keepAspectRatio a 200×100 prefab in a 313.3 cell
            // scales by about 1.57 to a height near 156.7, otherwise it keeps the prefab height.
            size.x = cachedCellWidth;
            var ratio = size.x/rect.width;
            if (keepAspectRatio)
            {
                size.y = rect.height*ratio;
            }
        }
        else
        {
            size.y = cachedCellHeight;
            var ratio = size.y/rect.height;
            if (keepAspectRatio)
            {
                size.x = rect.width*ratio;
            }
        }


        return size;
    }

    private float GetRowSize(int index)
    {
        var rowRects = rows[index];
        var maxRect = 0.0f;
        for (var i = 0; i < rowRects.Count; i++)
        {
            var l = GetCellLength(rowRects[i]);
            if (l > maxRect)
            {
                maxRect = l;
            }
        }

        // The row takes its longest cell plus spacing on both sides, e.g. cells of 100 and 150
        // with spacing 20 give 190.
        return maxRect + spacing*2.0f;
    }

    public void UpdateSize()
    {
        Init();
    }

    #endregion
}
