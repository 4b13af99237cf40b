/*
 * Lays children out top to bottom, as Unity's VerticalLayoutGroup does. Axis 0 is horizontal and
 * axis 1 is vertical, and the true argument marks vertical as the stacking axis in both size
 * calculation and placement.
 */
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class VerticalLayoutGroupList : HorizontalOrVerticalLayoutGroupList
	{
		protected VerticalLayoutGroupList() { }

		public override void CalculateLayoutInputHorizontal()
		{
			// Only the horizontal input pass calls the base first. The vertical pass depends on
			// the layout system running the horizontal one before it.
			base.CalculateLayoutInputHorizontal();
			CalcAlongAxis(0, true);
		}

		public override void CalculateLayoutInputVertical()
		{
			this.CalcAlongAxis(1, true);
		}

		public override void SetLayoutHorizontal()
		{
			this.SetChildrenAlongAxis(0, true);
		}

		public override void SetLayoutVertical()
		{
			this.SetChildrenAlongAxis(1, true);
		}
	}
}
