/*
 * Arranges children like a vertical layout group, but any child wider than the group scrolls left
 * continuously and re-enters from the right. The horizontal pass offsets each child by scrollPos
 * and records whether any child overflows. While one does, Update moves scrollPos and marks the
 * layout for rebuild every frame. The vertical pass is inherited from VerticalLayoutGroup.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class HorizontalContentScroller : VerticalLayoutGroup
    {
        /// <summary>
        /// Units per second of unscaled time.
        /// </summary>
        private const float scrollSpeed = 20;
        private float scrollPos = 0;
        private bool requiresScrolling = false;

        private void Update()
        {
            if (requiresScrolling)
            {
                // Unscaled time keeps the text moving while the game is paused; the rebuild
                // applies the new position.
                scrollPos -= Time.unscaledDeltaTime * scrollSpeed;
                LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
            }
        }

        public override void SetLayoutHorizontal()
        {
            SetChildrenAlongAxis(0, true);
        }

        protected void SetChildrenAlongAxis(int axis, bool isVertical)
        {
            var size = this.rectTransform.rect.size[axis];

            // With isVertical true and axis 0, this is the cross-axis branch and the only one
            // SetLayoutHorizontal reaches; the other branch stacks children along the main axis.
            if (isVertical ^ axis == 1)
            {
                var innerSize = size - (axis == 0 ? this.padding.horizontal : this.padding.vertical);
                var scrolling = false;

                for (var index = 0; index < this.rectChildren.Count; ++index)
                {
                    
                    var rectChild = this.rectChildren[index];
                    var min = LayoutUtility.GetMinSize(rectChild, axis);
                    var preferred = LayoutUtility.GetPreferredSize(rectChild, axis);
                    var flexible = LayoutUtility.GetFlexibleSize(rectChild, axis);
                    if (axis == 0 ? this.childForceExpandWidth : this.childForceExpandHeight)
                        flexible = Mathf.Max(flexible, 1f);

                    // With childForceExpandWidth set, flexible is at least 1 and the child takes
                    // the group width, so it overflows only when its min width is larger.
                    float calculatedPreferred = Mathf.Max(min, flexible > 0.0 ? size : preferred);
                    var offscreenPreferred = Mathf.Clamp(innerSize, min,
                        flexible > 0.0 ? size : preferred);
                    
                    // The clamped size only feeds the alignment offset; the child keeps its full
                    // width.
                    var startOffset = this.GetStartOffset(axis, offscreenPreferred);
                    float scrollOffset = 0;

                    // All overflowing children share one scrollPos. Once scrollPos passes minus
                    // the child's width, the child is fully off the left edge and scrollPos jumps
                    // to the group width. For example, width 200 and child 350 run from 0 to -350,
                    // then restart at 200.
                    if (calculatedPreferred > size)
                    {
                        if (scrollPos < -calculatedPreferred)
                            scrollPos = size;
                        scrolling = true;
                        scrollOffset = scrollPos;
                    }

                    this.SetChildAlongAxis(rectChild, axis, startOffset + scrollOffset, calculatedPreferred);
                }

                // When nothing overflows any more, scrollPos resets to 0 and Update stops
                // rebuilding.
                if (scrolling != requiresScrolling)
                {
                    if (!scrolling)
                        scrollPos = 0;
                    requiresScrolling = scrolling;
                }
            }
            else
            {
                float pos = (axis == 0 ? this.padding.left : this.padding.top);
                if (this.GetTotalFlexibleSize(axis) == 0.0 && this.GetTotalPreferredSize(axis) < size)
                    pos = this.GetStartOffset(axis,
                        this.GetTotalPreferredSize(axis) -
                        (axis == 0 ? this.padding.horizontal : this.padding.vertical));
                // Sizes are interpolated between min and preferred, then extra space is shared by
                // flexibility, e.g. total min 100, preferred 200 and size 150 give halfway sizes.
                var toPreferred = 0.0f;
                if (this.GetTotalMinSize(axis) != this.GetTotalPreferredSize(axis))
                    toPreferred = Mathf.Clamp01((size - this.GetTotalMinSize(axis)) / (this.GetTotalPreferredSize(axis) -
                                                                                this.GetTotalMinSize(axis)));
                var perFlexible = 0.0f;
                if (size > this.GetTotalPreferredSize(axis) && this.GetTotalFlexibleSize(axis) > 0.0)
                    perFlexible = (size - this.GetTotalPreferredSize(axis)) / this.GetTotalFlexibleSize(axis);
                for (var index = 0; index < this.rectChildren.Count; ++index)
                {
                    var rectChild = this.rectChildren[index];
                    var min = LayoutUtility.GetMinSize(rectChild, axis);
                    var preferred = LayoutUtility.GetPreferredSize(rectChild, axis);
                    var flexible = LayoutUtility.GetFlexibleSize(rectChild, axis);
                    if (axis == 0 ? this.childForceExpandWidth : this.childForceExpandHeight)
                        flexible = Mathf.Max(flexible, 1f);
                    var lerpedSize = Mathf.Lerp(min, preferred, toPreferred);
                    var childSize = lerpedSize + flexible * perFlexible;
                    this.SetChildAlongAxis(rectChild, axis, pos, childSize);
                    pos += childSize + this.spacing;
                }
            }
            
        }
    }
}
