// Stand-in for the Unity engine: UI layout (UnityEngine.UI LayoutElement, Horizontal/Vertical/
// GridLayoutGroup, LayoutRebuilder; RectOffset). A group places its active children from its
// top-left corner inside its padding: a vertical group stacks them downwards at their preferred
// heights and stretches them to its width, a horizontal one sets them side by side at their
// preferred widths and stretches them to its height, a grid fills rows of cellSize cells. A
// child's preferred size is the largest of its layout group's and its Text's, at least its
// LayoutElement's minimum, else its current size. Layout runs each frame after LateUpdate's
// messages, and at once through LayoutRebuilder or Canvas.ForceUpdateCanvases.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    [Serializable]
    public class RectOffset
    {
        public int left, right, top, bottom;
        public int horizontal { get { return left + right; } }
        public int vertical { get { return top + bottom; } }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour
    {
        public float minWidth { get; set; } = -1f;
        public float minHeight { get; set; } = -1f;
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding { get; set; } = new RectOffset();

        public float preferredWidth { get { return Preferred(0); } }
        public float preferredHeight { get { return Preferred(1); } }

        protected RectTransform rectTransform { get { return (RectTransform)transform; } }

        internal abstract float Preferred(int axis);
        internal abstract void Arrange();

        protected RectTransform[] Children()
        {
            var list = new System.Collections.Generic.List<RectTransform>();
            for (int i = 0; i < transform.childCount; i++)
                if (transform.GetChild(i) is RectTransform rt && rt.gameObject.activeSelf) list.Add(rt);
            return list.ToArray();
        }

        internal static float PreferredOf(RectTransform rt, int axis)
        {
            float size = -1f, min = -1f;
            foreach (var c in rt.gameObject.GetComponents<Behaviour>())
            {
                if (!c.enabled) continue;
                if (c is LayoutGroup g) size = Mathf.Max(size, g.Preferred(axis));
                else if (c is Text t) size = Mathf.Max(size, axis == 0 ? t.preferredWidth : t.preferredHeight);
                else if (c is LayoutElement e) min = Mathf.Max(min, axis == 0 ? e.minWidth : e.minHeight);
            }
            if (size < 0f) size = rt.rect.size[axis];
            return Mathf.Max(size, min);
        }

        /// <summary>Puts a child at a top-left offset with the given size.</summary>
        protected static void Place(RectTransform child, Vector2 offset, Vector2 size)
        {
            child.anchorMin = child.anchorMax = new Vector2(0f, 1f);
            child.sizeDelta = size;
            child.anchoredPosition = new Vector2(offset.x + size.x * child.pivot.x, -(offset.y + size.y * (1f - child.pivot.y)));
        }

        /// <summary>The outermost group of a nested layout lays out the whole tree below it.</summary>
        protected virtual void LateUpdate()
        {
            var p = transform.parent;
            if (p != null && p.GetComponentInParent<LayoutGroup>() != null) return;
            LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);
        }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }

        internal abstract int MainAxis { get; }

        internal override float Preferred(int axis)
        {
            var children = Children();
            float total = 0f;
            foreach (var c in children)
            {
                float s = PreferredOf(c, axis);
                total = axis == MainAxis ? total + s : Mathf.Max(total, s);
            }
            if (axis == MainAxis && children.Length > 1) total += spacing * (children.Length - 1);
            return total + (axis == 0 ? padding.horizontal : padding.vertical);
        }

        internal override void Arrange()
        {
            int main = MainAxis, cross = 1 - main;
            var inner = rectTransform.rect.size - new Vector2(padding.horizontal, padding.vertical);
            float along = main == 0 ? padding.left : padding.top;
            foreach (var c in Children())
            {
                var size = Vector2.zero;
                size[main] = PreferredOf(c, main);
                size[cross] = inner[cross];
                var offset = new Vector2(padding.left, padding.top);
                offset[main] = along;
                Place(c, offset, size);
                along += size[main] + spacing;
            }
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { internal override int MainAxis { get { return 0; } } }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { internal override int MainAxis { get { return 1; } } }

    public class GridLayoutGroup : LayoutGroup
    {
        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
        public Vector2 spacing { get; set; }

        int Columns
        {
            get
            {
                float width = rectTransform.rect.width - padding.horizontal;
                return Mathf.Max(1, Mathf.FloorToInt((width + spacing.x + 0.001f) / (cellSize.x + spacing.x)));
            }
        }

        internal override float Preferred(int axis)
        {
            if (axis == 0) return rectTransform.rect.width;
            int rows = (Children().Length + Columns - 1) / Columns;
            return padding.vertical + (rows > 0 ? rows * cellSize.y + (rows - 1) * spacing.y : 0f);
        }

        internal override void Arrange()
        {
            var children = Children();
            int columns = Columns;
            for (int i = 0; i < children.Length; i++)
            {
                int col = i % columns, row = i / columns;
                var offset = new Vector2(padding.left + col * (cellSize.x + spacing.x), padding.top + row * (cellSize.y + spacing.y));
                Place(children[i], offset, cellSize);
            }
        }
    }

    public static class LayoutRebuilder
    {
        /// <summary>Lays out the groups at and below this RectTransform, outer groups first.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { Rebuild(layoutRoot); }

        static void Rebuild(Transform t)
        {
            if (!t.gameObject.activeInHierarchy) return;
            foreach (var g in t.gameObject.GetComponents<LayoutGroup>()) if (g.enabled) g.Arrange();
            for (int i = 0; i < t.childCount; i++) Rebuild(t.GetChild(i));
        }

        internal static void RebuildAll()
        {
            foreach (var go in GameObject.LiveObjects())
                if (go.transform.parent == null) Rebuild(go.transform);
        }
    }
}
