/*
 * Base for virtualized scroll lists: callers append data records through AddLayout or AddList,
 * each record holding a prefab, position and size, and only records near the view get a pooled row
 * instance. Adding or moving sets a dirty flag, and Update then calls Refresh. Refresh runs Init
 * once, sizes the content to the accumulated length plus padding, recycles every row and respawns
 * those in view. Between refreshes, the subclass's HandleOnScrollChanged extends or trims the run
 * of live rows at either end, keeping firstRowIndex..lastRowIndex aligned with realRows. Animated
 * scrolling moves the content in a coroutine and calls the same handler each frame.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

public abstract class UIContainer : MonoBehaviour
{
    public GameObject defaultHeader;
    public GameObject defaultLayout;
    public ScrollRect scroll;

    public float spacing;

    public float top;
    public float bottom;
    public float left;
    public float right;

    public ScrollDirection direction;

    public SerializedEvents.ObjectEvent OnSetRow;
    public Action<UIRowBase> OnRowPressed;

    protected UIScrollHeaderController headerController;

    protected List<UIRect> uiRects = new List<UIRect>();
    
    /// <summary>
    /// Live row instances in record order; the first belongs to firstRowIndex and the last to
    /// lastRowIndex.
    /// </summary>
    protected LinkedList<UIRowBase> realRows = new LinkedList<UIRowBase>();

    protected RectTransform content;

    // bounding indices for the rows we are spawning
    protected UIRect firstRow;
    protected UIRect lastRow;
    
    // The actual size of the content area we can scroll
    protected float mContainerSize = 0;
    protected float mDisplayHeight = 0;

    protected Vector2 scrollPosition = Vector2.zero;

    protected int firstRowIndex = 0;
    /// <summary>
    /// firstRowIndex..lastRowIndex is the inclusive range of spawned records, and lastRowIndex
    /// below firstRowIndex means none are spawned.
    /// </summary>
    protected int lastRowIndex = 0;

    protected bool mInitialized = false;
    protected bool mIsDirty = false;

    protected bool vertical;
    protected bool horizontal;

    Coroutine autoScroll = null;

    /// <summary>
    /// Component index into a Vector2, where 0 is x and 1 is y; Init sets both from the resolved
    /// direction.
    /// </summary>
    protected int scrollAxis = 1;
    protected int crossAxis = 0;

    public void RaiseOnRowPressed(UIRowBase row)
    {
        if(OnRowPressed != null) OnRowPressed(row);
    }

    //get access to data object
    public object this [int i]
    {
        get
        {
            // Indices at or past Count yield null rather than throwing.
            return (i < uiRects.Count) ? uiRects[i].o : null;
        }
    }

    public LinkedList<UIRowBase> Instances
    {
        get
        {
            return realRows;
        }
    }

    public int Count{
        get{
            return uiRects.Count;
        }
    }

    protected float ContentWidth
    {
        get
        {
            return content.rect.width;
        }
    }

    protected float ContentHeight
    {
        get
        {
            return content.rect.height;
        }
    }

    protected virtual void Awake()
    {
        scroll.onValueChanged.AddListener(HandleOnScrollChanged);
        headerController = scroll.gameObject.AddComponent<UIScrollHeaderController>();
    }

    void OnDestroy()
    {
        scroll.onValueChanged.RemoveListener(HandleOnScrollChanged);
    }

    void OnEnable()
    {
        if(mInitialized) Refresh();
    }

    void OnDisable()
    {
        // Rows go back to the pool on disable while the indices stay as they are; OnEnable's
        // Refresh rebuilds them from scratch.
        foreach(var row in realRows)
        {
            row.Clear();
            PoolManager.Remove(row.gameObject);
        }
        realRows.Clear();
    }

    protected virtual void Update()
    {
        // The flag lets many Add calls in one frame share a single Refresh.
        if(mIsDirty)
            Refresh();
    }

    //default layout
    public virtual void AddList<T>(IEnumerable<T> list, GameObject prefab = null)
    {
        if (prefab == null) prefab = defaultLayout;

        foreach(T o in list)
        {
            AddLayout(o, prefab);
        }
    }

    public virtual void SetDirty()
    {
        mIsDirty = true;
    }

    public virtual void Clear()
    {
        foreach(UIRowBase row in realRows)
        {
            row.Clear();
            PoolManager.Remove(row.gameObject);
        }

        // New collections are created rather than cleared, so a list obtained earlier from
        // Instances keeps its old contents.
        uiRects = new List<UIRect>();
        realRows = new LinkedList<UIRowBase>();
        headerController.Clear();

        firstRowIndex = 0;
        lastRowIndex = 0;

        lastRow = null;
        firstRow = null;

        mContainerSize = 0;
        scrollPosition = Vector2.zero;

        scroll.content.anchoredPosition = Vector2.zero;
        SetDirty();
    }

    public void SetScrollPosition(Vector2 pos)
    {
        scroll.content.anchoredPosition = pos;
        SetDirty();
    }

    public void SetScrollNormalizedPosition(Vector2 pos)
    {
        scroll.normalizedPosition = pos;
        SetDirty();
    }

    //get the data that corresponds to the top most visible row
    public virtual object GetTopData()
    {
        // firstRow is null until a refresh has spawned rows, and dereferencing it then throws.
        return firstRow.o;
    }

    public abstract void AddHeader(object o, GameObject prefab = null);

    public abstract void AddLayout(object o, GameObject prefab = null);

    public virtual void Refresh()
    {
        mIsDirty = false;

        // Init runs first so that content, the axes and mContainerSize are ready before sizing and
        // spawning.
        if(!mInitialized) Init();
        SetContainerSize();
        RefreshRows();
        headerController.Refresh();
    }

    void RefreshRows()
    {
        int count = uiRects.Count;
        var viewStart = ViewStart;
        var viewEnd = ViewEnd;
        firstRowIndex = 0;
        lastRowIndex = -1;
        firstRow = null;
        lastRow = null;

        //destroy all current real rows
        foreach(UIRowBase row in realRows)
            PoolManager.Remove(row.gameObject);
        
        realRows.Clear();

        // Find first and last rows
        while(firstRowIndex < count && GetRectEnd(firstRowIndex) < viewStart)
            firstRowIndex++;
        
        // Starting lastRowIndex one before firstRowIndex marks an empty run, and each AddLast then
        // extends it by one.
        lastRowIndex = firstRowIndex-1;

        // E.g. with records 100 units long, viewStart 250 and viewEnd 550, records 0 and 1 are
        // skipped and records 2 through 5 are spawned.
        while(lastRowIndex+1 < count && GetRectStart(lastRowIndex+1) < viewEnd)
            AddLast();
    }

    protected abstract Vector2 GetNextLayoutPosition(UIRect uiRect);

    protected abstract Vector2 GetLayoutSize(GameObject prefab, object data);

    protected virtual void Init()
    {
        mInitialized = true;
        mIsDirty = true;

        mContainerSize = 0;
        content = scroll.content;

        // Both defers to the ScrollRect's own flags, and if both are set, vertical takes
        // precedence for the axes below.
        if (direction == ScrollDirection.Both)
        {
            vertical = scroll.vertical;
            horizontal = scroll.horizontal;
        }
        else
        {
            vertical = direction == ScrollDirection.Vertical;
            horizontal = direction == ScrollDirection.Horizontal;
        }

        crossAxis = vertical ? 0 : 1;
        scrollAxis = vertical ? 1 : 0;
        
        SetContentPivot(content);
        
        // Zero puts the view at the start of the content, and scrollPosition is synced so the
        // first scroll event gets a correct direction.
        content.anchoredPosition = Vector2.zero;
        scrollPosition = content.anchoredPosition;
    }

    //sets the pivot of layout transform
    protected virtual void SetContentPivot(RectTransform t)
    {
        if(vertical)
        {
            // Vertical content hangs from the top edge and spans the full width, so
            // anchoredPosition.y grows as the view moves down the list.
            t.pivot = new Vector2(.5f, 1);
            t.SetAnchor(new Vector2(0, 1), new Vector2(1, 1));
            t.ExpandWidth();
        }
        else
        {
            t.pivot = new Vector2(0, .5f);
            t.SetAnchor(new Vector2(0, .5f), new Vector2(0, .5f));
            t.ExpandHeight();
        }
    }

    protected virtual void SetPivot(RectTransform t)
    {
        if(vertical)
        {
            t.pivot = new Vector2(.5f, 1);
            t.SetAnchor(new Vector2(.5f, 1), new Vector2(.5f, 1));
        }
        else
        {
            t.pivot = new Vector2(0, .5f);
            t.SetAnchor(new Vector2(0, .5f), new Vector2(0, .5f));
        }
    }

    protected virtual Vector2 GetPivot()
    {
        if(vertical)
            return new Vector2(.5f, 1);
        
        return new Vector2(0, .5f);
    }

    protected virtual void SetContainerSize()
    {
        var vec = content.sizeDelta;

        // Padding for both ends is added along the scroll axis only; with neither axis set, the
        // size is left unchanged.
        if(vertical)vec.y = mContainerSize + top + bottom;
        else if (horizontal) vec.x = mContainerSize + left + right;
        
        content.sizeDelta = vec;
    }

    protected virtual bool IsScrollingForward(Vector2 pos, Vector2 oldPos)
    {
        // Forward means content moving up (y increasing) when vertical, or moving left (x
        // decreasing) when horizontal, matching ViewStart's sign.
        return vertical ? pos.y > oldPos.y : pos.x < oldPos.x;
    }

    protected virtual bool IsScrollingBack(Vector2 pos, Vector2 oldPos)
    {
        return vertical ? pos.y < oldPos.y : pos.x > oldPos.x;
    }

    protected virtual void LockScroll(bool b)
    {
        if(vertical) scroll.vertical = !b;
        if(horizontal) scroll.horizontal = !b;

        if(b)content.anchoredPosition = Vector2.zero;
    }

    protected float ViewStart
    {
        get
        {
            // Horizontal content moves to negative x as it scrolls, so x is negated to give a
            // distance that grows forward the way y does.
            return vertical ? scroll.content.anchoredPosition.y : -scroll.content.anchoredPosition.x;
        }
    }

    protected float ViewEnd
    {
        get
        {
            Vector2 viewSize = scroll.viewport.rect.size;

            return vertical ? scroll.content.anchoredPosition.y + viewSize.y :  -scroll.content.anchoredPosition.x + viewSize.x;
        }
    }

    //spawns, translates instance (row) to its associated position, fills it with the index's corresponding data
    protected virtual UIRowBase SpawnRow(int index)
    {
        GameObject child = PoolManager.SpawnChild(content, uiRects[index].prefab);
        UIRowBase row = child.GetComponent<UIRowBase>();

        SetPivot(row.RectTransform);

        Vector2 rectPos = uiRects[index].position;
        // Layout positions grow downward from the top, while Unity's local y points up, so y is
        // negated.
        rectPos.y = -rectPos.y;
        row.RectTransform.localPosition = rectPos;

        row.GetComponent<RectTransform>().sizeDelta = uiRects[index].size;

        row.Data = uiRects[index].o;
        row.container = this;
        row.scrollRect = scroll;
        row.UIRect = uiRects[index];
        row.Index = index;

        if (OnSetRow != null) OnSetRow(row);

        return row;
    }

    //readies row to be added to list of real rows
    protected virtual void AddLast()
    {
        // Callers must keep lastRowIndex+1 below Count, because the index is advanced before
        // spawning.
        lastRowIndex++;
        var row = SpawnRow(lastRowIndex);
        realRows.AddLast(row);
        lastRow = uiRects[lastRowIndex];

        if(firstRow == null) firstRow = lastRow;
    }

    //readies row to be added to front of list of real rows
    protected virtual void AddFront()
    {
        firstRowIndex--;
        var row = SpawnRow(firstRowIndex);
        // The new instance becomes the first sibling, so sibling order tracks record order.
        row.transform.SetAsFirstSibling();
        realRows.AddFirst(row);
        firstRow = uiRects[firstRowIndex];

        if(lastRow == null) lastRow = firstRow;
    }

    protected virtual UIRowBase PopLast()
    {
        // Callers check realRows.Count first, since Last is null on an empty LinkedList.
        var row = realRows.Last.Value;
        realRows.RemoveLast();
        PoolManager.Remove(row.gameObject);
        lastRowIndex--;

        // lastRow becomes null only when the index drops below zero; otherwise it refers to the
        // preceding record even when that record has no spawned row.
        lastRow = lastRowIndex >= 0 ? uiRects[lastRowIndex] : null;

        return row;
    }
    
    protected virtual UIRowBase PopFirst()
    {
        var row = realRows.First.Value;
        realRows.RemoveFirst();
        PoolManager.Remove(row.gameObject);
        firstRowIndex++;

        firstRow = firstRowIndex < uiRects.Count ? uiRects[firstRowIndex] : null;

        return row;
    }

    protected float GetRectEnd(int index)
    {
        return GetRectEnd(uiRects[index]);
    }
    
    protected float GetRectStart(int index)
    {
        return GetRectStart(uiRects[index]);
    }

    protected float GetRectEnd(UIRect rect)
    {
        return vertical ? rect.yMax : rect.xMax;
    }

    protected float GetRectStart(UIRect rect)
    {
        return vertical ? rect.yMin : rect.xMin;
    }

    protected float GetCellLength(UIRect rect)
    {
        return vertical ? rect.height : rect.width;
    }

    protected void SnapContentToEnd()
    {
        Vector2 viewSize = scroll.viewport.rect.size;
        Vector2 vec = content.anchoredPosition;

        if(vertical)
            vec.y = mContainerSize - viewSize.y;
        else
            vec.x = -(mContainerSize - viewSize.x);

        content.anchoredPosition = vec;
    }

    protected bool ViewIsPastEndOfContent()
    {
        Vector2 viewSize = scroll.viewport.rect.size;
        
        var end = vertical ? content.anchoredPosition.y + viewSize.y : -content.anchoredPosition.x + viewSize.x;
        // E.g. vertical content of 1000, a 400 viewport and y at 700 give an end of 1100, which is
        // past the content.
        return end > mContainerSize;
    }

    public Vector2 GetLayoutPosition(object o)
    {
        Vector2 pos = Vector2.zero;
        // Matching uses == on object, which compares references, so an equal but distinct object
        // or a re-boxed value is not found, and a miss returns zero.
        UIRect rect = uiRects.Find((UIRect match) => {
            return o == (match.o);
        });

        if (rect != null)
        {
            pos = rect.position;
        }

        return pos;
    }

    public void ScrollToDataAnimated(object o, float offset = 0)
    {
        Vector2 pos = Vector2.zero;
        UIRect rect = uiRects.Find((UIRect match) => {
            return o == (match.o);
        });

        if (rect != null)
        {
            // Only the scroll-axis component is kept and shifted back by offset; an unknown object
            // leaves pos at zero, which scrolls to the start.
            pos[scrollAxis] = rect.position[scrollAxis];
            pos[scrollAxis] -= offset;
        }
        ScrollToPositionAnimated(pos);
    }

    public void ScrollToPositionAnimated(Vector2 pos, float speed = 3000)
    {
        // Any running animation is stopped first, so two coroutines never write the position at
        // once.
        if(autoScroll != null) StopCoroutine(autoScroll);

        autoScroll = StartCoroutine(LerpToPosition(pos, speed));
    }
    public float GetHeaderHeight(){
        return headerController.GetHeaderHeight();
    }

    IEnumerator LerpToPosition (Vector2 targetPos, float speed = 3000)
    {
        //kill any velocity the scroll has, so we can auto scroll freely
        scroll.velocity = Vector2.zero;

        Vector3 originalpos = content.anchoredPosition;
        Vector3 destination = targetPos;

        //we want to move in positive coordinates in the content space
        destination.y = Mathf.Abs(destination.y);
        destination.x = Mathf.Abs(destination.x);

        //clamp within contents bounds
        destination.y = Mathf.Clamp(destination.y, 0, content.rect.size.y);
        destination.x = Mathf.Clamp(destination.x, 0, content.rect.size.x);

        //cast x position as negative because in our UI layouts (horizontal only)
        //the content have negative x anchored positions
        destination.x = -destination.x;

        float distance = Mathf.Abs(destination[scrollAxis] - originalpos[scrollAxis]);
        float maxDuration = .5f;
        // Duration grows with distance but is capped at half a second: 1200 units at speed 3000
        // take 0.4s, while 3000 units take 0.5s.
        float duration = Mathf.Min(distance / speed, maxDuration);

        float beginTime = Time.time;
        float endTime = beginTime + duration;

        // A zero duration skips the loop, so the content jumps straight to the destination without
        // a division by zero.
        while( Time.time < endTime )
        {
            Vector3 pos = Vector3.Lerp(originalpos, destination, (Time.time - beginTime)/duration);
            content.anchoredPosition = pos;
            // Calling the handler directly each frame spawns and recycles rows along the path as
            // the content moves.
            HandleOnScrollChanged(scroll.normalizedPosition);
            yield return 0;
        }
        
        content.anchoredPosition = destination;
        //make sure our velocity is still zero so the scroll doesn't introduce any "drag" when
        //user releases their input
        scroll.velocity = Vector2.zero;
        HandleOnScrollChanged(scroll.normalizedPosition);
    }

    /// <summary>
    /// Subclasses recycle rows here on scroll changes; Awake registers it on onValueChanged.
    /// </summary>
    protected abstract void HandleOnScrollChanged(Vector2 pos);
}
