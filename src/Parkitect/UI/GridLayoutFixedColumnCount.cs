/*
 * Whenever this rect changes size, it resizes a GridLayoutGroupList's cells so that columnCount
 * square cells fill the width after spacing and padding.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class GridLayoutFixedColumnCount : UIBehaviour
    {
        public int columnCount = 2;

        private RectTransform rectTransform;
        private GridLayoutGroupList gridLayout;

        protected override void Awake()
        {
            base.Awake();
            rectTransform = GetComponent<RectTransform>();
            gridLayout = GetComponent<GridLayoutGroupList>();

        }

        protected override void OnRectTransformDimensionsChange()
        {
            base.OnRectTransformDimensionsChange();

            // Skips calls that arrive before Awake has cached the components.
            if(rectTransform != null)
            {
                // One spacing per gap between columns is taken off: with 400 width, 10 spacing,
                // 20 padding and 2 columns, cells are 185.
                float maxWidth = rectTransform.rect.size.x - gridLayout.spacing.x * (columnCount - 1) - gridLayout.padding.horizontal;
                // The height reuses the width value, so cells stay square.
                gridLayout.cellSize = new Vector2(maxWidth / columnCount, maxWidth / columnCount);
            }
        }
    }
}
