// Stand-in for UnityEngine.UI layout: ILayoutElement, LayoutGroup, HorizontalOrVerticalLayoutGroup, LayoutUtility, LayoutRebuilder, CanvasUpdateRegistry.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public class RectOffset
    {
        public int left;
        public int right;
        public int top;
        public int bottom;

        public int horizontal => left + right;
        public int vertical => top + bottom;
    }

    public enum TextAnchor
    {
        UpperLeft,
        UpperCenter,
        UpperRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        LowerLeft,
        LowerCenter,
        LowerRight
    }
}

namespace UnityEngine.UI
{
    public interface ILayoutElement
    {
        void CalculateLayoutInputHorizontal();
        void CalculateLayoutInputVertical();
        float minWidth { get; }
        float preferredWidth { get; }
        float flexibleWidth { get; }
        float minHeight { get; }
        float preferredHeight { get; }
        float flexibleHeight { get; }
    }

    public interface ILayoutController
    {
        void SetLayoutHorizontal();
        void SetLayoutVertical();
    }

    public static class LayoutUtility
    {
        // Sizes come from the enabled ILayoutElement components of the rect: the largest wins.
        public static float GetMinSize(RectTransform rect, int axis) =>
            Largest(rect, e => axis == 0 ? e.minWidth : e.minHeight);

        public static float GetPreferredSize(RectTransform rect, int axis) =>
            Mathf.Max(GetMinSize(rect, axis), Largest(rect, e => axis == 0 ? e.preferredWidth : e.preferredHeight));

        public static float GetFlexibleSize(RectTransform rect, int axis) =>
            Largest(rect, e => axis == 0 ? e.flexibleWidth : e.flexibleHeight);

        /// <summary>
        /// Unity's ILayoutElement also has layoutPriority, and only the elements of the highest
        /// priority are counted; this interface has none, so the largest value among all enabled
        /// elements wins.
        /// </summary>
        private static float Largest(RectTransform rect, System.Func<ILayoutElement, float> value)
        {
            var result = 0f;
            foreach (var component in rect.GetComponents<Component>())
            {
                if (component is ILayoutElement element && (!(component is Behaviour b) || b.isActiveAndEnabled))
                    result = Mathf.Max(result, value(element));
            }

            return result;
        }
    }

    public static class CanvasUpdateRegistry
    {
        /// <summary>
        /// In Unity this flag covers the canvas layout pass; here only MarkLayoutForRebuild sets
        /// it, so it is true only during that immediate rebuild.
        /// </summary>
        internal static bool rebuildingLayout;

        public static bool IsRebuildingLayout() => rebuildingLayout;
    }

    public static class LayoutRebuilder
    {
        /// <summary>
        /// The stand-in rebuilds at once: inputs then positions, horizontal before vertical, for
        /// the layout components of the rect.
        /// </summary>
        public static void MarkLayoutForRebuild(RectTransform rect)
        {
            // Unlike Unity, which walks up to the outermost enclosing layout group and
            // recalculates its whole subtree, children first for the inputs, this reaches only the
            // components on rect itself, and child and parent layouts are left as they are.
            if (rect == null || CanvasUpdateRegistry.rebuildingLayout)
                return;
            CanvasUpdateRegistry.rebuildingLayout = true;
            try
            {
                var components = rect.GetComponents<Component>();
                foreach (var c in components)
                    if (c is ILayoutElement e && (!(c is Behaviour b) || b.isActiveAndEnabled))
                        e.CalculateLayoutInputHorizontal();
                foreach (var c in components)
                    if (c is ILayoutController l && (!(c is Behaviour b) || b.isActiveAndEnabled))
                        l.SetLayoutHorizontal();
                foreach (var c in components)
                    if (c is ILayoutElement e && (!(c is Behaviour b) || b.isActiveAndEnabled))
                        e.CalculateLayoutInputVertical();
                foreach (var c in components)
                    if (c is ILayoutController l && (!(c is Behaviour b) || b.isActiveAndEnabled))
                        l.SetLayoutVertical();
            }
            finally
            {
                CanvasUpdateRegistry.rebuildingLayout = false;
            }
        }
    }

    /// <summary>
    /// Unity's LayoutGroup marks itself for rebuild when it is enabled or resized, or when its
    /// children or padding change; none of that happens here, so the layout moves only when
    /// MarkLayoutForRebuild is called.
    /// </summary>
    public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutController
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();
        [SerializeField] protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;

