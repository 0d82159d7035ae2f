using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace com.dalvalin.space
{
    /// <summary>
    /// Scroll list of headers and rows over the ScrollRect on the same object. Each added object
    /// gets a ScrollCell measured by its row prefab's GetSize. Cells fill lines across the scroll,
    /// from left to the far edge minus right, and lines are spacing apart; a header takes a line of
    /// its own. Headers are spawned at once and pinned by the header controller, while rows are
    /// spawned through PoolManager only while their cell is in view.
    /// </summary>
    public class UIScroll : MonoBehaviour
    {
        public UIRowBase defaultHeader;
        public UIRowBase defaultLayout;
        public UIScreen screen;

        public float left;
        public float right;
        public float spacing;

        public event Action<UIRowBase> OnRowPressed;

        private List<ScrollCell> cells = new List<ScrollCell>();
        private List<object> datas = new List<object>();
        private List<UIRowBase> prefabs = new List<UIRowBase>();

        private ScrollRect mScroll;
        private UIScrollHeaderController mHeaderController;
        private int mScrollAxis;
        private Coroutine mAnimation;
        private bool mDirty;

        // Layout cursor: where the next cell goes, and the end of the cells placed so far.
        private Vector2 mNext;
        private float mLength;

        public ScrollRect Scroll
        {
            get
            {
                if (mScroll == null)
                {
                    Setup();
                }
                return mScroll;
            }
        }

        public UIScrollHeaderController HeaderController
        {
            get
            {
                if (mScroll == null)
                {
                    Setup();
                }
                return mHeaderController;
            }
        }

        /// <summary>
        /// 1 (y) for a vertical scroll, 0 (x) for a horizontal one.
        /// </summary>
        public int ScrollAxis
        {
            get
            {
                if (mScroll == null)
                {
                    Setup();
                }
                return mScrollAxis;
            }
        }

        public bool IsAnimating { get; private set; }

        public ScrollCell this[int i]
        {
            get { return i < cells.Count ? cells[i] : null; }
        }

        public int Count
        {
            get { return cells.Count; }
        }

        public int CountLayouts
        {
            get { return cells.Count(cell => !cell.isHeader); }
        }

        public int HeaderCount
        {
            get { return cells.Count(cell => cell.isHeader); }
        }

        private RectTransform Content
        {
            get { return Scroll.content; }
        }

        private int CrossAxis
        {
            get { return 1 - ScrollAxis; }
        }

        private void Setup()
        {
            mScroll = GetComponent<ScrollRect>();
            // The same rule as the header controller's, so both agree on the axis.
            mScrollAxis = mScroll.horizontal ? 0 : 1;
            mHeaderController = GetComponent<UIScrollHeaderController>();
            if (mHeaderController == null)
            {
                mHeaderController = gameObject.AddComponent<UIScrollHeaderController>();
            }
            mScroll.onValueChanged.AddListener(HandleOnScrollChanged);

            // Content hangs from the top edge across the full width, or from the left edge across
            // the full height.
            RectTransform content = mScroll.content;
            content.anchorMin = mScrollAxis == 1 ? new Vector2(0, 1) : Vector2.zero;
            content.anchorMax = mScrollAxis == 1 ? Vector2.one : new Vector2(0, 1);
            content.pivot = mScrollAxis == 1 ? new Vector2(0.5f, 1) : new Vector2(0, 0.5f);
            content.sizeDelta = Vector2.zero;
        }

        private void OnDestroy()
        {
            if (mScroll != null)
            {
                mScroll.onValueChanged.RemoveListener(HandleOnScrollChanged);
            }
        }

        private void OnDisable()
        {
            // A deactivated object loses its coroutines, so a running animation never finishes.
            IsAnimating = false;
        }

        private void Update()
        {
            if (mDirty)
            {
                Refresh();
            }
        }

        /// <summary>
        /// Sets the scroll up, once. Its cells stay: a screen opened again keeps its rows.
        /// </summary>
        public void Init()
        {
            if (mScroll == null)
            {
                Setup();
            }
        }

        /// <summary>
        /// Removes every cell. With resetPosition the content also goes back to the start.
        /// </summary>
        public void Clear(bool resetPosition)
        {
            RemoveCells(0);
            if (resetPosition)
            {
                Content.anchoredPosition = Vector2.zero;
            }
        }

        public ScrollCell AddHeader(object o, UIRowBase prefab = null)
        {
            if (prefab == null)
            {
                prefab = defaultHeader;
            }
            return Add(o, prefab, true);
        }

        public ScrollCell AddLayout(object o, UIRowBase prefab = null)
        {
            if (prefab == null)
            {
                prefab = defaultLayout;
            }
            return Add(o, prefab, false);
        }

        public void AddList<T>(IEnumerable<T> list, UIRowBase prefab = null)
        {
            foreach (T o in list)
            {
                AddLayout(o, prefab);
            }
        }

        /// <summary>
        /// Removes the cells from index to the end, returning their rows to the pool.
        /// </summary>
        public void RemoveCells(int index)
        {
            int count = cells.Count - index;
            HeaderController.RemoveHeadersInRange(index, count);
            for (int i = index; i < cells.Count; i++)
            {
                Despawn(cells[i]);
            }
            cells.RemoveRange(index, count);
            datas.RemoveRange(index, count);
            prefabs.RemoveRange(index, count);
            Relayout();
        }

        /// <summary>
        /// Sizes the content to the cells, spawns the rows now in view and updates the pinned
        /// headers.
        /// </summary>
        public void Refresh()
        {
            mDirty = false;
            Vector2 size = Content.sizeDelta;
            size[ScrollAxis] = mLength;
            Content.sizeDelta = size;
            UpdateRows();
            HeaderController.Refresh();
        }

        /// <summary>
        /// Measures every cell again, for rows whose size depends on state that has changed, and
        /// lays them out anew.
        /// </summary>
        public void Rebuild()
        {
            foreach (ScrollCell cell in cells)
            {
                if (!cell.isHeader)
                {
                    Despawn(cell);
                }
                cell.size = Measure(cell.index);
            }
            Relayout();
            Refresh();
        }

        /// <summary>
        /// Lets the spawned rows show state that changed outside their data.
        /// </summary>
        public void RefreshInstances()
        {
            foreach (ScrollCell cell in cells)
            {
                foreach (UIRowBase row in cell.instances)
                {
                    row.Refresh();
                }
            }
        }

        /// <summary>
        /// The first cell whose data equals o, or null.
        /// </summary>
        public ScrollCell FindCell(object o)
        {
            int index = datas.FindIndex(data => Equals(data, o));
            return index < 0 ? null : cells[index];
        }

        public Vector2 GetHeaderPosition(int i)
        {
            return cells.Where(cell => cell.isHeader).ElementAt(i).position;
        }

        public float GetHeaderHeight()
        {
            return HeaderController.GetHeaderHeight();
        }

        /// <summary>
        /// The size of all cells: their length along the scroll, and the view's width across it.
        /// </summary>
        public Vector2 GetSize()
        {
            Vector2 size = Scroll.viewport.rect.size;
            size[ScrollAxis] = mLength;
            return size;
        }

        public void SetPosition(Vector2 pos)
        {
            Content.anchoredPosition = ToContentPosition(pos);
            Reposition();
        }

        public void SetScrollPosition(Vector2 pos)
        {
            SetPosition(pos);
        }

        public void SetScrollNormalizedPosition(Vector2 pos)
        {
            Scroll.normalizedPosition = pos;
            Reposition();
        }

        /// <summary>
        /// Jumps to the cell, usually a header, whose data is the section name.
        /// </summary>
        public void SetScrollNormalizedPosition(string section)
        {
            ScrollCell cell = FindCell(section);
            if (cell != null)
            {
                SetPosition(cell.position);
            }
        }

        public void ScrollToPositionAnimated(Vector2 pos)
        {
            Animate(pos, 0.5f, 3000f);
        }

        /// <summary>
        /// Scrolls until the cell holding o sits offset below the start of the view, moving at speed
        /// units per second for at most time seconds.
        /// </summary>
        public void ScrollToDataAnimated(object o, float offset, float time, float speed = 3000f)
        {
            ScrollCell cell = FindCell(o);
            Vector2 pos = Vector2.zero;
            if (cell != null)
            {
                pos[ScrollAxis] = cell.position[ScrollAxis] - offset;
            }
            Animate(pos, time, speed);
        }

        public void RaiseOnRowPressed(UIRowBase row)
        {
            if (OnRowPressed != null)
            {
                OnRowPressed(row);
            }
        }

        private ScrollCell Add(object o, UIRowBase prefab, bool isHeader)
        {
            ScrollCell cell = new ScrollCell();
            cell.index = cells.Count;
            cell.isHeader = isHeader;
            cells.Add(cell);
            datas.Add(o);
            prefabs.Add(prefab);

            cell.size = Measure(cell.index);
            Place(cell);

            if (isHeader)
            {
                UIScrollHeader header = PoolManager.SpawnChild(Content, prefab.gameObject).GetComponent<UIScrollHeader>();
                cell.instances.Add(header);
                Bind(header, cell);
                HeaderController.RegisterHeader(header);
            }

            mDirty = true;
            return cell;
        }

        /// <summary>
        /// A header always spans the full width of the view.
        /// </summary>
        private Vector2 Measure(int index)
        {
            Vector2 size = prefabs[index].GetSize(datas[index], this);
            if (cells[index].isHeader)
            {
                size[CrossAxis] = Scroll.viewport.rect.size[CrossAxis];
            }
            return size;
        }

        /// <summary>
        /// Puts the cell after the previous one, or at the start of a new line when it is a header,
        /// follows a header, or would cross the far edge.
        /// </summary>
        private void Place(ScrollCell cell)
        {
            int axis = ScrollAxis;
            int cross = CrossAxis;

            if (cell.index == 0)
            {
                mNext = Vector2.zero;
                mNext[cross] = left;
                mLength = 0;
            }
            else if (cell.isHeader || cells[cell.index - 1].isHeader
                || mNext[cross] + cell.size[cross] > Scroll.viewport.rect.size[cross] - right)
            {
                mNext[axis] = mLength + spacing;
                mNext[cross] = left;
            }

            Vector2 position = mNext;
            if (cell.isHeader)
            {
                position[cross] = 0;
            }
            cell.position = position;
            mNext[cross] += cell.size[cross];
            mLength = Mathf.Max(mLength, position[axis] + cell.size[axis]);
        }

        private void Relayout()
        {
            // Place starts over at the first cell; this covers an empty list.
            mLength = 0;
            foreach (ScrollCell cell in cells)
            {
                Place(cell);
                if (cell.isHeader)
                {
                    UIScrollHeader header = (UIScrollHeader)cell.instances[0];
                    header.RectTransform.sizeDelta = cell.size;
                    header.position = ToAnchoredPosition(cell.position);
                }
            }
            mDirty = true;
        }

        private void Bind(UIRowBase row, ScrollCell cell)
        {
            RectTransform rect = row.RectTransform;
            rect.anchorMin = new Vector2(0, 1);
            rect.anchorMax = new Vector2(0, 1);
            rect.pivot = new Vector2(0, 1);
            rect.sizeDelta = cell.size;
            row.SetPosition(ToAnchoredPosition(cell.position));

            row.ScrollCell = cell;
            row.Index = cell.index;
            row.uiScroll = this;
            row.scrollRect = Scroll;
            row.Data = datas[cell.index];
        }

        private void Despawn(ScrollCell cell)
        {
            foreach (UIRowBase row in cell.instances)
            {
                row.Clear();
                PoolManager.Remove(row.gameObject);
            }
            cell.instances.Clear();
        }

        /// <summary>
        /// Spawns the rows whose cells overlap the view and returns the others to the pool.
        /// </summary>
        private void UpdateRows()
        {
            int axis = ScrollAxis;
            float start = axis == 1 ? Content.anchoredPosition.y : -Content.anchoredPosition.x;
            float end = start + Scroll.viewport.rect.size[axis];

            foreach (ScrollCell cell in cells)
            {
                if (cell.isHeader)
                {
                    continue;
                }

                bool visible = cell.position[axis] < end && cell.position[axis] + cell.size[axis] > start;
                if (visible && cell.instances.Count == 0)
                {
                    UIRowBase row = PoolManager.SpawnChild(Content, prefabs[cell.index].gameObject).GetComponent<UIRowBase>();
                    cell.instances.Add(row);
                    Bind(row, cell);
                }
                else if (!visible && cell.instances.Count > 0)
                {
                    Despawn(cell);
                }
            }
        }

        private void Reposition()
        {
            UpdateRows();
            HeaderController.Refresh();
        }

        private void HandleOnScrollChanged(Vector2 pos)
        {
            UpdateRows();
        }

        /// <summary>
        /// Cell positions grow down and right, while the content's y grows up.
        /// </summary>
        private static Vector2 ToAnchoredPosition(Vector2 cellPosition)
        {
            return new Vector2(cellPosition.x, -cellPosition.y);
        }

        /// <summary>
        /// Takes a cell position or an anchored position (either sign) along the scroll axis and
        /// gives the content position that brings it to the start of the view, kept within the
        /// content.
        /// </summary>
        private Vector2 ToContentPosition(Vector2 pos)
        {
            int axis = ScrollAxis;
            float max = Mathf.Max(0, mLength - Scroll.viewport.rect.size[axis]);
            float distance = Mathf.Clamp(Mathf.Abs(pos[axis]), 0, max);
            Vector2 contentPosition = Vector2.zero;
            contentPosition[axis] = axis == 1 ? distance : -distance;
            return contentPosition;
        }

        private void Animate(Vector2 pos, float time, float speed)
        {
            // A new animation replaces the running one.
            if (mAnimation != null)
            {
                StopCoroutine(mAnimation);
            }
            mAnimation = StartCoroutine(LerpToPosition(ToContentPosition(pos), time, speed));
        }

        /// <summary>
        /// Moves at speed units per second, capped at time seconds. For example, 900 units at 3000
        /// per second take 0.3 s.
        /// </summary>
        private IEnumerator LerpToPosition(Vector2 destination, float time, float speed)
        {
            IsAnimating = true;
            Scroll.velocity = Vector2.zero;

            Vector2 origin = Content.anchoredPosition;
            float duration = Mathf.Min(Vector2.Distance(origin, destination) / speed, time);
            float beginTime = Time.time;

            while (Time.time < beginTime + duration)
            {
                Content.anchoredPosition = Vector2.Lerp(origin, destination, (Time.time - beginTime) / duration);
                Reposition();
                yield return null;
            }

            Content.anchoredPosition = destination;
            Scroll.velocity = Vector2.zero;
            Reposition();
            IsAnimating = false;
            mAnimation = null;
        }
    }
}
