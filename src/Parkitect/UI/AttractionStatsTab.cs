/*
 * Hosts the attraction's own stats panels. Each one is moved under content, and every
 * ObjectInfoTab<Attraction> beneath it, inactive ones included, is given the same attraction.
 */
using UnityEngine;

namespace Parkitect.UI
{
	public class AttractionStatsTab : ObjectInfoTab<Attraction>
	{
		[SerializeField] private RectTransform content;

		public override void setObject(Attraction attraction)
		{
			base.setObject(attraction);

			foreach (RectTransform component in attraction.getStatsUIPanels())
			{
				Component attractionUIPanels = component;
				// Passing false keeps the panel's local layout instead of its world position.
				attractionUIPanels.transform.SetParent(content, false);

				ObjectInfoTab<Attraction>[] tabs = attractionUIPanels.GetComponentsInChildren<ObjectInfoTab<Attraction>>(true);
				foreach (ObjectInfoTab<Attraction> tab in tabs)
				{
					tab.setObject(attraction);
				}
			}
		}
	}
}
