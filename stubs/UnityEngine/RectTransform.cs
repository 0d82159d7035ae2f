// Stand-in for the Unity engine: RectTransform. The rect is computed as Unity lays it out: its
// size is the parent's rect size times (anchorMax - anchorMin) plus sizeDelta, placed around the
// pivot; anchoredPosition is the pivot's offset from the anchor reference point in the parent's
// rect, and localPosition follows from it. A root Canvas sizes its RectTransform to the screen.
// A change of size, anchors or sizeDelta sends OnRectTransformDimensionsChange down the hierarchy.
using System;

namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }

        Vector2 mAnchorMin = new Vector2(0.5f, 0.5f);
        Vector2 mAnchorMax = new Vector2(0.5f, 0.5f);
        Vector2 mAnchoredPosition;
        Vector2 mSizeDelta = new Vector2(100f, 100f);
        Vector2 mPivot = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMin { get { return mAnchorMin; } set { if (mAnchorMin != value) { mAnchorMin = value; DimensionsChanged(); } } }
        public Vector2 anchorMax { get { return mAnchorMax; } set { if (mAnchorMax != value) { mAnchorMax = value; DimensionsChanged(); } } }
        public Vector2 anchoredPosition { get { DriveRoot(); return mAnchoredPosition; } set { mAnchoredPosition = value; } }
        public Vector2 sizeDelta { get { DriveRoot(); return mSizeDelta; } set { if (mSizeDelta != value) { mSizeDelta = value; DimensionsChanged(); } } }
        public Vector2 pivot { get { return mPivot; } set { mPivot = value; } }

        Vector2 ParentSize { get { return parent is RectTransform p ? p.rect.size : Vector2.zero; } }

        public Rect rect
        {
            get
            {
                DriveRoot();
                var size = Vector2.Scale(ParentSize, mAnchorMax - mAnchorMin) + mSizeDelta;
                return new Rect(-mPivot.x * size.x, -mPivot.y * size.y, size.x, size.y);
            }
        }

        /// <summary>The point in the parent's space that anchoredPosition is measured from.</summary>
        Vector2 AnchorReference
        {
            get
            {
                if (!(parent is RectTransform p)) return Vector2.zero;
                var pr = p.rect;
                var a = new Vector2(Mathf.LerpUnclamped(mAnchorMin.x, mAnchorMax.x, mPivot.x), Mathf.LerpUnclamped(mAnchorMin.y, mAnchorMax.y, mPivot.y));
                return pr.min + Vector2.Scale(a, pr.size);
            }
        }

        public override Vector3 localPosition
        {
            get { var r = AnchorReference + anchoredPosition; return new Vector3(r.x, r.y, mLocalPosition.z); }
            set { mLocalPosition.z = value.z; mAnchoredPosition = new Vector2(value.x, value.y) - AnchorReference; }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis;
            var d = mSizeDelta;
            d[i] = size - ParentSize[i] * (mAnchorMax[i] - mAnchorMin[i]);
            sizeDelta = d;
        }

        /// <summary>The rects of this object and those below it may have changed size: tell their active behaviours.</summary>
        void DimensionsChanged()
        {
            if (gameObject == null || !gameObject.registered) return;
            foreach (var mb in gameObject.GetComponentsInChildren<MonoBehaviour>())
                if (mb.enabled) Messages.Send(mb, "OnRectTransformDimensionsChange", null);
        }

        /// <summary>As an overlay canvas does in Unity: a root Canvas covers the screen, one unit being scaleFactor pixels.</summary>
        void DriveRoot()
        {
            if (parent != null || gameObject == null) return;
            var canvas = gameObject.GetComponent<Canvas>();
            if (canvas == null) return;
            float s = canvas.scaleFactor;
            mAnchorMin = mAnchorMax = Vector2.zero;
            mPivot = new Vector2(0.5f, 0.5f);
            mSizeDelta = new Vector2(Screen.width / s, Screen.height / s);
            mAnchoredPosition = new Vector2(Screen.width / 2f, Screen.height / 2f);
            localScale = new Vector3(s, s, s);
        }
    }
}
