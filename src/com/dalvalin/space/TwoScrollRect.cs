/*
 * Picks the scroll that owns a drag once, at its start, and sends every later event of that drag
 * to the same scroll, so one gesture never moves both.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace com.dalvalin.space
{
    /// <summary>
    /// A scroll inside another scroll. A drag that starts mostly across this scroll's direction
    /// moves the parent scroll instead, so either can be dragged where they overlap.
    /// </summary>
    public class TwoScrollRect : ScrollRect
    {
        private ScrollRect parentScroll;
        /// <summary>
        /// Set only in OnBeginDrag and read by OnDrag and OnEndDrag, so the choice holds for the
        /// whole drag.
        /// </summary>
        private bool routeToParent;

        public void SetParentScroll(ScrollRect parent)
        {
            parentScroll = parent;
        }

        public override void OnBeginDrag(PointerEventData eventData)
        {
            Vector2 delta = eventData.delta;
            // For a horizontal scroll, a first delta of (2, 5) counts as across and goes to the
            // parent; equal components stay here.
            bool across = horizontal ? Mathf.Abs(delta.y) > Mathf.Abs(delta.x) : Mathf.Abs(delta.x) > Mathf.Abs(delta.y);
            // Without a parent every drag stays here.
            routeToParent = parentScroll != null && across;
            if (routeToParent)
            {
                parentScroll.OnBeginDrag(eventData);
            }
            else
            {
                base.OnBeginDrag(eventData);
            }
        }

        public override void OnDrag(PointerEventData eventData)
        {
            if (routeToParent)
            {
                parentScroll.OnDrag(eventData);
            }
            else
            {
                base.OnDrag(eventData);
            }
        }

        public override void OnEndDrag(PointerEventData eventData)
        {
            if (routeToParent)
            {
                parentScroll.OnEndDrag(eventData);
            }
            else
            {
                base.OnEndDrag(eventData);
            }
            routeToParent = false;
        }
    }
}
