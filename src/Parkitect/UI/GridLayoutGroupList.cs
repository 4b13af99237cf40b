/*
 * Lays out a UIListPanel as a virtualized grid. The panel has fewer pooled entry objects
 * (getListPanelEntries) than items (getEntryCount), and only the pooled objects are positioned.
 * The size passes reserve room for every item, so the content rect and the parent ScrollRect's
 * range match the whole list. SetLayoutHorizontal only anchors and sizes the pool.
 * SetLayoutVertical works out the grid, places the pool on the rows from the current scroll
 * position onward, and calls setEntryToContent to bind each object to its item. Every scroll event
 * marks the layout for rebuild, so placement and binding are redone as the list moves.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class GridLayoutGroupList : LayoutGroup
    {
        public enum Corner
        {
            UpperLeft = 0,
            UpperRight = 1,
            LowerLeft = 2,
            LowerRight = 3
        }

        public enum Axis
        {
            Horizontal = 0,
            Vertical = 1
        }

        public enum Constraint
        {
            Flexible = 0,
            FixedColumnCount = 1,
            FixedRowCount = 2
        }
        
        /// <summary>
        /// Looked up lazily on the same GameObject and cached; every size and placement step reads
        /// the item and pool counts from it.
        /// </summary>
        private UIListPanel m_listPanel;
        protected UIListPanel listPanel {
            get {
                if (m_listPanel == null) {
                    m_listPanel = GetComponent<UIListPanel>();
                }
                return this.m_listPanel;
            }
        }

        /// <summary>
        /// Found lazily among the parents; OnEnable and the viewport height fallback both allow it
        /// to be absent.
        /// </summary>
        private ScrollRect m_scrollRect;
        protected ScrollRect scrollRect {
            get {
                if (m_scrollRect == null) {
                    m_scrollRect = GetComponentInParent<ScrollRect>();
                }
                return this.m_scrollRect;
            }
        }

        [SerializeField] protected Corner m_StartCorner = Corner.UpperLeft;

        [SerializeField] protected Axis m_StartAxis = Axis.Horizontal;

        [SerializeField] protected Vector2 m_CellSize = new Vector2(100, 100);

        [SerializeField] protected Vector2 m_Spacing = Vector2.zero;

        [SerializeField] protected Constraint m_Constraint = Constraint.FixedColumnCount;

        [SerializeField] protected int m_ConstraintCount = 2;

        /// <summary>
        /// The corner where the first cell is located.
        /// </summary>
        public Corner startCorner
        {
            get { return m_StartCorner; }
            set { SetProperty(ref m_StartCorner, value); }
        }

        /// <summary>
        /// The axis where children will be automatically arranged.
        /// </summary>
        public Axis startAxis
        {
            get { return m_StartAxis; }
            set { SetProperty(ref m_StartAxis, value); }
        }

        /// <summary>
        /// The size to use for each cell in the grid.
        /// </summary>
        public Vector2 cellSize
        {
            get { return m_CellSize; }
            set { SetProperty(ref m_CellSize, value); }
        }

        /// <summary>
        /// The spacing to use between layout elements in the grid on both axis.
        /// </summary>
        public Vector2 spacing
        {
            get { return m_Spacing; }
            set { SetProperty(ref m_Spacing, value); }
        }

        /// <summary>
        /// Which constraint to use for the GridLayoutGroup.
        /// </summary>
        public Constraint constraint
        {
            get { return m_Constraint; }
            set { SetProperty(ref m_Constraint, value); }
        }

        /// <summary>
        /// The count to be used with the constraint setting. Determines the number of columns or rows the grid will use based on the:
        /// <see cref="F:UnityEngine.UI.GridLayoutGroup.Constraint.FixedColumnCount" /> or <see cref="F:UnityEngine.UI.GridLayoutGroup.Constraint.FixedRowCount" />.
        /// </summary>
        public int constraintCount
        {
            get { return m_ConstraintCount; }
            // Values below 1 are stored as 1, e.g. setting 0 or -3 stores 1.
            set { SetProperty(ref m_ConstraintCount, Mathf.Max(1, value)); }
        }

        protected GridLayoutGroupList()
        {
        }


        protected override void OnEnable()
        {
            base.OnEnable();
            // Subscribing here sends every scroll change to onScrolled, which triggers the rebuild
            // that moves the pool along.
            if((bool) scrollRect)
                scrollRect.onValueChanged.AddListener(onScrolled);
        }

        /// <summary>
        /// Called by the layout system to calculate the horizontal layout size.
        /// Also see ILayoutElement
        /// </summary>
        public override void CalculateLayoutInputHorizontal()
        {
            // The base call refreshes the child list and clears the driven-properties tracker,
            // which SetCellsAlongAxis then refills.
            base.CalculateLayoutInputHorizontal();
            int minColumns = 0;
            int preferredColumns = 0;
            if (m_Constraint == Constraint.FixedColumnCount)
            {
                minColumns = preferredColumns = m_ConstraintCount;
            }
            else if (m_Constraint == Constraint.FixedRowCount)
            {
                // With a fixed row count, the column count follows from the item count.
                // Subtracting 0.001 keeps float error from rounding exact multiples up, e.g. 10
                // items over 5 rows give 2 columns and 11 items give 3.
                minColumns = preferredColumns = Mathf.CeilToInt(listPanel.getEntryCount() / (float) m_ConstraintCount - 0.001f);
            }
            else
            {
                minColumns = 1;
                // Flexible asks for at least one column and prefers a roughly square grid, e.g. 10
                // items give ceil(3.16) = 4 columns.
                preferredColumns = Mathf.CeilToInt(Mathf.Sqrt(listPanel.getEntryCount()));
            }

            // Width is padding plus n cells and n - 1 gaps, e.g. 2 columns of 100 with spacing 10
            // and no padding give 210; -1 means no flexible width.
            SetLayoutInputForAxis(padding.horizontal + (cellSize.x + spacing.x) * minColumns - spacing.x,
                padding.horizontal + (cellSize.x + spacing.x) * preferredColumns - spacing.x,
                -1f, 0);
        }

        /// <summary>
        /// Called by the layout system to calculate the vertical layout size.
        /// Also see ILayoutElement
        /// </summary>
        public override void CalculateLayoutInputVertical()
        {
            int rows = 0;
            if (m_Constraint == Constraint.FixedColumnCount)
            {
                // Rows are counted for all items, not just the pool, e.g. 7 items in 2 columns
                // give 4 rows, so the height spans the full list.
                rows = Mathf.CeilToInt(listPanel.getEntryCount() / (float) m_ConstraintCount - 0.001f);
            }
            else if (m_Constraint == Constraint.FixedRowCount)
            {
                rows = m_ConstraintCount;
            }
            else
            {
                // Counts the columns that fit the current width; adding one spacing allows for the
                // missing gap after the last column, e.g. width 320, cell 100, spacing 10 and no
                // padding give floor(330.001 / 110) = 3.
                float width = rectTransform.rect.size.x;
                int columns = Mathf.Max(1,
                    Mathf.FloorToInt((width - padding.horizontal + spacing.x + 0.001f) / (cellSize.x + spacing.x)));
                rows = Mathf.CeilToInt(listPanel.getEntryCount() / (float) columns);
            }

            // The same height is reported as both minimum and preferred, e.g. 4 rows of 100 with
            // spacing 10 give 430 plus vertical padding.
            var totalHeight = padding.vertical + (cellSize.y + spacing.y) * rows - spacing.y;
            SetLayoutInputForAxis(totalHeight, totalHeight, -1f, 1);
        }

        /// <summary>
        /// Called by the layout system.
        /// Also see ILayoutElement
        /// </summary>
        public override void SetLayoutHorizontal()
        {
            this.SetCellsAlongAxis(0);
        }

        /// <summary>
        /// Called by the layout system
        /// Also see ILayoutElement
        /// </summary>
        public override void SetLayoutVertical()
        {
            this.SetCellsAlongAxis(1);
        }

        /// <summary>
        /// Axis 0 anchors each pooled entry at the top-left and sizes it to cellSize; axis 1
        /// computes the grid and sets both coordinates of every pooled entry.
        /// </summary>
        private void SetCellsAlongAxis(int axis)
        {
            var panelEntries = listPanel.getListPanelEntries();
            if (axis == 0)
            {
                for (var index = 0; index < panelEntries.Count; ++index)
                {
                    RectTransform rectTransform = panelEntries[index].rectTransform;
                    m_Tracker.Add(this, rectTransform,
                        DrivenTransformProperties.Anchors | DrivenTransformProperties.SizeDelta |
                        DrivenTransformProperties.AnchoredPosition);
                    // Vector2.up is (0, 1), the top-left corner, which matches the top and left
                    // edges the offsets below are measured from.
                    rectTransform.anchorMin = Vector2.up;
                    rectTransform.anchorMax = Vector2.up;
                    rectTransform.sizeDelta = cellSize;
                }
            }
            else
            {
                var width = rectTransform.rect.size.x;
                var height = rectTransform.rect.size.y;
                var columnCount = 1;
                var rowCount = 1;
                if (m_Constraint == Constraint.FixedColumnCount)
                {
                    columnCount = m_ConstraintCount;
                    rowCount = Mathf.CeilToInt(listPanel.getEntryCount() / (float) columnCount - 0.001f);
                }
                else if (m_Constraint == Constraint.FixedRowCount)
                {
                    rowCount = m_ConstraintCount;
                    columnCount = Mathf.CeilToInt(listPanel.getEntryCount() / (float) rowCount - 0.001f);
                }
                else
                {
                    // A non-positive cell step would make the division meaningless, so the count
                    // is treated as unbounded.
                    if (cellSize.x + spacing.x <= 0f)
                        columnCount = int.MaxValue;
                    else
                        columnCount = Mathf.Max(1,
                            Mathf.FloorToInt((width - padding.horizontal + spacing.x + 0.001f) /
                                             (cellSize.x + spacing.x)));
                    if (cellSize.y + spacing.y <= 0f)
                        rowCount = int.MaxValue;
                    else
                        rowCount = Mathf.Max(1,
                            Mathf.FloorToInt((height - padding.vertical + spacing.y + 0.001f) /
                                             (cellSize.y + spacing.y)));
                }

                // The Corner values put "right" in bit 0 and "lower" in bit 1, so cornerX is 1 for
                // right corners and cornerY is 1 for lower corners.
                var cornerX = (int) startCorner % 2;
                // For example, LowerRight (3) gives cornerX 1 and cornerY 1, and UpperRight (1)
                // gives cornerX 1 and cornerY 0.
                var cornerY = (int) startCorner / 2;
                int cellsPerMainAxis, usedColumns, usedRows;
                // The start axis is the direction cells fill first. The used counts shrink to what
                // the items occupy, e.g. 3 columns with 7 items give 3 used columns and at most 3
                // used rows, while 3 columns with 2 items give 2 used columns.
                if (startAxis == Axis.Horizontal)
                {
                    cellsPerMainAxis = columnCount;
                    usedColumns = Mathf.Clamp(columnCount, 1, listPanel.getEntryCount());
                    usedRows = Mathf.Clamp(rowCount, 1,
                        Mathf.CeilToInt(listPanel.getEntryCount() / (float) cellsPerMainAxis));
                }
                else
                {
                    cellsPerMainAxis = rowCount;
                    usedRows = Mathf.Clamp(rowCount, 1, listPanel.getEntryCount());
                    usedColumns = Mathf.Clamp(columnCount, 1,
                        Mathf.CeilToInt(listPanel.getEntryCount() / (float) cellsPerMainAxis));
                }

                // Footprint of the used cells without padding, e.g. 2 used columns of 100 with
                // spacing 10 are 210 wide; it feeds the alignment offset.
                var requiredSpace = new Vector2(
                    usedColumns * cellSize.x + (usedColumns - 1) * spacing.x,
                    usedRows * cellSize.y + (usedRows - 1) * spacing.y);
                var startOffset = new Vector2(GetStartOffsetOverride(0, requiredSpace.x),
                    GetStartOffsetOverride(1, requiredSpace.y));
                // Turns a pending scroll request into a normalized position: index / usedColumns
                // rows times the row pitch, over the content height minus the viewport height. The
                // result is flipped because 1 is the top, e.g. index 20, 2 columns, pitch 110,
                // height 2000 and viewport 500 give 1100 / 1500 = 0.73, so 0.27. Resetting to -1
                // makes the request run once.
                if (listPanel.scrollToEntryIndex >= 0)
                {
                    var viewPos = ((float)listPanel.scrollToEntryIndex / usedColumns) * (cellSize.y + spacing.y) / (height - scrollRect.viewport.rect.size.y);
                    scrollRect.verticalNormalizedPosition = 1 - viewPos;
                    listPanel.scrollToEntryIndex = -1;
                }

                // Items scrolled past are whole rows above the viewport times the column count,
                // e.g. local y 250, pitch 110 and 3 columns give 2 × 3 = 6; a negative y clamps to
                // 0.
                var scrollOffset =
                    Mathf.Max(0,
                        Mathf.FloorToInt(rectTransform.localPosition.y / (cellSize.y + spacing.y))) * columnCount;

                // Each pool slot is placed as seen from the first visible row, because
                // startOffset.y already includes the scrolled rows.
                for (var index = 0; index < panelEntries.Count; ++index)
                {
                    int column, row;
                    // With 3 cells per main axis, slot 5 is column 2 of row 1 when filling
                    // horizontally, and column 1 of row 2 when filling vertically.
                    if (startAxis == Axis.Horizontal)
                    {
                        column = index % cellsPerMainAxis;
                        row = index / cellsPerMainAxis;
                    }
                    else
                    {
                        column = index / cellsPerMainAxis;
                        row = index % cellsPerMainAxis;
                    }

                    // Right or lower start corners mirror the position within the used columns or
                    // rows, e.g. column 0 of 3 becomes 2.
                    if (cornerX == 1)
                        column = usedColumns - 1 - column;
                    if (cornerY == 1)
                        row = usedRows - 1 - row;

                    // Item n is always bound to pool object n modulo the pool size, so a one-row
                    // scroll only rebinds objects whose items left the view. For example, with a
                    // pool of 6 and scrollOffset 6, slot 1 uses object 1 again, now for item 7.
                    var realIndex = (index + scrollOffset) % panelEntries.Count;
                    var offsetIndex = 0;
                    // Slots whose item number is past the last item get 1000 added to their
                    // vertical position.
                    if (index + scrollOffset > listPanel.getEntryCount() - 1)
                        offsetIndex = 1000;

                    // Position runs from the top-left as start offset plus cell pitch times column
                    // or row, e.g. column 2 with cell 100 and spacing 10 is 220 from the left
                    // offset.
                    SetChildAlongAxis(panelEntries[realIndex].rectTransform, 0,
                        startOffset.x + (cellSize[0] + spacing[0]) * column, cellSize[0]);
                    SetChildAlongAxis(panelEntries[realIndex].rectTransform, 1,
                        startOffset.y + (cellSize[1] + spacing[1]) * row + offsetIndex, cellSize[1]);

                    // assigning right content
                    listPanel.setEntryToContent(realIndex, index + scrollOffset);
                }

                // preprocess some lines around screen
                var viewportHeight = (bool) scrollRect ? scrollRect.viewport.rect.size.y : height;
                // Counts the rows that fit the viewport, e.g. a 500 viewport with no padding and
                // pitch 110 gives ceil(510.001 / 110) = 5. The group's own height is used when
                // there is no ScrollRect.
                var visibleLineCount = Mathf.Max(1, Mathf.CeilToInt((
                                                                        viewportHeight -
                                                                        padding.vertical + spacing.y +
                                                                        0.001f) /
                                                                    (cellSize.y + spacing.y)));

                // Adds one extra row, e.g. 3 columns × (5 + 1) = 18 slots.
                var visibleEntryCount = cellsPerMainAxis * (visibleLineCount + 1);
                // Starts at the pool size, so it only runs when more slots are wanted than objects
                // exist. For example, pool 12, 18 wanted and 30 items call setEntryToContent for
                // slots 12 to 17.
                for (var index = panelEntries.Count; index < Mathf.Min(visibleEntryCount, listPanel.getEntryCount());++index)
                {
                    listPanel.setEntryToContent(index, index + scrollOffset);
                }
            }
        }

        /// <summary>
        /// Adds whole scrolled rows to the vertical alignment offset, e.g. local y 250 with pitch
        /// 110 adds 220. This matches the rows counted in scrollOffset, so the pool is drawn where
        /// the viewport currently is.
        /// </summary>
        protected float GetStartOffsetOverride(int axis, float requiredSpaceWithoutPadding)
        {
            float startOffset = base.GetStartOffset(axis, requiredSpaceWithoutPadding); ;
            if (axis == 1)
            {
                var visiblePos = Mathf.Max(0, rectTransform.localPosition.y);  
                startOffset += Mathf.FloorToInt(visiblePos / (cellSize.y + spacing.y)) * (cellSize.y + spacing.y);
            }

            return startOffset;
        }
        
        /// <summary>
        /// Any change of scroll position, on either axis, rebuilds this layout.
        /// </summary>
        private void onScrolled(Vector2 position)
        {
            LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
        }
    }
}
