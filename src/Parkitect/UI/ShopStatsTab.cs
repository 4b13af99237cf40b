/*
 * Moves each stats panel supplied by the shop into this tab's content and calls setObject on every
 * ObjectInfoTab<Shop> inside it, including inactive ones.
 */
using UnityEngine;

namespace Parkitect.UI
{
	public class ShopStatsTab : ObjectInfoTab<Shop>
	{
		[SerializeField]
		private RectTransform content;

		public override void setObject(Shop shop)
		{
			base.setObject(shop);
			foreach (RectTransform rectTransform in shop.getStatsUIPanels())
			{
				rectTransform.transform.SetParent(this.content, false);
				ObjectInfoTab<Shop>[] componentsInChildren = rectTransform.GetComponentsInChildren<ObjectInfoTab<Shop>>(true);
				for (int j = 0; j < componentsInChildren.Length; j++)
				{
					componentsInChildren[j].setObject(shop);
				}
			}
		}
	}
}
