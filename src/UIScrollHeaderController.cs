/*
 * Keeps section headers stuck at the leading edge of a ScrollRect. Every scroll change calls
 * UpdateHeaderPositions, which finds the last header whose start has been scrolled past. That
 * header and those before it are reparented onto the fixed viewport, while later headers go back
 * into the scrolling content at their registered positions. The pinned header is pushed off as the
 * next one approaches, and headers far outside the view are deactivated.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

[RequireComponent(typeof(ScrollRect))]
public class UIScrollHeaderController : MonoBehaviour {
    /// <summary>
    /// Holds 0 for the x axis and 1 for y, and is used to index Vector2 values. A ScrollRect that
    /// scrolls both ways is treated as horizontal.
    /// </summary>
    private int scrollAxis;
    private List<UIScrollHeader> headers = new List<UIScrollHeader>();
    private ScrollRect scroll;
    /// <summary>
    /// Index into headers of the header currently pinned, or -1 before the first header is reached.
    /// </summary>
    private int currentHeader;

    public int Count {
        get { return headers.Count; }
    }

    public int CurrentHeaderIndex {
        get { return currentHeader; }
    }

    private void Awake() {
        scroll = GetComponent<ScrollRect>();
        scroll.onValueChanged.AddListener(HandleOnScrollValueChanged);
        scrollAxis = scroll.horizontal ? 0 : 1;
    }

    private void OnDestroy() {
        scroll.onValueChanged.RemoveListener(HandleOnScrollValueChanged);
    }

    public void Refresh() {
        UpdateHeaderPositions();
    }

    public void Clear() {
        foreach (var header in headers) {
            PoolManager.Remove(header.gameObject);
        }
        headers = new List<UIScrollHeader>();
    }

    public void RegisterHeader(UIScrollHeader header) {
        if (header == null) {
            Debug.LogError("attempt to add null header");
            return;
        }

        headers.Add(header);
        // position is the header's place inside the content, captured once here. PushHeader
        // restores it, so a header must be registered while it is still laid out in the content.
        header.position = header.RectTransform.anchoredPosition;
    }

    public void RemoveHeader(UIScrollHeader header) {
        if (header == null) {
            return;
        }
        headers.Remove(header);
    }

    public void RemoveHeadersInRange(int start, int count) {
        var end = start + count;
        // Removes headers whose cell index lies in [start, start + count); start 3 with count 2
        // removes indices 3 and 4. Unlike in Clear, the removed headers are not returned to the
        // pool.
        headers.RemoveAll(header => header.ScrollCell.index >= start && header.ScrollCell.index < end);
    }

    private void PopHeader(UIScrollHeader header) {
        // Moving the header onto the viewport keeps it still while the content scrolls under it.
        if (header.transform.parent != scroll.viewport.transform) {
            header.transform.SetParent(scroll.viewport.transform);
        }

        // recompute the header position depending on the scroll axis
        header.RectTransform.anchoredPosition = scroll.horizontal ?
            new Vector2(-header.GetSize(header.Data).x, header.RectTransform.anchoredPosition.y) :
            new Vector2(header.RectTransform.anchoredPosition.x, header.GetSize(header.Data).y);
    }

    private void PushHeader(UIScrollHeader header) {
        if (header.transform.parent != scroll.content.transform) {
            header.transform.SetParent(scroll.content.transform);
        }

        // restore the header position and set it as the last sibling
        // this will set the correct draw order for the header elements
        header.RectTransform.anchoredPosition = header.position;
        // Drawing last puts the header above the content's cells.
        header.transform.SetAsLastSibling();
    }

    private void UpdateHeaderPositions() {
        var pos = Mathf.Abs(scroll.content.anchoredPosition[scrollAxis]);
        currentHeader = GetHeaderForPosition(scroll.content.anchoredPosition);

        // iterate through the header list and make them active
        for (int i = headers.Count - 1; i >= 0; i--) {
            var header = headers[i];
            // Headers not yet reached go back into the content. One whose offset exceeds the
            // scroll offset plus the viewport size is hidden: with offset 500 and viewport 800, a
            // header at 1400 is turned off and one at 1200 on.
            if (i > currentHeader) {
                // we have not scrolled past this header yet
                PushHeader(headers[i]);
                // this is an optimization aimed at preventing headers that
                // have been scrolled past the viewport to be turned on
                if (Mathf.Abs(header.position[scrollAxis]) > pos + scroll.viewport.rect.size[scrollAxis])
                    header.gameObject.SetActive(false);
                else
                    header.gameObject.SetActive(true);
            }
            else {
                PopHeader(headers[i]);
                // The header just before the current one stays active so it can be seen leaving,
                // and earlier ones are hidden.
                if (i < currentHeader - 1) {
                    header.gameObject.SetActive(false);
                }
            }

            // only compute the position if we have passed the first header
            if (currentHeader >= 0) {
                var xy = Vector2.zero;
                // if we are not at the last header
                if (currentHeader < headers.Count - 1) {
                    float next;
                    if (scroll.horizontal)
                        next = -scroll.content.anchoredPosition.x - headers[currentHeader + 1].position.x;
                    else
                        next = scroll.content.anchoredPosition.y + headers[currentHeader + 1].position.y;
                    // if we are close to the next header
                    if (next > -headers[i].GetSize()[scrollAxis]) {
                        // next is how far the content has passed the next header. Once it is
                        // within one header size, the pinned header is shifted by next + size, so
                        // the next header pushes it out. For example, vertical with next -20 and
                        // size 50 gives an offset of 30.
                        if (scroll.vertical)
                            xy[scrollAxis] += next + headers[i].GetSize()[scrollAxis];
                        else
                            xy[scrollAxis] -= next + headers[i].GetSize()[scrollAxis];
                    }
                }
                headers[currentHeader].RectTransform.anchoredPosition = xy;
                headers[currentHeader].gameObject.SetActive(true);
            }
        }
    }

    private void HandleOnScrollValueChanged(Vector2 pos) {
        UpdateHeaderPositions();
    }

    public float GetHeaderHeight() {
        if (headers.Count > 0)
            return headers[0].RectTransform.rect.height;
        return 0;
    }

    /// <summary>
    /// Scans from the last header backwards and returns the first whose start has been reached,
    /// allowing 0.01 units of tolerance; it also writes currentHeader. Vertical example: content y
    /// 300 and header y values 0, -250 and -600 give 300, 50 and -300, so it returns index 1.
    /// </summary>
    private int GetHeaderForPosition(Vector2 pos) {
        currentHeader = -1;
        for (int i = headers.Count - 1; i >= 0; i--) {
            float nextPos;
            if (scroll.horizontal)
                nextPos = -pos.x - headers[i].position.x;
            else
                nextPos = pos.y + headers[i].position.y;
            if (nextPos >= -0.01f) {
                currentHeader = i;
                break;
            }
        }
        return currentHeader;
    }
}
