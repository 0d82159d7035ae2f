// Stand-in for the Unity engine: Transform. The hierarchy (parent, children in sibling order,
// Find by name or path) and the local and world position, rotation and scale.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        [NonSerialized] Transform mParent;
        [NonSerialized] readonly List<Transform> mChildren = new List<Transform>();

        internal Vector3 mLocalPosition = Vector3.zero;
        public virtual Vector3 localPosition { get { return mLocalPosition; } set { mLocalPosition = value; } }
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get { return mParent; } set { SetParent(value); } }

        public Transform root { get { var t = this; while (t.mParent != null) t = t.mParent; return t; } }

        public int childCount { get { return mChildren.Count; } }

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= mChildren.Count) throw new UnityException("Transform child out of bounds");
            return mChildren[index];
        }

        public IEnumerator GetEnumerator() { return mChildren.ToArray().GetEnumerator(); }

        public void SetParent(Transform p) { SetParent(p, true); }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == this) return;
            Vector3 pos = position;
            Quaternion rot = rotation;
            Vector3 scale = lossyScale;
            bool wasActive = gameObject.activeInHierarchy;
            SetParentRaw(p);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                var ps = mParent != null ? mParent.lossyScale : Vector3.one;
                localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            if (p != null && p.gameObject.registered && !gameObject.registered) gameObject.Register();
            bool nowActive = gameObject.activeInHierarchy;
            if (wasActive != nowActive && gameObject.registered) gameObject.PropagateActive(nowActive);
        }

        static float Div(float a, float b) { return b == 0f ? a : a / b; }

        /// <summary>Changes the parent and nothing else.</summary>
        internal void SetParentRaw(Transform p)
        {
            if (mParent != null) mParent.mChildren.Remove(this);
            mParent = p;
            if (p != null) p.mChildren.Add(this);
        }

        /// <summary>A Transform that replaces another on the same object (a RectTransform added later) takes its place in the hierarchy.</summary>
        internal void TakeOver(Transform old)
        {
            var p = old.mParent;
            if (p != null)
            {
                int index = p.mChildren.IndexOf(old);
                p.mChildren[index] = this;
                mParent = p;
                old.mParent = null;
            }
            foreach (var c in old.mChildren) { c.mParent = this; mChildren.Add(c); }
            old.mChildren.Clear();
            localPosition = old.localPosition;
            localRotation = old.localRotation;
            localScale = old.localScale;
        }

        public void DetachChildren()
        {
            foreach (var c in mChildren.ToArray()) c.SetParent(null);
        }

        public Transform Find(string n)
        {
            if (n == null) return null;
            var parts = n.Split('/');
            Transform current = this;
            foreach (var part in parts)
            {
                if (part.Length == 0) continue;
                Transform next = null;
                if (part == "..") next = current.mParent;
                else foreach (var c in current.mChildren) if (c.gameObject.name == part) { next = c; break; }
                if (next == null) return null;
                current = next;
            }
            return current;
        }

        public bool IsChildOf(Transform p)
        {
            for (var t = this; t != null; t = t.mParent) if (t == p) return true;
            return false;
        }

        /// <summary>
        /// A root transform reports sibling index 0 and ignores SetSiblingIndex here, whereas Unity
        /// orders root objects among their scene's roots and returns that index.
        /// </summary>
        public int GetSiblingIndex() { return mParent == null ? 0 : mParent.mChildren.IndexOf(this); }

        public void SetSiblingIndex(int index)
        {
            if (mParent == null) return;
            var list = mParent.mChildren;
            list.Remove(this);
            index = Mathf.Clamp(index, 0, list.Count);
            list.Insert(index, this);
        }

        public void SetAsFirstSibling() { SetSiblingIndex(0); }
        public void SetAsLastSibling() { if (mParent != null) SetSiblingIndex(mParent.mChildren.Count); }

        // ---- Space --------------------------------------------------------------------------

        public Vector3 position
        {
            get { return mParent == null ? localPosition : mParent.TransformPoint(localPosition); }
            set { localPosition = mParent == null ? value : mParent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return mParent == null ? localRotation : mParent.rotation * localRotation; }
            set { localRotation = mParent == null ? value : Quaternion.Inverse(mParent.rotation) * value; }
        }

        public Vector3 lossyScale
        {
            get { return mParent == null ? localScale : Vector3.Scale(mParent.lossyScale, localScale); }
        }

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }

        public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
        public Vector3 right { get { return rotation * Vector3.right; } }
        public Vector3 up { get { return rotation * Vector3.up; } }

        /// <summary>
        /// World values here chain each parent's position, rotation and a per-axis product of
        /// scales, so a rotated parent with non-uniform scale gives no skew, unlike the full
        /// matrices Unity uses.
        /// </summary>
        public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var local = Quaternion.Inverse(rotation) * (p - position);
            var s = lossyScale;
            return new Vector3(Div(local.x, s.x), Div(local.y, s.y), Div(local.z, s.z));
        }

        public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
        public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }

        public void Translate(Vector3 translation) { position += rotation * translation; }
        public void Rotate(Vector3 eulers) { localRotation = localRotation * Quaternion.Euler(eulers); }
        public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z)); }
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public void LookAt(Vector3 worldPosition) { rotation = Quaternion.LookRotation(worldPosition - position); }
        public void LookAt(Transform target) { LookAt(target.position); }
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }
}
