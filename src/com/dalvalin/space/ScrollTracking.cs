/*
 * Tracks which section of a vertical scroll list is on screen, moves a selector indicator to
 * match, and can animate the list to a chosen section. Init waits for the end of the frame,
 * records a target scroll position for each header, builds a span from each header to the next,
 * then listens for scroll changes. Each change picks a header index either from header positions
 * or from the span that overlaps the view most. SetCurrentHeaderIndex moves the selector only when
 * the index changes. SnapTo detaches scroll tracking while the selector animates and reattaches it
 * when the selector reports done.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
namespace com.dalvalin.space{
public class ScrollTracking : MonoBehaviour
{
    public TrackOptions trackOption;
    public List<RectTransform> headers;
    public ScrollRect scrollRect;
    public RectTransform verticalLayout;
    public Selector selector;
    /// <summary>
    /// Added to each header's y in GetPosition, which shifts where snapping stops.
    /// </summary>
    public Vector2 offset = Vector2.zero;
    protected int currentHeaderIndex;
    /// <summary>
    /// Set while SmoothSnap runs; further SnapTo calls are ignored until it ends.
    /// </summary>
    private bool isAutoScrolling;
    // <UIrect, position>
    private Dictionary<RectTransform, Vector2> headerPosDict = new Dictionary<RectTransform, Vector2>();
    // <UIRect, start&end position of the area>

    private Dictionary<RectTransform, UIInfo> layoutBlockDict = new Dictionary<RectTransform, UIInfo>();
    private float indicatorSpeed = 1000f;

    public virtual void Init()
    {
        // StartCoroutine needs an active object, so an inactive one skips the whole setup.
        if (gameObject == null || !gameObject.activeInHierarchy)
            return;
        StartCoroutine(CalculateHeadersPos());
    }


    IEnumerator CalculateHeadersPos()
    {
        Clear();
        // Waiting for the end of the frame lets layout settle before header positions are read.
        yield return new WaitForEndOfFrame();
        headerPosDict.Clear();
        layoutBlockDict.Clear();
        for (int i = 0; i < headers.Count; i++)
        {
            Vector2 pos = GetPosition(headers[i]);
            // Dictionary.Add throws if a header appears twice in the list.
            headerPosDict.Add(headers[i], pos);
        }

        for (int i = 0; i < headerPosDict.Count; i++)
        {
            // Each span runs from one past the header's scroll position to the next header's
            // position, and the last span reaches the layout height: headers at 0 and 600 in a
            // 1500 layout give spans 1–600 and 601–1500.
            float start = headerPosDict[headers[i]].y + 1;
            float end;
            if (i == headers.Count - 1)
            {
                end = verticalLayout.rect.height;
            }
            else
            {
                end = headerPosDict[headers[i + 1]].y;
            }

            UIInfo block = new UIInfo((int)start, (int)end);
            layoutBlockDict.Add(headers[i], block);
        }

        // This anonymous delegate can only be detached through RemoveAllListeners, which Clear and
        // SnapTo use.
        scrollRect.onValueChanged.AddListener(delegate (Vector2 pos)
        {
            OnScrolling(pos);
        });
        if (selector != null)
        {
            selector.OnIndicatorMoveDone += OnIndicatorDone;
        }
    }

    public virtual void Clear()
    {
        // RemoveAllListeners drops every runtime listener on the scroll event, not only the one
        // this class added.
        scrollRect.onValueChanged.RemoveAllListeners();
        headerPosDict.Clear();
        if (selector != null)
        {
            selector.OnIndicatorMoveDone -= OnIndicatorDone;
        }

        layoutBlockDict.Clear();
    }

    public virtual int GetCurrentHeaderIndex()
    {
        return currentHeaderIndex;
    }

    public void SnapTo(RectTransform target)
    {
        if (isAutoScrolling)
        {
            return;
        }
        if (target == null)
        {
            return;
        }
        // Forcing a canvas update makes GetPosition read the current layout rather than the
        // previous frame's.
        Canvas.ForceUpdateCanvases();
        isAutoScrolling = true;
        Vector2 newPosition = GetPosition(target);
        float movingTime = 0.2f;
        if (selector != null)
        {
            // Tracking is detached during the snap so that intermediate scroll events do not move
            // the indicator; OnIndicatorDone reattaches it.
            scrollRect.onValueChanged.RemoveAllListeners();
            // The snap takes 0.05s less than the selector's move, so scrolling finishes before the
            // indicator does.
            movingTime = selector.movingTime - 0.05f;
        }
        StartCoroutine(SmoothSnap(newPosition, movingTime));
        int previousIndex = currentHeaderIndex;
        for (int i = 0; i < headers.Count; i++)
        {
            if (target == headers[i])
            {
                SetCurrentHeaderIndex(i, true);
                break;
            }
        }
        // When the index did not change, no MoveIndicator call was made, so tracking is reattached
        // here directly.
        if (selector != null && currentHeaderIndex == previousIndex)
        {
            OnIndicatorDone();
        }
    }

    public IEnumerator SmoothSnap(Vector2 newPos, float movingTime = 0.2f)
    {
        scrollRect.velocity = Vector2.zero;
        float timer = 0;
        float viewportHeight = scrollRect.viewport.rect.height;
        // The target is clamped to the largest scroll offset, which is layout height minus
        // viewport height.
        if (newPos.y > verticalLayout.sizeDelta.y - viewportHeight)
        {
            newPos.y = verticalLayout.sizeDelta.y - viewportHeight;
        }

        float speed = 200;
        float distance = Mathf.Abs(verticalLayout.anchoredPosition.y - newPos.y);
        // Speed is chosen so the distance takes movingTime: 400 units over 0.2s give 2000 units
        // per second.
        speed = distance / movingTime;
        while (verticalLayout.anchoredPosition.y != newPos.y)
        {
            verticalLayout.anchoredPosition = Vector2.MoveTowards(verticalLayout.anchoredPosition, newPos, speed * Time.deltaTime);
            timer += Time.deltaTime;
            // The timer ends the loop after movingTime even if MoveTowards has not arrived, and
            // the assignment after the loop lands exactly.
            if (timer >= movingTime)
            {
                break;
            }

            yield return null;
        }

        verticalLayout.anchoredPosition = newPos;
        scrollRect.velocity = Vector2.zero;
        isAutoScrolling = false;
    }

    private void OnIndicatorDone()
    {
        scrollRect.onValueChanged.AddListener(delegate (Vector2 pos)
        {
            OnScrolling(pos);
        });
    }

    public Vector2 GetPosition(RectTransform item)
    {
        // The work is done in the scroll rect's local space: half the item's height plus offset.y
        // is added to its y before it is measured from the layout's position.
        Vector2 position = scrollRect.transform.InverseTransformPoint(item.position);
        position.y = position.y + item.sizeDelta.y / 2 + offset.y;
        Vector2 targetP = (Vector2)scrollRect.transform.InverseTransformPoint(verticalLayout.position) - position;
        // x is kept at the content's current x, so snapping moves only vertically.
        targetP.x = scrollRect.content.localPosition.x;
        return targetP;
    }

    private void OnScrolling(Vector2 pos)
    {
        float y = verticalLayout.anchoredPosition.y;
        if (headerPosDict == null)
        {
            return;
        }

        if (headerPosDict.Count == 1)
        {
            return;
        }

        if (trackOption == TrackOptions.IndexBasedOnHeader)
        {
            TrackScrollAnchorBasedOnTheHeader();
        }
        else
        {
            TrackScrollAnchorBasedOnTheSizeOfEachGrid(y);
        }
    }

    public void SetCurrentHeaderIndex(int index, bool moveOnSnap = false)
    {
        if (index != currentHeaderIndex)
        {
            currentHeaderIndex = index;
            if (selector != null)
            {
                selector.MoveIndicator(currentHeaderIndex, 700f, moveOnSnap);
            }
        }
    }

    /**
    * Get the current block index and set indicator to that block
    */
    public void TrackScrollAnchorBasedOnTheHeader()
    {
        SetCurrentHeaderIndex(GetSelectorIndex(), false);
    }

    /**
    *Get the selector index based on the scroll y amount
    */
    public int GetSelectorIndex()
    {
        float y = scrollRect.content.anchoredPosition.y;
        int index = 0;
        // At the bottom of the scroll range the last header wins, because the loop below never
        // checks the last header.
        bool isScrollDownToBottom = y >= (verticalLayout.sizeDelta.y - scrollRect.viewport.rect.height);
        if (isScrollDownToBottom)
        {
            return headers.Count - 1;
        }

        for (int i = 0; i < headers.Count - 1; i++)
        {
            if (headerPosDict.ContainsKey(headers[i]))
            {
                // The scan stops at the first header whose position exceeds y: positions 0, 500
                // and 1200 with y at 600 yield index 1.
                if (y < headerPosDict[headers[i]].y)
                {
                    break;
                }

                index = i;
            }
        }

        return index;
    }

    /**
    *Get the selector index based on the size of each grid
    */
    void TrackScrollAnchorBasedOnTheSizeOfEachGrid(float y)
    {
        float start = y;
        float end = y + scrollRect.viewport.rect.height;
        float maxOverlap = 0;
        int currentBlockIndex = 0;
        // Both sides are truncated to ints, so a position within the same whole unit as the
        // maximum counts as the bottom.
        bool isScrollDownToBottom = (int)start >= (int)(verticalLayout.sizeDelta.y - scrollRect.viewport.rect.height);
        if (isScrollDownToBottom)
        {
            currentBlockIndex = layoutBlockDict.Count - 1;
            
        }
        else
        {
            for (int i = 0; i < layoutBlockDict.Count; i++)
            {
                if (IsOverlapping(start, end, layoutBlockDict[headers[i]].start, layoutBlockDict[headers[i]].end))
                {
                    float amount = GetAmountOverlap(start, end, layoutBlockDict[headers[i]].start, layoutBlockDict[headers[i]].end);
                    // Using <= lets a later block win ties, and index 0 stays when nothing
                    // overlaps. A view of 400–1000 over spans 1–500 and 501–1400 overlaps them by
                    // 100 and 499, which chooses index 1.
                    if (maxOverlap <= amount)
                    {
                        maxOverlap = amount;
                        currentBlockIndex = i;
                    }
                }
            }
        }

        SetCurrentHeaderIndex(currentBlockIndex, false);
    }

    private bool IsOverlapping(float start1, float end1, float start2, float end2)
    {
        // Spans are treated as closed, so touching at a single point counts as overlap.
        bool isOverlapping = ((start1 <= end2) && (start2 <= end1));
        return isOverlapping;
    }

    /*
    *Calculate how many pixels they have been overlapped
    */
    private float GetAmountOverlap(float start1, float end1, float start2, float end2)
    {
        // two overlapping situations
        if (start2 <= start1)
        {
            // The overlap is the smaller end minus the later start.
            return (Mathf.Min(end1, end2) - start1);
        }
        else if (start2 > start1)
        {
            return (Mathf.Min(end1, end2) - start2);
        }
        else
        {
            return 0;
        }
    }
}
}
