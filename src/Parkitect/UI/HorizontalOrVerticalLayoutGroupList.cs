/*
 * Base for virtualized horizontal or vertical lists that lay out a UIListPanel's pool of entry
 * objects while reserving room for all its items. CalcAlongAxis measures only the first pooled
 * entry and sizes the group as if every item had that size, so the scroll range covers the whole
 * list. SetChildrenAlongAxis places the pool on the main axis from the item at the current scroll
 * position and calls setEntryToContent to bind each object; scroll events mark the layout for
 * rebuild. In both methods, isVertical ^ axis == 1 is true on the cross axis.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI

{
    public abstract class HorizontalOrVerticalLayoutGroupList : LayoutGroup
    {
        [SerializeField] protected float m_Spacing;

        [SerializeField] protected bool m_ChildForceExpandWidth = true;

        [SerializeField] protected bool m_ChildForceExpandHeight = true;

        private UIListPanel m_listPanel;
        /// <summary>
        /// Looked up lazily on the same GameObject and cached.
        /// </summary>
        protected UIListPanel listPanel {
            get {
                if (m_listPanel == null) {
                    m_listPanel = GetComponent<UIListPanel>();
                }
                return this.m_listPanel;
            }
        }

        private ScrollRect m_scrollRect;
        protected ScrollRect scrollRect {
            get {
                if (m_scrollRect == null) {
                    m_scrollRect = GetComponentInParent<ScrollRect>();
                }
                return this.m_scrollRect;
            }
        }

        /// <summary>
        /// The spacing to use between layout elements in the vertical layout group.
        /// </summary>
        public float spacing
        {
            get { return m_Spacing; }
            set { SetProperty(ref m_Spacing, value); }
        }
        
        public bool childForceExpandWidth
        {
            get { return m_ChildForceExpandWidth; }
            set { SetProperty(ref m_ChildForceExpandWidth, value); }
        }

        public bool childForceExpandHeight
        {
            get { return m_ChildForceExpandHeight; }
            set { SetProperty(ref m_ChildForceExpandHeight, value); }
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // Sends scroll changes to onScrolled, which triggers the rebuild that moves the pool.
            if((bool) scrollRect)
                scrollRect.onValueChanged.AddListener(onScrolled);
        }

        protected void CalcAlongAxis(int axis, bool isVertical)
        {
            float combinedPadding = (axis == 0 ? (float) padding.horizontal : (float) padding.vertical);
            float totalMin = combinedPadding;
            float totalPreferred = combinedPadding;
            float totalFlexible = 0.0f;
            var panelEntries = listPanel.getListPanelEntries();
            var min = 0.0f;
            var max = 0.0f;
            var flex = 0.0f;
            // Only the first pooled entry is measured, so every item is assumed to share its size;
            // with an empty pool all three values stay 0.
            if (panelEntries.Count > 0)
            {
                var rect = panelEntries[0].rectTransform;
                min = LayoutUtility.GetMinSize(rect, axis);
                max = LayoutUtility.GetPreferredSize(rect, axis);
                flex = LayoutUtility.GetFlexibleSize(rect, axis);
                if (axis == 0 ? this.childForceExpandWidth : this.childForceExpandHeight)
                    flex = Mathf.Max(flex, 1f);
            }
            
            // Runs once per item, not once per pooled entry.
            for (int ci = 0; ci < listPanel.getEntryCount(); ++ci)
            {
                bool vertical = (isVertical ^ axis == 1);

                if (vertical)
                {
                    // On the cross axis the result is the entry size plus padding; since all items
                    // share one size, every pass gives the same value.
                    totalMin = Mathf.Max(min + combinedPadding, totalMin);
                    totalPreferred = Mathf.Max(max + combinedPadding, totalPreferred);
                    totalFlexible = Mathf.Max(flex, totalFlexible);
                }
                else
                {
                    // On the main axis sizes add up, e.g. 50 items of preferred 40 with spacing 5
                    // and padding 10 give 10 + 50 × 45 - 5 = 2255 once the trailing gap is
                    // removed.
                    totalMin += min + this.spacing;
                    totalPreferred += max + this.spacing;
                    totalFlexible += flex;
                }
            }

            // Drops the gap after the last item; skipped with no items, where nothing was added.
            if (!(isVertical ^ axis == 1) && listPanel.getEntryCount() > 0)
            {
                totalMin -= this.spacing;
                totalPreferred -= this.spacing;
            }

            totalPreferred = Mathf.Max(totalMin, totalPreferred);
            this.SetLayoutInputForAxis(totalMin, totalPreferred, totalFlexible, axis);
        }

        protected void SetChildrenAlongAxis(int axis, bool isVertical)
        {
            var panelEntries = listPanel.getListPanelEntries();
            var size = this.rectTransform.rect.size[axis];

            // Cross axis: each entry fills the inner size, limited between its min and, unless
            // flexible, its preferred size, and is aligned by GetStartOffset.
            if (isVertical ^ axis == 1)
            {
                var innerSize = size - (axis == 0 ? this.padding.horizontal : this.padding.vertical);

                for (var index = 0; index < panelEntries.Count; ++index)
                {
                    var rectChild = panelEntries[index].rectTransform;
                    var min = LayoutUtility.GetMinSize(rectChild, axis);
                    var preferred = LayoutUtility.GetPreferredSize(rectChild, axis);
                    var flexible = LayoutUtility.GetFlexibleSize(rectChild, axis);
                    if (axis == 0 ? this.childForceExpandWidth : this.childForceExpandHeight)
                        flexible = Mathf.Max(flexible, 1f);
                    var childSize = Mathf.Clamp(innerSize, min,
                        flexible > 0.0 ? size : preferred);
                    var startOffset = this.GetStartOffset(axis, childSize);
                    this.SetChildAlongAxis(rectChild, axis, startOffset, childSize);
                }
            }
            else
            {
                // Main axis: placement starts at the leading padding, or at the aligned offset
                // when nothing is flexible and the preferred total fits.
                float pos = (axis == 0 ? this.padding.left : this.padding.top);
                if (this.GetTotalFlexibleSize(axis) == 0.0 && this.GetTotalPreferredSize(axis) < size)
                    pos = this.GetStartOffset(axis,
                        this.GetTotalPreferredSize(axis) -
                        (axis == 0 ? this.padding.horizontal : this.padding.vertical));
                // Fraction 0 to 1 of the way from total min to total preferred that this rect
                // allows, e.g. min 1000, preferred 2000 and size 1500 give 0.5.
                var preferredLerp = 0.0f;
                if (this.GetTotalMinSize(axis) != this.GetTotalPreferredSize(axis))
                    preferredLerp = Mathf.Clamp01((size - this.GetTotalMinSize(axis)) / (this.GetTotalPreferredSize(axis) -
                                                                                this.GetTotalMinSize(axis)));
                // Extra space per unit of flexibility once the rect exceeds the preferred total.
                var flexibleMultiplier = 0.0f;
                if (size > this.GetTotalPreferredSize(axis) && this.GetTotalFlexibleSize(axis) > 0.0)
                    flexibleMultiplier = (size - this.GetTotalPreferredSize(axis)) / this.GetTotalFlexibleSize(axis);
                var min = 0.0f;
                var max = 0.0f;
                var flex = 0.0f;
                var entrySize = 0.0f;
                var startIndex = 0;
                
                if (panelEntries.Count > 0)
                {
                    var rect = panelEntries[0].rectTransform;
                    min = LayoutUtility.GetMinSize(rect, axis);
                    max = LayoutUtility.GetPreferredSize(rect, axis);
                    flex = LayoutUtility.GetFlexibleSize(rect, axis);
                    if (axis == 0 ? this.childForceExpandWidth : this.childForceExpandHeight)
                        flex = Mathf.Max(flex, 1f);
                    
                    // Each entry's main-axis size, e.g. min 30, preferred 40 with preferredLerp = 1
                    // and no flex gives 40.
                    entrySize = Mathf.Lerp(min, max, preferredLerp);
                    entrySize += flex * flexibleMultiplier;
                    // Counts the items scrolled past, e.g. local y 230 with entry 40 and spacing 5
                    // gives floor(230 / 45) = 5; a negative y clamps to 0.
                    startIndex = Mathf.Max(0,
                        Mathf.FloorToInt(rectTransform.localPosition.y / (entrySize + this.spacing)));
                }

                for (var i = 0; i < panelEntries.Count; ++i)
                {
                    // Item n is always bound to pool object n modulo the pool size, so a scroll
                    // step only rebinds objects whose items left the view.
                    var realIndex = (i + startIndex) % panelEntries.Count;
                    var rectChild = panelEntries[realIndex].rectTransform;
                    var offsetIndex = 0;
                    // Slots past the last item get 1000 added to their position.
                    if (i + startIndex > listPanel.getEntryCount() - 1)
                        offsetIndex = 1000;

                    // Positions are absolute within the full list, e.g. item 5 with step 45 and
                    // start 10 sits at 235.
                    this.SetChildAlongAxis(rectChild, axis, (i + startIndex) * (entrySize + this.spacing) + pos + offsetIndex,
                        entrySize);
                    
                    // assigning right content
                    listPanel.setEntryToContent(realIndex, i + startIndex);
                }

                // preprocess some lines around screen
                var visibleEntryCount = Mathf.Max(1, Mathf.CeilToInt((scrollRect.viewport.rect.size.y -
                                                            padding.vertical + entrySize +
                                                            0.001f) /
                                                        (entrySize + this.spacing)));
                // The count above is the number of entries that fit the viewport, e.g. viewport
                // 300, padding 10, entry 40 and spacing 5 give ceil(330.001 / 45) = 8; with an
                // empty pool it is forced to 0.
                if (panelEntries.Count == 0)
                    visibleEntryCount = 0;

                // One entry beyond the visible ones is prepared, and the loop only covers slots
                // from the pool size up. For example, a pool of 6 with 8 visible fills slots 6 to
                // 8 when that many items exist, and an empty pool fills only slot 0.
                var nextEntryIndex = visibleEntryCount + 1;
                for (var index = panelEntries.Count;
                    index < Mathf.Min(nextEntryIndex, listPanel.getEntryCount());
                    ++index)
                {
                    listPanel.setEntryToContent(index, index + startIndex);
                }
            }
        }

        /// <summary>
        /// Any scroll change rebuilds this layout.
        /// </summary>
        private void onScrolled(Vector2 position)
        {
            LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
        }
    }
}
