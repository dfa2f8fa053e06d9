// Stand-in for Unity's Transform and RectTransform, with real parent/child math (lossyScale ignores skew).
// RectTransform model: the rect's size is sizeDelta + parentSize * (anchorMax - anchorMin); rect = (-pivot*size, size)
// in local space; localPosition.xy = parentRect.min + parentSize * (anchorMin + (anchorMax - anchorMin) * pivot)
// + anchoredPosition (Unity's rule). With centred anchors and a centred parent pivot (the defaults), or with a
// parent that is not a RectTransform, anchoredPosition == localPosition.xy. No layout groups, no canvas scaling.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Vector3 m_LocalPosition;
        internal Quaternion m_LocalRotation = Quaternion.identity;
        internal Vector3 m_LocalScale = Vector3.one;
        internal Transform parentInternal;
        internal readonly List<Transform> children = new List<Transform>();

        public virtual Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
        public Quaternion localRotation { get => m_LocalRotation; set => m_LocalRotation = Quaternion.Normalize(value); }
        public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }
        public Vector3 localEulerAngles { get => m_LocalRotation.eulerAngles; set => m_LocalRotation = Quaternion.Euler(value); }

        public Vector3 position
        {
            get => parentInternal == null ? localPosition : parentInternal.TransformPoint(localPosition);
            set => localPosition = parentInternal == null ? value : parentInternal.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentInternal == null ? m_LocalRotation : parentInternal.rotation * m_LocalRotation;
            set => localRotation = parentInternal == null ? value : Quaternion.Inverse(parentInternal.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => parentInternal == null ? m_LocalScale : Vector3.Scale(parentInternal.lossyScale, m_LocalScale);
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                var m = Matrix4x4.TRS(localPosition, m_LocalRotation, m_LocalScale);
                return parentInternal == null ? m : parentInternal.localToWorldMatrix * m;
            }
        }
        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        public Vector3 TransformPoint(Vector3 p) => localToWorldMatrix.MultiplyPoint3x4(p);
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (parentInternal != null) p = parentInternal.InverseTransformPoint(p);
            return Div(Quaternion.Inverse(m_LocalRotation) * (p - localPosition), m_LocalScale);
        }
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 InverseTransformVector(Vector3 v)
        {
            if (parentInternal != null) v = parentInternal.InverseTransformVector(v);
            return Div(Quaternion.Inverse(m_LocalRotation) * v, m_LocalScale);
        }
        static Vector3 Div(Vector3 a, Vector3 s) => new Vector3(s.x == 0 ? 0 : a.x / s.x, s.y == 0 ? 0 : a.y / s.y, s.z == 0 ? 0 : a.z / s.z);

        public Transform parent { get => parentInternal; set => SetParent(value, true); }
        public int childCount => children.Count;
        /// <summary>
        /// An out-of-range index throws the list's ArgumentOutOfRangeException here; Unity throws a
        /// UnityException saying the child is out of bounds.
        /// </summary>
        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p is null || p.destroyed) p = null;
            if (p == parentInternal) return;
            for (var t = p; t != null; t = t.parentInternal) if (t == this) return;
            Vector3 wp = position, ws = lossyScale; Quaternion wr = rotation;
            var g = gameObject;
            bool before = g.activeInHierarchy;
            if (parentInternal != null) parentInternal.children.Remove(this); else Engine.RemoveRoot(g);
            parentInternal = p;
            if (p != null) p.children.Add(this); else Engine.AddRoot(g);
            if (worldPositionStays)
            {
                rotation = wr;
                var ps = p == null ? Vector3.one : p.lossyScale;
                m_LocalScale = Div(ws, ps);
                position = wp;
            }
            Engine.OnHierarchyActiveChanged(g, before);
        }

        List<Transform> Siblings => parentInternal != null ? parentInternal.children : Engine.RootTransforms;
        public int GetSiblingIndex() => Siblings.IndexOf(this);
        public void SetSiblingIndex(int index)
        {
            var s = Siblings; s.Remove(this);
            s.Insert(Math.Max(0, Math.Min(index, s.Count)), this);
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform next = null;
                foreach (var c in t.children) if (c.gameObject.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
    }


    public class RectTransform : Transform
    {
        internal Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f), m_AnchorMax = new Vector2(0.5f, 0.5f);
        internal Vector2 m_Pivot = new Vector2(0.5f, 0.5f), m_SizeDelta = new Vector2(100, 100), m_Anchored;

        public Vector2 anchorMin { get => m_AnchorMin; set => m_AnchorMin = value; }
        public Vector2 anchorMax { get => m_AnchorMax; set => m_AnchorMax = value; }
        public Vector2 pivot { get => m_Pivot; set => m_Pivot = value; }
        public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }
        public Vector2 anchoredPosition { get => m_Anchored; set => m_Anchored = value; }

        Rect ParentRect => parentInternal is RectTransform p ? p.rect : Rect.zero;
        Vector2 AnchorRef
        {
            get
            {
                var pr = ParentRect;
                var a = m_AnchorMin + Vector2.Scale(m_AnchorMax - m_AnchorMin, m_Pivot);
                return pr.position + Vector2.Scale(pr.size, a);
            }
        }
        public override Vector3 localPosition
        {
            get { var r = AnchorRef + m_Anchored; return new Vector3(r.x, r.y, m_LocalPosition.z); }
            set { m_Anchored = (Vector2)value - AnchorRef; m_LocalPosition = value; }
        }
        public Rect rect
        {
            get
            {
                var size = m_SizeDelta + Vector2.Scale(ParentRect.size, m_AnchorMax - m_AnchorMin);
                return new Rect(-Vector2.Scale(m_Pivot, size), size);
            }
        }
        /// <summary>
        /// A null array, or one shorter than four, throws here; Unity logs an error and returns
        /// without writing corners.
        /// </summary>
        public void GetLocalCorners(Vector3[] corners)
        {
            var r = rect;
            corners[0] = new Vector3(r.xMin, r.yMin); corners[1] = new Vector3(r.xMin, r.yMax);
            corners[2] = new Vector3(r.xMax, r.yMax); corners[3] = new Vector3(r.xMax, r.yMin);
        }
        public void GetWorldCorners(Vector3[] corners)
        {
            GetLocalCorners(corners);
            var m = localToWorldMatrix;
            for (int i = 0; i < 4; i++) corners[i] = m.MultiplyPoint3x4(corners[i]);
        }
    }
}
