/*
 * Lays children out as a column whose horizontal offsets grow with their vertical position, giving
 * a slanted stack. The vertical axis is sized and placed like a plain vertical layout, with
 * CalcAlongAxis summing heights and SetChildrenAlongAxis placing them. The horizontal preferred
 * size is widened by |tilt| times the column height, and SetLayoutHorizontal shifts each child by
 * tilt times the height stacked above it. The horizontal calculation calls the base first, which
 * refreshes rectChildren, and the vertical calculations reuse that list.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JalneNix.UI
{
    public class SkewedLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        /// <summary>
        /// Horizontal shift per unit of stacked height; a negative value slants the other way.
        /// </summary>
        [SerializeField]
        private float tilt;

        /// <summary>
        /// Rounds each child's x start to whole units.
        /// </summary>
        [SerializeField] private bool pixelPerfectPosition;

        /// <summary>
        /// Called by the layout system to calculate the horizontal layout size.
        /// Also see ILayoutElement
        /// </summary>
        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();
            float minWidth, preferredWidth, flexibleWidth;
            CalcAlongAxis(0, true, out minWidth, out preferredWidth, out flexibleWidth);
            float minHeight, preferredHeight, flexibleHeight;
            CalcAlongAxis(1, true, out minHeight, out preferredHeight, out flexibleHeight);

            // Example: widest child 100, column height 65, tilt -0.5 gives preferred width 100 +
            // 0.5*65 = 132.5.
            var tiltMagnitude = Mathf.Abs(tilt);
            SetLayoutInputForAxis(
                minWidth +  tiltMagnitude * minHeight,
                preferredWidth + tiltMagnitude * preferredHeight, 
                flexibleWidth + tiltMagnitude * flexibleHeight, 
                0);
        }

        /// <summary>
        /// Called by the layout system to calculate the vertical layout size.
        /// Also see ILayoutElement
        /// </summary>
        public override void CalculateLayoutInputVertical()
        {
            float minHeight, preferredHeight, flexibleHeight;
            CalcAlongAxis(1, true, out minHeight, out preferredHeight, out flexibleHeight);
            SetLayoutInputForAxis(minHeight, preferredHeight, flexibleHeight, 1);
        }

        /// <summary>
        /// Called by the layout system to set the horizontal layout position and size.
        /// Also see ILayoutElement
        /// </summary>
        public override void SetLayoutHorizontal()
        {
            const int axis = 0;
            float width = rectTransform.rect.size[axis];

            bool controlSize = axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;
            bool useScale = axis == 0 ? m_ChildScaleWidth : m_ChildScaleHeight;
            bool childForceExpandSize = axis == 0 ? m_ChildForceExpandWidth : m_ChildForceExpandHeight;
            float alignmentOnAxis = GetAlignmentOnAxis(axis);

            float combinedPadding = (axis == 0 ? padding.horizontal : padding.vertical);
            float requiredSpaceWithoutPadding = width - combinedPadding;
            // Horizontal distance covered by the slant over the whole preferred column height.
            float totalSkewWidth = GetTotalPreferredSize(1) * tilt;

            // The per-child heights below repeat the vertical sizing: Lerp(min, preferred,
            // normalizedSize) plus a flexible share of the height left over after the preferred
            // total. pos needs those heights only to know how far down each child sits.
            float flexibleHeightMultiplier = 0f;
            var remainingHeight = rectTransform.rect.size[1] - GetTotalPreferredSize(1);
            if (remainingHeight > 0)
            {
                if (GetTotalFlexibleSize(1) != 0 && GetTotalFlexibleSize(1) > 0)
                    flexibleHeightMultiplier = remainingHeight / GetTotalFlexibleSize(1);
            }

            float normalizedSize = 0f;
            // Fraction of the gap between total min and preferred height that the rect covers,
            // e.g. min 40, preferred 60, rect 50 gives 0.5; it stays 0 when min equals preferred,
            // avoiding a divide by zero.
            if (GetTotalMinSize(1) != GetTotalPreferredSize(1))
                normalizedSize = Mathf.Clamp01(
                    (rectTransform.rect.size[1] - GetTotalMinSize(1)) / (GetTotalPreferredSize(1) - GetTotalMinSize(1)));
            
            float pos = 0f;
            for (int i = 0; i < rectChildren.Count; i++)
            {
                RectTransform child = rectChildren[i];
                float min, preferred, flexible;
                GetChildSizes(child, axis, controlSize, childForceExpandSize, out min, out preferred, out flexible);

                float scaleFactor = useScale ? child.localScale[axis] : 1f;
                // Width is the inner width clamped to the child's range; only flexible children
                // may grow past preferred, up to the full rect width.
                float requiredSpace = Mathf.Clamp (requiredSpaceWithoutPadding, min, flexible > 0 ? width : preferred);
                float startOffset = GetStartOffset(axis, requiredSpace * scaleFactor);
                // Example: tilt 0.5 and a child above 20 high with spacing 5 give pos 25, so this
                // child moves 12.5 along x.
                startOffset += pos * tilt;

                GetChildSizes(child, 1, m_ChildControlHeight, m_ChildForceExpandHeight, out min, out preferred, out flexible);
                float size = Mathf.Lerp(min, preferred, normalizedSize);
                size += flexible * flexibleHeightMultiplier;
                if (controlSize)
                {
                    // The alignment factor is 0 left, 0.5 centre, 1 right; with centre alignment
                    // and total skew 40, every child moves back 20 so the slanted column sits
                    // around the aligned spot.
                    float childStartOffset = totalSkewWidth * alignmentOnAxis;
                    float baseStartOffset = startOffset - childStartOffset;
                    
                    if (pixelPerfectPosition) baseStartOffset = Mathf.Round(baseStartOffset);
                    SetChildAlongAxisWithScale(child, axis, baseStartOffset, requiredSpace, scaleFactor);
                }
                else
                {
                    // Without size control the child keeps its own width and is aligned inside its
                    // cell; no skew correction is subtracted in this branch.
                    float offsetInCell = (requiredSpace - child.sizeDelta[axis]) * alignmentOnAxis;
                    float childStartOffset = startOffset + offsetInCell;
                    
                    if (pixelPerfectPosition) childStartOffset = Mathf.Round(childStartOffset);
                    SetChildAlongAxisWithScale(child, axis, childStartOffset, scaleFactor);
                }
                
                // pos starts at 0, so padding takes no part in the slant; child scale counts only
                // when height scaling is on.
                pos += (size * (m_ChildScaleHeight ? child.localScale[1] : 1f)) + spacing;
            }


        }

        /// <summary>
        /// Called by the layout system to set the vertical layout position and size.
        /// Also see ILayoutElement
        /// </summary>
        public override void SetLayoutVertical()
        {
            // Vertical placement has no skew; children stack as in a vertical layout.
            SetChildrenAlongAxis(1, true);
        }
        
        /// <summary>
        /// Totals for one axis, padding included: with isVertical true, axis 1 sums the children
        /// plus spacing and axis 0 takes the largest child. Example: padding 10, heights 20 and 30,
        /// spacing 5 gives preferred 10+20+5+30+5-5 = 65.
        /// </summary>
        protected void CalcAlongAxis(int axis, bool isVertical, out float totalMin, out float totalPreferred, out float totalFlexible)
        {
            float combinedPadding = axis == 0 ? padding.horizontal : padding.vertical;

            bool controlSize = axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;
            bool useScale = axis == 0 ? m_ChildScaleWidth : m_ChildScaleHeight;
            bool childForceExpandSize = axis == 0 ? m_ChildForceExpandWidth : m_ChildForceExpandHeight;

            totalMin = combinedPadding;
            totalPreferred = combinedPadding;
            totalFlexible = 0;

            bool alongOtherAxis = (isVertical ^ (axis == 1));
            for (int i = 0; i < rectChildren.Count; i++)
            {
                RectTransform child = rectChildren[i];
                GetChildSizes(child, axis, controlSize, childForceExpandSize, out var min, out var preferred, out var flexible);

                if (useScale)
                {
                    float scaleFactor = child.localScale[axis];
                    min *= scaleFactor;
                    preferred *= scaleFactor;
                    flexible *= scaleFactor;
                }

                if (alongOtherAxis)
                {
                    totalMin = Mathf.Max(min + combinedPadding, totalMin);
                    totalPreferred = Mathf.Max(preferred + combinedPadding, totalPreferred);
                    totalFlexible = Mathf.Max(flexible, totalFlexible);
                }
                else
                {
                    totalMin += min + spacing;
                    totalPreferred += preferred + spacing;
                    totalFlexible += flexible;
                }
            }

            // Removes the spacing added after the last child; skipped with no children, so padding
            // alone remains.
            if (!alongOtherAxis && rectChildren.Count > 0)
            {
                totalMin -= spacing;
                totalPreferred -= spacing;
            }

            // Preferred is never reported below min.
            totalPreferred = Mathf.Max(totalMin, totalPreferred);
        }
        
        private void GetChildSizes(RectTransform child, int axis, bool controlSize, bool childForceExpand,
            out float min, out float preferred, out float flexible)
        {
            // Without size control the child's sizeDelta serves as both min and preferred and it
            // never flexes; force-expand then lifts flexible to at least 1.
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

            if (childForceExpand)
                flexible = Mathf.Max(flexible, 1);
        }
    }
}