        private Vector2 m_TotalMinSize;
        private Vector2 m_TotalPreferredSize;
        private Vector2 m_TotalFlexibleSize;
        private readonly List<RectTransform> m_RectChildren = new List<RectTransform>();

        public RectOffset padding
        {
            get => m_Padding;
            set => m_Padding = value;
        }

        protected RectTransform rectTransform => transform as RectTransform;

        protected List<RectTransform> rectChildren => m_RectChildren;

        /// <summary>
        /// Collects the active RectTransform children; the sizes of the group are then set by the
        /// derived class.
        /// </summary>
        public virtual void CalculateLayoutInputHorizontal()
        {
            m_RectChildren.Clear();
            for (var i = 0; i < transform.childCount; i++)
            {
                // Unlike Unity, a child whose ILayoutIgnorer asks to ignore layout, such as a
                // LayoutElement with ignoreLayout set, is still collected and placed.
                if (transform.GetChild(i) is RectTransform child && child.gameObject.activeInHierarchy)
                    m_RectChildren.Add(child);
            }
        }

        public abstract void CalculateLayoutInputVertical();
        public abstract void SetLayoutHorizontal();
        public abstract void SetLayoutVertical();

        public virtual float minWidth => GetTotalMinSize(0);
        public virtual float preferredWidth => GetTotalPreferredSize(0);
        public virtual float flexibleWidth => GetTotalFlexibleSize(0);
        public virtual float minHeight => GetTotalMinSize(1);
        public virtual float preferredHeight => GetTotalPreferredSize(1);
        public virtual float flexibleHeight => GetTotalFlexibleSize(1);

        protected float GetTotalMinSize(int axis) => m_TotalMinSize[axis];
        protected float GetTotalPreferredSize(int axis) => m_TotalPreferredSize[axis];
        protected float GetTotalFlexibleSize(int axis) => m_TotalFlexibleSize[axis];

        protected void SetLayoutInputForAxis(float totalMin, float totalPreferred, float totalFlexible, int axis)
        {
            m_TotalMinSize[axis] = totalMin;
            m_TotalPreferredSize[axis] = totalPreferred;
            m_TotalFlexibleSize[axis] = totalFlexible;
        }

        /// <summary>
        /// 0, 0.5 or 1: where the child alignment puts children on the axis (left/centre/right,
        /// or upper/middle/lower).
        /// </summary>
        protected float GetAlignmentOnAxis(int axis)
        {
            var index = (int)m_ChildAlignment;
            return axis == 0 ? index % 3 * 0.5f : index / 3 * 0.5f;
        }

        /// <summary>
        /// Offset from the padded start so that content of requiredSpaceWithoutPadding sits where
        /// the alignment says.
        /// </summary>
        protected float GetStartOffset(int axis, float requiredSpaceWithoutPadding)
        {
            var requiredSpace = requiredSpaceWithoutPadding + (axis == 0 ? padding.horizontal : padding.vertical);
            var availableSpace = rectTransform.rect.size[axis];
            var surplusSpace = availableSpace - requiredSpace;
            return (axis == 0 ? padding.left : padding.top) + surplusSpace * GetAlignmentOnAxis(axis);
        }

        /// <summary>
        /// Places the child at pos from the top-left edge, keeping its size.
        /// </summary>
        protected void SetChildAlongAxisWithScale(RectTransform rect, int axis, float pos, float scaleFactor)
        {
            SetChildAlongAxisWithScale(rect, axis, pos, rect.sizeDelta[axis], scaleFactor);
        }

        /// <summary>
        /// Anchors the child to the top-left edge and gives it size along the axis at pos.
        /// </summary>
        protected void SetChildAlongAxisWithScale(RectTransform rect, int axis, float pos, float size, float scaleFactor)
        {
            if (rect == null)
                return;
            var anchorMin = rect.anchorMin;
            var anchorMax = rect.anchorMax;
            // Unity sets both anchors to (0, 1) on every call, whatever the axis; here only the
            // given axis moves, so the other keeps its anchors until it is laid out too.
            anchorMin[axis] = axis == 0 ? 0f : 1f;
            anchorMax[axis] = anchorMin[axis];
            rect.anchorMin = anchorMin;
            rect.anchorMax = anchorMax;

            var sizeDelta = rect.sizeDelta;
            sizeDelta[axis] = size;
            rect.sizeDelta = sizeDelta;

            var anchoredPosition = rect.anchoredPosition;
            anchoredPosition[axis] = axis == 0
                ? pos + size * rect.pivot[axis] * scaleFactor
                : -pos - size * (1f - rect.pivot[axis]) * scaleFactor;
            rect.anchoredPosition = anchoredPosition;
        }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing = 0;
        [SerializeField] protected bool m_ChildForceExpandWidth = true;
        [SerializeField] protected bool m_ChildForceExpandHeight = true;
        [SerializeField] protected bool m_ChildControlWidth = true;
        [SerializeField] protected bool m_ChildControlHeight = true;
        [SerializeField] protected bool m_ChildScaleWidth = false;
        [SerializeField] protected bool m_ChildScaleHeight = false;

