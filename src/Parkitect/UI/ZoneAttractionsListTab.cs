/*
 * Lists attractions whose entrance lies in the zone, rebuilding the list from scratch each time
 * the tab is shown; setObject only stores the zone and the entry template.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class ZoneAttractionsListTab : ObjectInfoTab<Zone>
	{
		[SerializeField] private UIListPanel attractionListPanel;
		
		private Zone zone; 

		public override void setObject(Zone zone)
		{
			base.setObject(zone);
			attractionListPanel.setEntryUIGO(UIAssetManager.Instance.attractionListEntryGO);
			this.zone = zone;
		}
		
		protected override void onShow()
		{
			base.onShow();

			updateAttractionList();
		}
		

		void updateAttractionList()
		{
			attractionListPanel.clear();
			foreach (var attraction in zone.getAttractionsWithEntranceInZone())
			{
				attractionListPanel.addEntry(attraction);
			}
		}
	}
}
