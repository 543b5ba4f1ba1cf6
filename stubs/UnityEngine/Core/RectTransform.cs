// Stand-in for UnityEngine.RectTransform: anchored layout values; localPosition follows the parent's rect.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Keeps anchors, pivot, size delta and anchored position as plain fields, and works out rect,
    /// corners and localPosition from them and the parent's rect each time they are read.
    /// </summary>
    public sealed class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal = 0,
            Vertical = 1
        }

        public enum Edge
        {
            Left = 0,
            Right = 1,
            Top = 2,
            Bottom = 3
        }

        [NonSerialized] internal Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        [NonSerialized] internal Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        [NonSerialized] internal Vector2 m_AnchoredPosition;
        [NonSerialized] internal Vector2 m_SizeDelta = new Vector2(100f, 100f);
        [NonSerialized] internal Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMin { get => m_AnchorMin; set => m_AnchorMin = value; }
        public Vector2 anchorMax { get => m_AnchorMax; set => m_AnchorMax = value; }
        public Vector2 anchoredPosition { get => m_AnchoredPosition; set => m_AnchoredPosition = value; }
        public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }

        public Vector3 anchoredPosition3D
        {
            get => new Vector3(m_AnchoredPosition.x, m_AnchoredPosition.y, m_LocalPosition.z);
            set
            {
                m_AnchoredPosition = value;
                m_LocalPosition.z = value.z;
            }
        }

        // As Unity's runtime setter: anchoredPosition stays, so the rect moves around the new pivot.
        public Vector2 pivot { get => m_Pivot; set => m_Pivot = value; }

        public Vector2 offsetMin
        {
            get => m_AnchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot);
            set
            {
                Vector2 offset = value - offsetMin;
                m_SizeDelta -= offset;
                m_AnchoredPosition += Vector2.Scale(offset, Vector2.one - m_Pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => m_AnchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot);
            set
            {
                Vector2 offset = value - offsetMax;
                m_SizeDelta += offset;
                m_AnchoredPosition += Vector2.Scale(offset, m_Pivot);
            }
        }

        public Rect rect
        {
            get
            {
                Vector2 size = Size();
                return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            }
        }

        private Rect ParentRect() => m_Parent is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f);

        private Vector2 Size() => Vector2.Scale(ParentRect().size, m_AnchorMax - m_AnchorMin) + m_SizeDelta;

        // Point in the parent's space that anchoredPosition is measured from.
        private Vector2 AnchorReference()
        {
            Rect p = ParentRect();
            Vector2 anchor = m_AnchorMin + Vector2.Scale(m_AnchorMax - m_AnchorMin, m_Pivot);
            return p.position + Vector2.Scale(p.size, anchor);
        }

        public override Vector3 localPosition
        {
            get
            {
                Vector2 p = AnchorReference() + m_AnchoredPosition;
                return new Vector3(p.x, p.y, m_LocalPosition.z);
            }
            set
            {
                m_AnchoredPosition = (Vector2)value - AnchorReference();
                m_LocalPosition = value;
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis;
            Vector2 delta = m_SizeDelta;
            delta[i] = size - ParentRect().size[i] * (m_AnchorMax[i] - m_AnchorMin[i]);
            m_SizeDelta = delta;
        }

        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            int i = edge == Edge.Top || edge == Edge.Bottom ? 1 : 0;
            bool end = edge == Edge.Top || edge == Edge.Right;
            float anchor = end ? 1f : 0f;
            Vector2 min = m_AnchorMin, max = m_AnchorMax, delta = m_SizeDelta, pos = m_AnchoredPosition;
            min[i] = anchor;
            max[i] = anchor;
            delta[i] = size;
            pos[i] = end ? -inset - size * (1f - m_Pivot[i]) : inset + size * m_Pivot[i];
            m_AnchorMin = min;
            m_AnchorMax = max;
            m_SizeDelta = delta;
            m_AnchoredPosition = pos;
        }

        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            Rect r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            GetLocalCorners(fourCornersArray);
            Matrix4x4 m = localToWorldMatrix;
            for (int i = 0; i < 4; i++) fourCornersArray[i] = m.MultiplyPoint3x4(fourCornersArray[i]);
        }

        /// <summary>
        /// Empty in this stub, since rect and localPosition are derived on every read, unlike
        /// Unity, where this call forces a pending rect transform recalculation.
        /// </summary>
        public void ForceUpdateRectTransforms()
        {
        }
    }
}