        public float spacing
        {
            get => m_Spacing;
            set => m_Spacing = value;
        }

        /// <summary>
        /// Positions (and, when controlled, sizes) the children on the axis: stacked with spacing
        /// along it, or each filling the padded space across it.
        /// </summary>
        protected void SetChildrenAlongAxis(int axis, bool isVertical)
        {
            var size = rectTransform.rect.size[axis];
            var controlSize = axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;
            var useScale = axis == 0 ? m_ChildScaleWidth : m_ChildScaleHeight;
            var forceExpand = axis == 0 ? m_ChildForceExpandWidth : m_ChildForceExpandHeight;
            var alignmentOnAxis = GetAlignmentOnAxis(axis);
            var alongOtherAxis = isVertical ^ (axis == 1);
            var innerSize = size - (axis == 0 ? padding.horizontal : padding.vertical);

            if (alongOtherAxis)
            {
                foreach (var child in rectChildren)
                {
                    ChildSizes(child, axis, controlSize, forceExpand, out var min, out var preferred, out var flexible);
                    var scaleFactor = useScale ? child.localScale[axis] : 1f;
                    var requiredSpace = Mathf.Clamp(innerSize, min, flexible > 0 ? size : preferred);
                    var startOffset = GetStartOffset(axis, requiredSpace * scaleFactor);
                    if (controlSize)
                        SetChildAlongAxisWithScale(child, axis, startOffset, requiredSpace, scaleFactor);
                    else
                        SetChildAlongAxisWithScale(child, axis,
                            startOffset + (requiredSpace - child.sizeDelta[axis]) * alignmentOnAxis, scaleFactor);
                }

                return;
            }

            float pos = axis == 0 ? padding.left : padding.top;
            var itemFlexibleMultiplier = 0f;
            var surplusSpace = size - GetTotalPreferredSize(axis);
            if (surplusSpace > 0)
            {
                if (GetTotalFlexibleSize(axis) == 0)
                    pos = GetStartOffset(axis, GetTotalPreferredSize(axis) - (axis == 0 ? padding.horizontal : padding.vertical));
                else
                    itemFlexibleMultiplier = surplusSpace / GetTotalFlexibleSize(axis);
            }

            var minMaxLerp = 0f;
            if (GetTotalMinSize(axis) != GetTotalPreferredSize(axis))
                minMaxLerp = Mathf.Clamp01((size - GetTotalMinSize(axis)) / (GetTotalPreferredSize(axis) - GetTotalMinSize(axis)));

            foreach (var child in rectChildren)
            {
                ChildSizes(child, axis, controlSize, forceExpand, out var min, out var preferred, out var flexible);
                var scaleFactor = useScale ? child.localScale[axis] : 1f;
                var childSize = Mathf.Lerp(min, preferred, minMaxLerp) + flexible * itemFlexibleMultiplier;
                if (controlSize)
                    SetChildAlongAxisWithScale(child, axis, pos, childSize, scaleFactor);
                else
                    SetChildAlongAxisWithScale(child, axis, pos + (childSize - child.sizeDelta[axis]) * alignmentOnAxis, scaleFactor);
                pos += childSize * scaleFactor + spacing;
            }
        }

        private static void ChildSizes(RectTransform child, int axis, bool controlSize, bool forceExpand,
            out float min, out float preferred, out float flexible)
        {
            if (!controlSize)
            {
                min = child.sizeDelta[axis];
                preferred = min;
                flexible = 0;
            }
            else
            {
                min = LayoutUtility.GetMinSize(child, axis);
                preferred = LayoutUtility.GetPreferredSize(child, axis);
                flexible = LayoutUtility.GetFlexibleSize(child, axis);
            }

            if (forceExpand)
                flexible = Mathf.Max(flexible, 1);
        }
    }
}
