/*
 * Hosts the stat panels a utility building supplies: each panel is re-parented under the content
 * area, and every ObjectInfoTab inside it, including inactive ones, receives the same building.
 */
using UnityEngine;

namespace Parkitect.UI
{
    public class UtilityBuildingStatsTab : ObjectInfoTab<UtilityBuilding>
    {
        [SerializeField] RectTransform content;

        public override void setObject(UtilityBuilding utilityBuilding)
        {
            base.setObject(utilityBuilding);

            foreach (RectTransform item in utilityBuilding.getStatsUIPanels())
            {
                item.transform.SetParent(content, false);
                ObjectInfoTab<UtilityBuilding>[] tabs = item.GetComponentsInChildren<ObjectInfoTab<UtilityBuilding>>(true);
                foreach (var tab in tabs)
                {
                    tab.setObject(utilityBuilding);
                }
            }
        }
    }
}
